using System;

namespace WelbeLio.APIs
{
    public class DownloadBaseEventArgs : EventArgs
    {
        private string _id;

        public DownloadBaseEventArgs(string id)
        {
            _id = id;
        }

        public string ID
        {
            get { return _id; }
        }
    }
}
