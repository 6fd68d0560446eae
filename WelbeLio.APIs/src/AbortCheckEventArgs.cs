/*
 * Carries a settable flag that DownloadEngine's polling loop reads after each check, cancelling
 * the download when it is set.
 */
using System;

namespace WelbeLio.APIs
{
    public class AbortCheckEventArgs : EventArgs
    {
        private bool abort;

        public AbortCheckEventArgs()
        {
        }

        public bool Abort
        {
            set { abort = value; }
            get { return abort; }
        }
    }
}
