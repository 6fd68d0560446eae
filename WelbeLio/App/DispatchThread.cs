namespace WelbeLio.App
{
    /// <summary>
    /// Where a subscriber's handler runs. Callers spell the three choices several ways; the extra
    /// spellings are aliases of the same value.
    /// </summary>
    public enum DispatchThread
    {
        /// <summary>Synchronously on the thread that publishes.</summary>
        PublisherThread = 0,
        PublishingThread = PublisherThread,
        Calling_Thread = PublisherThread,
        AnyThread = PublisherThread,
        CrossPlugin = PublisherThread,
        Default = PublisherThread,

        /// <summary>On the UI dispatcher; on the publisher thread when no dispatcher is set.</summary>
        UIThread = 1,
        UITHREAD = UIThread,
        UI = UIThread,
        GUI = UIThread,
        ApplicationMain = UIThread,
        UICurrentEvents = UIThread,
        initializing = UIThread,

        /// <summary>On a thread-pool thread; the publisher does not wait.</summary>
        Background = 2,
        BGNoSync = Background,
        NewThread = Background,
        Async = Background,
        TaskThread = Background,
        IO = Background
    }
}
