/*
 * Switches the display's power state by filling a VIDEO_POWER_MANAGEMENT record and passing it to
 * the display driver through ExtEscape on the whole screen's device context. The setter ignores
 * the escape's result.
 */
using System;
using System.Runtime.InteropServices;

namespace TouchWatch2
{
    public enum VideoPowerState
    {
        /// <summary>
        /// Numbering starts at 1, and the setter casts these values straight into PowerState.
        /// </summary>
        VideoPowerOn = 1,
        VideoPowerStandBy,
        VideoPowerSuspend,
        VideoPowerOff
    }

    /// <summary>
    /// The device's display power, set through the display driver's SETPOWERMANAGEMENT escape.
    /// </summary>
    public static class Device
    {
        private const int SETPOWERMANAGEMENT = 6147;

        private struct VIDEO_POWER_MANAGEMENT
        {
            public int Length;
            public int DPMSVersion;
            public int PowerState;
        }

        [DllImport("coredll.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        static extern int ExtEscape(IntPtr hdc, int nEscape, int cbInput, ref VIDEO_POWER_MANAGEMENT lpszInData, int cbOutput, IntPtr lpszOutData);

        [DllImport("coredll.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        public static VideoPowerState VideoPowerState
        {
            set
            {
                VIDEO_POWER_MANAGEMENT vpm = new VIDEO_POWER_MANAGEMENT();
                // This is the record's byte size, three 4-byte ints, and it is also passed as
                // cbInput.
                vpm.Length = 12;
                vpm.DPMSVersion = 1;
                vpm.PowerState = (int)value;

                // The whole screen's device context reaches the display driver.
                IntPtr hdc = GetDC(IntPtr.Zero);
                ExtEscape(hdc, SETPOWERMANAGEMENT, vpm.Length, ref vpm, 0, IntPtr.Zero);
                // The context came from GetDC with no window, so it is released with IntPtr.Zero
                // too.
                ReleaseDC(IntPtr.Zero, hdc);
            }
        }
    }
}
