using System;
using System.Collections.Generic;

namespace WelbeLio.APIs
{
    /// <summary>
    /// One metric: its keys (Area, Function, Action, Result, Exception, ExtensionKeys) and, for a
    /// stat, its aggregation, time span and value.
    /// </summary>
    public interface IMetricEntry
    {
        string ApplicationID { get; }

        string Area { get; }

        string Function { get; }

        string Action { get; }

        string Result { get; }

        Exception Exception { get; }

        List<string> ExtensionKeys { get; }

        AggregationType AggregationType { get; }

        long StartTicks { get; }

        long? EndTicks { get; }

        int? Value { get; }

        int ResolutionInSeconds { get; }
    }
}
