/*
 * One pending toast read from configuration: message text, launch argument, image and duration.
 */
using System;

namespace VCDesktopToast
{
    public class ToastInfo
    {
        public string Notification { get; set; }
        public string Action { get; set; }
        public string ImagePath { get; set; }
        public string Duration { get; set; }
    }
}
