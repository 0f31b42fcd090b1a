using Microsoft.WindowsCE.Forms;

namespace TouchWatch2
{
    /// <summary>
    /// The kind of Windows Mobile device: Smartphone has no touch screen, Pocket PC has one.
    /// </summary>
    public static class Platform
    {
        public static bool IsSmartPhone
        {
            get { return SystemSettings.Platform == WinCEPlatform.Smartphone; }
        }

        public static bool IsPocketPC
        {
            get { return SystemSettings.Platform == WinCEPlatform.PocketPC; }
        }
    }
}
