/*
 * Carries two boolean update settings and compares instances by those two flags alone.
 */
using System.ComponentModel;

namespace DorvoRia
{
    public class MiteVelUpdateConfigSettings : INotifyPropertyChanged
    {
        public bool MiteVelUpdates { get; set; }
        public bool EnableSelfUpdate { get; set; }

        /// <summary>
        /// Two instances are equal only when both flags match; the argument must not be null,
        /// because its properties are read directly.
        /// </summary>
        public bool Equals(MiteVelUpdateConfigSettings settings)
        {
            return ((settings.MiteVelUpdates == this.MiteVelUpdates) && (settings.EnableSelfUpdate == this.EnableSelfUpdate));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
