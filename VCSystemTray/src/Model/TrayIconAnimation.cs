/*
 * Holds the icon frames, step time and behavior for an animated tray icon.
 */
using WelbeLio.APIs;

namespace VCSystemTray.Model
{
    class TrayIconAnimation
    {
        public System.Drawing.Icon[] Icons { get; set; }
        public int StepTime { get; set; }
        public TrayIconAnimationBehavior Behavior { get; set; }
    }
}
