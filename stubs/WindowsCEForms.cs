// Stand-in for Microsoft.WindowsCE.Forms, the Windows Mobile forms host: only the members that
// Form1 calls. There is no soft input panel and no screen to rotate here, so InputPanel and
// SystemSettings keep the values they are given.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 90,
        Angle180 = 180,
        Angle270 = 270
    }

    public enum WinCEPlatform
    {
        WinCEGeneric,
        PocketPC,
        Smartphone
    }

    public class InputPanel : Component
    {
        public InputPanel(IContainer container)
        {
            container.Add(this);
        }

        public bool Enabled { get; set; }
    }

    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation { get; set; }

        /// <summary>
        /// A touch screen device, which shows the response pulse on its LED.
        /// </summary>
        public static WinCEPlatform Platform
        {
            get { return WinCEPlatform.PocketPC; }
        }
    }
}
