namespace WelbeLio.APIs
{
    public class DownloadFailEventArgs : DownloadBaseEventArgs
    {
        private int _result;

        public DownloadFailEventArgs(string id, int result)
            : base(id)
        {
            _result = result;
        }

        /// 1 canceled, 2 failed, 3 timed out, as DownloadEngine.Download returns.
        public int Result
        {
            get { return _result; }
        }
    }
}
