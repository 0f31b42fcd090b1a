/*
 * Runs a six-slot stopwatch and countdown program on a Windows CE device and draws every view
 * itself into an off-screen bitmap. Stylus and hardware-key input goes through the mouse and key
 * handlers into recognizeClick, recognizeGesture and Form1_KeyPress. These change the shared
 * timers array and view state and set updateGFX, and a 40 ms draw timer then invalidates the form
 * so OnPaint redraws the current view. A background thread checks the timers once a second, starts
 * the alarm thread when a countdown runs out and resets the system idle timer while anything is
 * active. Settings are read from the registry at load and written back on accept, remove and exit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Media;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using Sensors;

namespace TouchWatch2
{
    public partial class Form1 : Form
    {
        #region app

        /// <summary>
        /// Used as the registry key name for the stored settings, as the window title and in the
        /// footer of the global settings view. Changing it moves the settings to a new key.
        /// </summary>
        private string applicationName = "TouchWatch2";
        /// <summary>
        /// Written to the registry as CurrentVersion by every getRegKey call and shown in the
        /// footer.
        /// </summary>
        private string applicationVersion = "2.4.4";

        /// <summary>
        /// Folder of the running executable, set by InitApp. The icon, gfx and snd subfolders and
        /// the default sound paths are built from it, so it must be set before loadSettings runs.
        /// </summary>
        private string AppPath;
        private string dbg = string.Empty;

        /// <summary>
        /// Folder of the last picked sound file, so the next open dialog starts there; empty means
        /// start in AppPath\snd.
        /// </summary>
        private string lastOpenSoundPath = string.Empty;
        private string lastOpenIconPath = string.Empty;

        /// <summary>
        /// Shared by most DrawString calls. Near alignment puts the text's left edge at x, and
        /// Center line alignment makes the given y the vertical middle of the text.
        /// </summary>
        private StringFormat stringFormat = new StringFormat();

        /// <summary>
        /// The three views that OnPaint draws and every input handler tells apart. changeForm is
        /// the only place that switches between them and relabels the soft keys.
        /// </summary>
        private enum mForm
        {
            Main,
            Settings,
            GlobalSettings
        }
        /// <summary>
        /// Starts as Main, the enum default, which Form1_Load passes to changeForm.
        /// </summary>
        private mForm currentForm;

        /// <summary>
        /// Lets the first Main paint give one response vibration; OnPaint clears it on that first
        /// paint.
        /// </summary>
        private bool firstLoop = true;
        /// <summary>
        /// Localized strings. Every lookup passes culture, which loadSettings sets and may fall
        /// back to en-US.
        /// </summary>
        private ResourceManager lang = new ResourceManager("TouchWatch2.language", Assembly.GetExecutingAssembly());

        private Font generalFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
        private Font smallFont = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
        private Font footerFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);

        /// <summary>
        /// The Settings view divides the client area into an 8 by 12 grid. spaceX and spaceY are
        /// one cell, and the offset fields below are positions in those cells. With a 240 by 240
        /// area a cell is 30 by 20 pixels.
        /// </summary>
        private int settingsLayoutFactorX = 8;
        private int settingsLayoutFactorY = 12;

        /// <summary>
        /// Column and row of the mode buttons in grid cells. With 30 by 20 cells the timer button
        /// centres at x 60, the icon at 120 and the stopwatch at 180, all with their top edge at y
        /// 60.
        /// </summary>
        private int offsetX_TimermodeTimer = 2;
        private int offsetY_TimermodeTimer = 3;
        private int offsetX_TimermodeStopwatch = 6;
        private int offsetY_TimermodeStopwatch = 3;
        private int offsetX_TimermodeIcon = 4;
        private int offsetY_TimermodeIcon = 3;

        /// <summary>
        /// The plus buttons sit in row 7 and the minus buttons in row 9, in columns 2, 4 and 6 for
        /// hours, minutes and seconds. They sit under the time read-out, whose vertical centre is
        /// row 6.
        /// </summary>
        private int offsetX_HoursAdd = 2;
        private int offsetY_HoursAdd = 7;
        private int offsetX_HoursSub = 2;
        private int offsetY_HoursSub = 9;
        private int offsetX_MinutesAdd = 4;
        private int offsetY_MinutesAdd = 7;
        private int offsetX_MinutesSub = 4;
        private int offsetY_MinutesSub = 9;
        private int offsetX_SecondsAdd = 6;
        private int offsetY_SecondsAdd = 7;
        private int offsetX_SecondsSub = 6;
        private int offsetY_SecondsSub = 9;
        private int offsetY_Time = 6;
        /// <summary>
        /// Row numbers of the global settings list. OnPaint and recognizeClick multiply each by the
        /// row pitch imageWidth / 2 + 5, and they follow the order of mForm_GlobalSettings.
        /// </summary>
        private int offsetY_VibrateNotification = 1;
        private int offsetY_ElapsedSound = 2;
        private int offsetY_ElapsedVibrate = 3;
        private int offsetY_MaxVolume = 4;
        private int offsetY_SoundClick = 5;
        private int offsetY_SoundClick2 = 6;
        private int offsetY_SoundElapsed = 7;

        /// <summary>
        /// Keyboard focus targets of the Settings view. The arrow keys move by adding or
        /// subtracting 1, and Form1_KeyPress wraps and clamps by comparing against TimermodeTimer,
        /// TimermodeStopwatch and TimeSecondsSub. The member order is therefore the focus order and
        /// must not change. Nothing means no outline is drawn.
        /// </summary>
        private enum mForm_Settings
        {
            Nothing,
            TimermodeTimer,
            TimermodeStopwatch,
            TimeHoursAdd,
            TimeHoursSub,
            TimeMinutesAdd,
            TimeMinutesSub,
            TimeSecondsAdd,
            TimeSecondsSub
        }
        /// <summary>
        /// The enum's zero value, Nothing; openSettings resets it to Nothing each time the view
        /// opens.
        /// </summary>
        private mForm_Settings currentControl_Settings = new mForm_Settings();

        /// <summary>
        /// One grid cell of the Settings view, set by InitApp from the client size divided by the
        /// layout factors.
        /// </summary>
        private int spaceX;
        private int spaceY;

        /// <summary>
        /// Keyboard focus targets of the global settings view. Apart from Nothing, their order
        /// matches the row numbers offsetY_SoundNotification to offsetY_SoundElapsed and is also
        /// the arrow-key order.
        /// </summary>
        private enum mForm_GlobalSettings
        {
            Nothing,
            SoundNotification,
            VibrateNotification,
            ElapsedSound,
            ElapsedVibrate,
            MaxVolume,
            SoundClick,
            SoundClick2,
            SoundElapsed
        }
        private mForm_GlobalSettings currentControl_GlobalSettings = new mForm_GlobalSettings();

        /// <summary>
        /// The first row sits at the very top, since its y is the row pitch times zero.
        /// </summary>
        private int offsetY_SoundNotification = 0;

        /// <summary>
        /// Read by the orientation handler: Portrait always rotates the screen, but the two
        /// landscape turns happen only when these flags allow them. Both flags come from the
        /// registry in loadSettings and are written back by saveSettings.
        /// </summary>
        private bool allowLandscape = false;
        private bool allowReverseLandscape = true;

        private Sensors.IGSensor mySensor = GSensorFactory.CreateGSensor();
        private Sensors.ScreenOrientation myOrientation = Sensors.ScreenOrientation.FaceUp;

        /// <summary>
        /// True while the stylus or a key is down. The key handler sets it too, so a held key goes
        /// through the same hold path as a held stylus.
        /// </summary>
        private bool stylusIsDown = false;
        /// <summary>
        /// Set by gestureTimer_Tick when the press outlasts the hold delay. MouseUp then treats the
        /// release as the end of a hold, not as a tap or swipe.
        /// </summary>
        private bool stylusIsHold = false;
        /// <summary>
        /// Tells gestureTimer_Tick whether a hold comes from a key, which it repeats as Enter, or
        /// from the stylus, which it repeats as a click at the press point.
        /// </summary>
        private bool keyIsDown = false;
        /// <summary>
        /// Press point saved by MouseDown. It is used to measure swipe distance on release and as
        /// the click point for holds.
        /// </summary>
        private int gestureXstart;
        private int gestureYstart;
        /// <summary>
        /// A release counts as a swipe when it moved more than 40 pixels sideways or more than 50
        /// pixels up or down; anything less is a tap.
        /// </summary>
        private int gestureMinDiffX = 40;
        private int gestureMinDiffY = 50;
        /// <summary>
        /// Hold delays in ms. gestureHoldTimeDiff is the current one-shot delay. It shrinks by
        /// gestureHoldTimeStep on each repeat in the Settings view and goes back to the initial 400
        /// ms on every release.
        /// </summary>
        private int gestureHoldTimeDiffInit = 400;
        private int gestureHoldTimeDiff = 400;
        private int gestureHoldTimeStep = 50;

        /// <summary>
        /// Swipe directions worked out by MouseUp; recognizeGesture acts only on North and South.
        /// </summary>
        private enum Gesture
        {
            Nothing,
            North,
            South,
            West,
            East,
        }

        /// <summary>
        /// Kept so gestureTimer_Tick can pass itself to BeginInvoke when it runs off the UI thread.
        /// </summary>
        private TimerCallback gestureTimerDelegate;
        /// <summary>
        /// One-shot timer, created disarmed in Form1_Load. MouseDown and KeyDown arm it with the
        /// current hold delay and period -1, so it fires once per arming.
        /// </summary>
        private System.Threading.Timer gestureTimer;

        /// <summary>
        /// Index of the highlighted row in Main and of the entry being edited in Settings; -1 means
        /// none yet. The Settings view indexes timers with it, so it must be 0 to 5 before
        /// openSettings runs. recognizeClick ensures this by setting it to the tapped row first.
        /// </summary>
        private int selectedItem = -1;
        private Pen selectedPen = new Pen(Color.White);

        /// <summary>
        /// Number of slots. It sizes the timers array and divides the client height into rows, so
        /// each row is clientHeight / 6 pixels high.
        /// </summary>
        private static int numItems = 6;
        private enum Timermode
        {
            Stopwatch,
            Timer
        }
        /// <summary>
        /// State of one slot. Because this is a struct, each element of timers must be changed in
        /// place through timers[i]; a copy in a local variable would take the changes and leave the
        /// array as it was. Stopwatch is a reference, so every copy shares it.
        /// </summary>
        private struct mTimer
        {
            public Timermode Mode;
            public Stopwatch Stopwatch;
            public String Name;
            /// <summary>
            /// Countdown length in ms for Timer mode. The remaining time is SetTime minus the
            /// stopwatch's elapsed ms, and it goes negative once the countdown passes zero.
            /// </summary>
            public long SetTime;
            /// <summary>
            /// True when the slot is in use. A disabled slot shows the add image, and its other
            /// fields are kept but ignored.
            /// </summary>
            public bool Enabled;
            /// <summary>
            /// Set by timer_Thread when the countdown runs out. It is cleared by stopElapsed, a
            /// hold reset, a stop, or the end of the alarm thread. While it is set, the row shows
            /// the ring-off image.
            /// </summary>
            public bool Elapsed;
            /// <summary>
            /// Keeps timer_Thread from starting the alarm more than once per run; only the hold
            /// reset in recognizeClick clears it.
            /// </summary>
            public bool AlarmPlayed;
            /// <summary>
            /// Path of the slot's own PNG icon, loaded into imageItem at the same index.
            /// </summary>
            public String IconPath;
        }
        private mTimer[] timers = new mTimer[numItems];

        /// <summary>
        /// Background thread that runs timer_Thread for the life of the process.
        /// </summary>
        private Thread timerThread;

        /// <summary>
        /// Written by timer_Thread each second and read by drawTimer_Callback, which keeps
        /// repainting while it is true.
        /// </summary>
        private bool someTimerIsEnabled = false;

        /// <summary>
        /// Off-screen bitmap the size of the client area. OnPaint draws a whole view into it and
        /// then copies it to the screen in one call; InitApp rebuilds it when the size changes.
        /// </summary>
        private Bitmap backBuffer;
        private Graphics gxBuffer;
        private IntPtr hWnd;
        /// <summary>
        /// Device context of gxBuffer, used by the IImage draws.
        /// </summary>
        private IntPtr hdcDest;
        private int clientWidth;
        private int clientHeight;
        /// <summary>
        /// True for a 90 or 270 degree rotation. OnPaint then places entry names after the icon
        /// instead of right-aligning them.
        /// </summary>
        private Boolean isLandscape;

        /// <summary>
        /// Digits for ColorToHexString, indexed by a 4-bit value.
        /// </summary>
        private static char[] hexDigits = {
            '0', '1', '2', '3', '4', '5', '6', '7',
            '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        /// <summary>
        /// Custom icon per slot, at the same index as timers. InitApp fills it with exactly
        /// numItems entries, null where no icon was loaded, and loadIcon replaces single entries.
        /// </summary>
        private List<IImage> imageItem = new System.Collections.Generic.List<IImage>();
        private IImage imageTimer;
        private IImage imageStopwatch;
        private IImage imageAdd;
        private IImage imageUp;
        private IImage imageDown;
        /// <summary>
        /// This image and the checkbox and open images are half size (itemHeight / 2); the others
        /// are itemHeight square.
        /// </summary>
        private IImage imageSelected;
        private IImage imageCheckbox;
        private IImage imageOpen;
        private IImage imageRingOff;
        /// <summary>
        /// Set equal to itemHeight by InitApp. Layout code uses it both as the icon size and as the
        /// width of the icon column in Main.
        /// </summary>
        private int imageWidth;

        #endregion

        #region options

        /// <summary>
        /// Tap feedback settings, used by playClick1 and playClick2.
        /// </summary>
        private bool responseSoundEnabled;
        private bool responseVibrateEnabled;
        /// <summary>
        /// Alarm settings read by playElapsed_Thread.
        /// </summary>
        private bool elapsedSoundEnabled;
        private bool elapsedVibrateEnabled;
        /// <summary>
        /// Number of alarm repeats. playElapsed_Thread runs elapsedSoundCycles - 1 rounds, so the
        /// default of 20 gives 19.
        /// </summary>
        private int elapsedSoundCycles;
        private int elapsedVibrateCycles;
        /// <summary>
        /// When true, the alarm thread sets the output volume to elapsedSoundVolume and restores
        /// userVolume afterwards.
        /// </summary>
        private bool setVolumeToMax;
        /// <summary>
        /// Pause between alarm rounds, in seconds.
        /// </summary>
        private int timeBetweenAlarms;

        #endregion

        #region sound

        /// <summary>
        /// Sound API from aygshell. SndOpen gives a handle for SndPlayAsync, SndClose frees it, and
        /// SndStop stops sounds within the given scope.
        /// </summary>
        [DllImport("aygshell.dll")]
        static extern UInt32 SndOpen(string pszSoundFile, ref IntPtr phSound);

        [DllImport("aygshell.dll")]
        static extern uint SndPlayAsync(IntPtr hSound, uint dwFlags);

        [DllImport("aygshell.dll")]
        static extern uint SndClose(IntPtr hSound);

        [DllImport("aygshell.dll")]
        static extern uint SndStop(int SoundScope, IntPtr hSound);

        /// <summary>
        /// Paths of the two tap sounds and the alarm sound. loadSettings loads them with defaults
        /// under AppPath\snd, and the global settings view changes them.
        /// </summary>
        private string soundLocationClick;
        private string soundLocationClick2;
        private string soundLocationElapsed;

        /// <summary>
        /// Open handles for the three sounds. They stay zero until Form1_Load opens them and are
        /// closed again in exitApp. The alarm itself plays by path with SndPlaySync, not through
        /// hSoundElapsed.
        /// </summary>
        private IntPtr hSoundClick = IntPtr.Zero;
        private IntPtr hSoundClick2 = IntPtr.Zero;
        private IntPtr hSoundElapsed = IntPtr.Zero;

        /// <summary>
        /// Foreground thread for the current alarm; a new one is started for each alarm.
        /// </summary>
        private Thread elapsedThread;

        /// <summary>
        /// Plays a file and returns only when it ends, which is what spaces out the alarm rounds in
        /// playElapsed_Thread.
        /// </summary>
        [DllImport("aygshell.dll")]
        static extern uint SndPlaySync(string pszSoundFile, uint dwFlags);

        /// <summary>
        /// Scope passed to SndStop so that all sounds of this process stop.
        /// </summary>
        private const int SND_SCOPE_PROCESS = 1;

        #endregion

        #region power

        /// <summary>
        /// timer_Thread uses PowerPolicyNotify with PPN_UNATTENDEDMODE and SystemIdleTimerReset
        /// while any timer is active; exitApp leaves unattended mode.
        /// </summary>
        [DllImport("coredll.dll")]
        static extern bool PowerPolicyNotify(int dwMessage, bool dwData);

        [DllImport("coredll.dll")]
        static extern void SystemIdleTimerReset();

        private const int PPN_UNATTENDEDMODE = 3;
        /// <summary>
        /// Whether unattended mode is currently requested. timer_Thread sets it from the call's
        /// result, and exitApp leaves the mode if it is set.
        /// </summary>
        private bool isUnattended;

        #endregion

        #region userinterface

        /// <summary>
        /// Runs drawTimer_Callback every 40 ms on a thread-pool thread, starting in the
        /// constructor.
        /// </summary>
        private System.Threading.Timer drawTimer;
        private TimerCallback drawTimerCallback;
        /// <summary>
        /// Set by the UI handlers after any change; drawTimer_Callback turns it into one repaint
        /// and clears it.
        /// </summary>
        private bool updateGFX = false;

        /// <summary>
        /// Used by HideApp to minimise the window.
        /// </summary>
        [DllImport("coredll.dll")]
        static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        #endregion

        #region volume

        /// <summary>
        /// waveOut volume levels. Each value repeats one 16-bit level in both halves, which
        /// waveOutSetVolume reads as the left channel in the low word and the right channel in the
        /// high word. The levels rise in five equal steps from silent to full.
        /// </summary>
        public enum Volumes
        {
            OFF = 0x00000000,
            LOW = 0x33333333,
            NORMAL = 0x66666666,
            MEDIUM = unchecked((int)0x99999999),
            HIGH = unchecked((int)0xCCCCCCCC),
            VERY_HIGH = unchecked((int)0xFFFFFFFF),
        }

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern int waveOutSetVolume(IntPtr device, int volume);

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern int waveOutGetVolume(IntPtr device, ref int volume);

        /// <summary>
        /// Volume of the first waveOut device. The getter returns only exact matches of the six
        /// levels; any other value, or a failed read that leaves vol at 0, gives OFF. The setter
        /// writes the level unchanged.
        /// </summary>
        public static Volumes Volume
        {
            get
            {
                int vol = 0;
                IntPtr myFirstDeviceID = IntPtr.Zero;
                waveOutGetVolume(myFirstDeviceID, ref vol);
                switch (vol)
                {
                    case (int)Volumes.OFF:
                        return Volumes.OFF;
                    case (int)Volumes.LOW:
                        return Volumes.LOW;
                    case (int)Volumes.NORMAL:
                        return Volumes.NORMAL;
                    case (int)Volumes.MEDIUM:
                        return Volumes.MEDIUM;
                    case (int)Volumes.HIGH:
                        return Volumes.HIGH;
                    case (int)Volumes.VERY_HIGH:
                        return Volumes.VERY_HIGH;
                    default:
                        return Volumes.OFF;
                }
            }
            set
            {
                IntPtr myFirstDeviceID = IntPtr.Zero;
                waveOutSetVolume(myFirstDeviceID, (int)value);
            }
        }

        /// <summary>
        /// Alarm volume, read from the registry with VERY_HIGH as the default.
        /// </summary>
        public Volumes elapsedSoundVolume;
        /// <summary>
        /// Volume captured at the end of Form1_Load and restored after an alarm raised the volume.
        /// </summary>
        public Volumes userVolume;

        #endregion

        #region language

        /// <summary>
        /// Culture for all resource lookups, and the language code it was made from. loadSettings
        /// sets both, and saveSettings writes the code back.
        /// </summary>
        private CultureInfo culture;
        private string language;

        #endregion

        #region gfx
        /// <summary>
        /// Row height of Main, clientHeight / numItems, and the size that all full-size images are
        /// scaled to.
        /// </summary>
        private int itemHeight;

        /// <summary>
        /// Colours read from the registry as #RRGGBB text; loadSettings builds the pen and brushes
        /// below from them.
        /// </summary>
        private Color itemColor;
        private Color itemLineColor;
        private Pen itemLinePen;

        /// <summary>
        /// Right margin for text in Main: 5 pixels for each whole 240 pixels of form width, by
        /// integer division. Widths 240 and 320 give 5, and 480 gives 10.
        /// </summary>
        private int itemTextSpaceX;

        /// <summary>
        /// Font of the time read-outs, set at the end of loadSettings.
        /// </summary>
        private Font itemFont;
        private Color itemFontColor;
        private SolidBrush itemFontBrush;
        private Color itemFontElapsedColor;
        /// <summary>
        /// Brush for negative countdowns, drawn in the elapsed colour.
        /// </summary>
        private SolidBrush itemFontRedBrush;
        private Color itemFontDisabledColor;
        private SolidBrush itemFontDisabledBrush;
        /// <summary>
        /// Parses #RRGGBB or RRGGBB. Any length other than 6 after removing # throws, and a pair
        /// that is not hex becomes 0 through HexStringToBase10Int. For example, #FF8000 gives red
        /// 255, green 128 and blue 0, and FFZZ00 gives 255, 0 and 0.
        /// </summary>
        protected Color HexStringToColor(string hex)
        {
            hex = hex.Replace("#", "");
            if (hex.Length != 6)
            {
                throw new Exception(hex + " is not a valid 6-place hexadecimal color code.");

            }
            String r, g, b;
            r = hex.Substring(0, 2);
            g = hex.Substring(2, 2);
            b = hex.Substring(4, 2);
            return Color.FromArgb(HexStringToBase10Int(r), HexStringToBase10Int(g), HexStringToBase10Int(b));
        }
        /// <summary>
        /// Any parse failure returns 0 instead of throwing.
        /// </summary>
        protected int HexStringToBase10Int(string hex)
        {
            int b = 0;
            try
            {
                b = Convert.ToInt32(hex, 16);
            }
            catch
            {
                b = 0;
            }
            return b;
        }
        /// <summary>
        /// Writes red, green and blue as two upper-case hex digits each after a #, dropping alpha.
        /// Red 255, green 128 and blue 0 give #FF8000, the form that HexStringToColor reads back.
        /// </summary>
        public static String ColorToHexString(Color color)
        {
            byte[] bytes = new byte[3];

            bytes[0] = color.R;
            bytes[1] = color.G;
            bytes[2] = color.B;
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                // High nibble first: 128 >> 4 is 8 and 128 & 0xF is 0, which gives 80.
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            string hex = new string(chars);
            return "#" + hex;
        }
        #endregion

        /// <summary>
        /// doVibrateOneTime fills only LedNum and OffOnBlink, setting OffOnBlink to 1 to switch the
        /// LED on and 0 to switch it off.
        /// </summary>
        [DllImport("coredll.dll")]
        static extern bool NLedSetDevice(uint nDeviceId, ref NLED_SETTINGS_INFO pInput);
        /// <summary>
        /// Passed by reference to native code, so the field order and sizes must match the native
        /// structure.
        /// </summary>
        struct NLED_SETTINGS_INFO
        {
            public uint LedNum;
            public int OffOnBlink;
            public long TotalCycleTime;
            public long OnTime;
            public long OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        /// <summary>
        /// doVibrateOneTime starts the vibrator with an empty note list and stops it with
        /// VibrateStop.
        /// </summary>
        [DllImport("aygshell.dll", SetLastError = true)]
        private static extern bool Vibrate(uint cvn, IntPtr rgvn, uint fRepeat, uint dwTimeout);
        [DllImport("aygshell.dll")]
        private static extern int VibrateStop();

        /// <summary>
        /// Sets up the controls and starts the 40 ms draw timer at once, before Load. Before Load
        /// the timer requests no repaint, because someTimerIsEnabled and updateGFX are still false.
        /// Subscribing to the orientation sensor is wrapped in a try block.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;

            drawTimerCallback = new TimerCallback(drawTimer_Callback);
            drawTimer = new System.Threading.Timer(
                drawTimerCallback,
                null,
                0,
                40);

            // Any failure to attach the handler is ignored, and the orientation handler then never
            // runs.
            try
            {
                mySensor.OrientationChanged +=
                                new OrientationChangedHandler(mySensor_OrientationChanged);
            }
            catch
            { }
        }

        /// <summary>
        /// Maps a sensor reading to a screen rotation. Portrait always applies, while landscape and
        /// reverse landscape apply only when their allow flags are set. Any other reading, such as
        /// FaceUp, leaves the rotation as it is.
        /// </summary>
        private void mySensor_OrientationChanged(IGSensor sender)
        {
            myOrientation = sender.Orientation;

            if (myOrientation == Sensors.ScreenOrientation.Portrait)
            {
                SystemSettings.ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0;
            }
            else if (myOrientation == Sensors.ScreenOrientation.Landscape && allowLandscape)
            {
                SystemSettings.ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation.Angle90;
            }
            else if (myOrientation == Sensors.ScreenOrientation.ReverseLandscape && allowReverseLandscape)
            {
                SystemSettings.ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270;
            }
        }

        /// <summary>
        /// Minimises the window. timer_Thread and the draw timer keep running while the window is
        /// hidden.
        /// </summary>
        private void HideApp()
        {
            int SW_MINIMIZE = 6;
            ShowWindow(hWnd, SW_MINIMIZE);
        }

        /// <summary>
        /// Launches the program's own executable again with no arguments; timer_Thread calls it
        /// when an alarm fires.
        /// </summary>
        private void ShowApp()
        {
            System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().GetName().CodeBase, "");
        }

        /// <summary>
        /// Once a second, starts the alarm for each running countdown that has at most 1500 ms left
        /// and has not rung yet. It then counts the slots that are running or showing an alarm. For
        /// example, SetTime 60000 with 58600 ms elapsed leaves 1400, so the alarm starts. The loop
        /// never ends and runs on a background thread, so it stops with the process.
        /// </summary>
        private void timer_Thread()
        {
            int activeTimers = 0;

            while (true)
            {
                activeTimers = 0;
                for (int i = 0; i < numItems; i++)
                {
                    // For a countdown longer than 1.5 s, checks one second apart make the alarm
                    // start with roughly 0.5 to 1.5 s still left.
                    if (timers[i].Stopwatch.IsRunning && (timers[i].Mode == Timermode.Timer) && ((timers[i].SetTime - timers[i].Stopwatch.ElapsedMilliseconds) <= 1500) && !timers[i].AlarmPlayed)
                    {
                        // Both flags are set before the alarm thread starts, since
                        // playElapsed_Thread picks the lowest-index slot whose Elapsed is set.
                        timers[i].AlarmPlayed = true;
                        timers[i].Elapsed = true;

                        ShowApp();
                        playElapsed();
                    }

                    // An elapsed slot counts as active even when its stopwatch was stopped, so the
                    // idle timer keeps being reset while the alarm shows.
                    if (timers[i].Stopwatch.IsRunning || timers[i].Elapsed)
                    {
                        activeTimers++;
                    }
                }

                if (activeTimers > 0)
                {
                    // Reset on every loop while something is active, so the idle timeout keeps
                    // restarting. Unattended mode is requested again on each loop until a call
                    // succeeds.
                    SystemIdleTimerReset();
                    someTimerIsEnabled = true;
                    if (!isUnattended)
                    {
                        isUnattended = PowerPolicyNotify(PPN_UNATTENDEDMODE, true);
                    }
                }
                else
                {
                    someTimerIsEnabled = false;
                    if (isUnattended)
                    {
                        // isUnattended stays true if leaving the mode fails, so the next loop
                        // tries again.
                        bool retUnattended = PowerPolicyNotify(PPN_UNATTENDEDMODE, false);
                        if (retUnattended)
                        {
                            isUnattended = false;
                        }
                    }
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Called every 40 ms off the UI thread. It repaints continuously while any timer is
        /// active, and otherwise only once each time a handler sets updateGFX.
        /// </summary>
        private void drawTimer_Callback(object stateInfo)
        {
            if (someTimerIsEnabled || updateGFX)
            {
                thisInvalidate();
                updateGFX = false;
            }
        }

        /// <summary>
        /// Sizes the form to the screen's working area minus the menu bar and rebuilds everything
        /// that depends on that size: layout units, the back buffer and all scaled images. It runs
        /// only when the form's size differs from the last computed client size; the first call
        /// runs because both fields start at 0. Form1_Resize calls it on every resize.
        /// </summary>
        private void InitApp()
        {
            if ((clientWidth != this.Width) || (clientHeight != this.Height))
            {
                // save some program start variables
                AppPath = Path.GetDirectoryName(base.GetType().Assembly.GetModules()[0].FullyQualifiedName);
                // The window handle is stored for HideApp.
                hWnd = this.Handle;

                // set size of client window and form
                clientWidth = Screen.PrimaryScreen.WorkingArea.Width;
                // The menu bar height is taken off the working area so the back buffer matches the
                // area above it.
                clientHeight = Screen.PrimaryScreen.WorkingArea.Height - SystemInformation.MenuHeight;

                this.Width = clientWidth;
                this.Height = clientHeight;

                if ((SystemSettings.ScreenOrientation == Microsoft.WindowsCE.Forms.ScreenOrientation.Angle90) || (SystemSettings.ScreenOrientation == Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270))
                {
                    isLandscape = true;
                }
                else
                {
                    isLandscape = false;
                }

                // With a client area 240 wide and 240 high, spaceX is 30 and spaceY is 20; integer
                // division drops any remainder.
                spaceX = clientWidth / settingsLayoutFactorX;
                spaceY = clientHeight / settingsLayoutFactorY;

                // Uses the form's Width, which was just set to clientWidth.
                itemTextSpaceX = 5 * (Width / 240);

                // set double buffer
                try
                {
                    gxBuffer.ReleaseHdc(hdcDest);
                }
                catch
                {
                    // it doesnt matter that this try-catch is here
                }
                try
                {
                    // The first call has no buffer yet; the exception from that is ignored on
                    // purpose. The old Graphics goes before the bitmap it draws on.
                    gxBuffer.Dispose();
                    backBuffer.Dispose();
                }
                catch
                {
                    // it doesnt matter that this try-catch is here
                }

                backBuffer = new Bitmap(clientWidth, clientHeight);
                gxBuffer = Graphics.FromImage(backBuffer);
                // hdcDest is released at once, since gxBuffer refuses to draw while it is out. It
                // stays usable for the IImage draws in OnPaint, which write through it into the
                // same back buffer that gxBuffer draws on.
                hdcDest = gxBuffer.GetHdc();
                gxBuffer.ReleaseHdc(hdcDest);

                // With clientHeight 240, each of the six rows is 40 pixels high. With 250 each row
                // is 41 pixels and the last 4 pixels stay unused.
                itemHeight = clientHeight / numItems;

                // The previous images are released before new ones are scaled to the new row
                // height. The catch covers null entries, for example on the first call when
                // nothing is loaded yet.
                foreach (IImage iImageTemp in imageItem)
                {
                    try
                    {
                        Marshal.ReleaseComObject(iImageTemp);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    Marshal.ReleaseComObject(imageTimer);
                    Marshal.ReleaseComObject(imageStopwatch);
                    Marshal.ReleaseComObject(imageAdd);
                    Marshal.ReleaseComObject(imageUp);
                    Marshal.ReleaseComObject(imageDown);
                    Marshal.ReleaseComObject(imageRingOff);
                    Marshal.ReleaseComObject(imageSelected);
                    Marshal.ReleaseComObject(imageCheckbox);
                    Marshal.ReleaseComObject(imageOpen);
                }
                catch
                {
                }

                // load gfx
                Guid CLSID_ImagingFactory = new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E");

                IImage iImage = null;
                IBitmapImage iBmp = null;
                // One imaging factory serves all the loads below and is released at the end.
                IImagingFactory pImgFactory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ImagingFactory));


                int intListCounter = 0;

                // Each image is decoded from its file and then scaled to a square bitmap of the
                // given size in 32-bit ARGB, which keeps the PNG alpha channel.
                pImgFactory.CreateImageFromFile(AppPath + "\\icons\\timer.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageTimer = (IImage)iBmp;
                pImgFactory.CreateImageFromFile(AppPath + "\\icons\\stopwatch.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageStopwatch = (IImage)iBmp;

                // Cleared and refilled with one entry per slot, image or null, so index i always
                // matches timers[i]. loadIcon relies on these entries already existing.
                imageItem.Clear();
                for (intListCounter = 0; intListCounter < numItems; intListCounter++)
                {
                    try
                    {
                        // On the first call from Form1_Load the icon paths are still unset;
                        // loadSettings later loads each slot's icon through loadIcon.
                        pImgFactory.CreateImageFromFile(timers[intListCounter].IconPath, out iImage);
                        pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                        imageItem.Add((IImage)iBmp);
                    }
                    catch
                    {
                        imageItem.Add(null);
                    }
                }

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\add.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageAdd = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\up.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageUp = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\down.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageDown = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\ring_off.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageRingOff = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\selected.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight / 2, (uint)itemHeight / 2, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageSelected = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\checkbox.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight / 2, (uint)itemHeight / 2, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageCheckbox = (IImage)iBmp;

                pImgFactory.CreateImageFromFile(AppPath + "\\gfx\\open.png", out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight / 2, (uint)itemHeight / 2, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageOpen = (IImage)iBmp;

                // imageWidth mirrors itemHeight, and several layout formulas mix the two on the
                // assumption that they are equal.
                imageWidth = itemHeight;

                try
                {
                    // Releases the last decoded source image; the scaled bitmaps in the fields are
                    // kept for drawing.
                    Marshal.FinalReleaseComObject(iImage);
                }
                catch
                {
                }
                try
                {
                    Marshal.FinalReleaseComObject(pImgFactory);
                    pImgFactory = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Left empty so the form background is not erased before OnPaint, which covers the whole
        /// area from the back buffer; erasing first would make the screen flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }

        /// <summary>
        /// Draws the current view into the back buffer and then copies the buffer to the screen
        /// with one DrawImage. gxBuffer draws the lines, text and outlines, and IImage.Draw draws
        /// the images through hdcDest. Main shows one row per slot, Settings edits
        /// timers[selectedItem], and GlobalSettings shows the option list. The layout math here
        /// must match the hit tests in recognizeClick.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (currentForm == mForm.Main)
            {
                gxBuffer.Clear(itemColor);

                for (int i = 0; i < numItems; i++)
                {
                    // The separator at the top of each row; row i spans i * itemHeight to (i + 1)
                    // * itemHeight.
                    gxBuffer.DrawLine(itemLinePen, 0, i * itemHeight, clientWidth, i * itemHeight);

                    if (i == selectedItem)
                    {
                        // Inset by one pixel so the outline stays inside the row.
                        Rectangle rectSelected = new Rectangle(1, i * itemHeight + 1, clientWidth - 2, itemHeight - 2);
                        gxBuffer.DrawRectangle(selectedPen, rectSelected);
                    }

                    if (timers[i].Enabled)
                    {
                        int tmpImgX = 0;
                        int tmpImgY = i * itemHeight;
                        // For IImage.Draw, the third and fourth Rectangle values act as the right
                        // and bottom edges of the native RECT it takes, so this is an itemHeight
                        // square at the left of the row. The outlines drawn with
                        // gxBuffer.DrawRectangle use real width and height instead.
                        Rectangle rectRes = new Rectangle(tmpImgX, tmpImgY, tmpImgX + itemHeight, tmpImgY + itemHeight);

                        // Icon choice, in order: the ring-off image while the alarm shows, then
                        // the slot's own icon, then the stock image for its mode.
                        if (timers[i].Elapsed)
                        {
                            imageRingOff.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                        }
                        else if ((imageItem != null) && (imageItem[i] != null))
                        {
                            imageItem[i].Draw(hdcDest, ref rectRes, IntPtr.Zero);
                        }
                        else if (timers[i].Mode == Timermode.Stopwatch)
                        {
                            imageStopwatch.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                        }
                        else
                        {
                            imageTimer.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                        }

                        if (!isLandscape)
                        {
                            // Portrait: the name is right-aligned to the form width minus the
                            // margin, in the top half of the row.
                            gxBuffer.DrawString(
                            timers[i].Name,
                            generalFont,
                            itemFontBrush,
                            Width - gxBuffer.MeasureString(timers[i].Name, generalFont).Width - itemTextSpaceX,
                            (i * itemHeight) + gxBuffer.MeasureString(timers[i].Name, generalFont).Height / 2,
                            stringFormat);
                        }
                        else if (isLandscape == true)
                        {
                            // Landscape: the name starts just right of the icon column.
                            gxBuffer.DrawString(
                            timers[i].Name,
                            generalFont,
                            itemFontBrush,
                            itemHeight + itemTextSpaceX,
                            (i * itemHeight) + gxBuffer.MeasureString(timers[i].Name, generalFont).Height / 2,
                            stringFormat);
                        }

                        String sTime = string.Empty;
                        // Stopwatch mode shows the elapsed time. Timer mode shows SetTime minus
                        // the elapsed time, which turns negative once zero is passed.
                        if (timers[i].Mode == Timermode.Stopwatch)
                        {
                            sTime = Milliseconds2TimeString(timers[i].Stopwatch.ElapsedMilliseconds, Timermode.Stopwatch);
                        }
                        else
                        {
                            sTime = Milliseconds2TimeString(timers[i].SetTime - timers[i].Stopwatch.ElapsedMilliseconds, Timermode.Timer);
                        }

                        SizeF sizeText = gxBuffer.MeasureString(sTime, itemFont);
                        int wTextWidth = (int)sizeText.Width;
                        Brush tmpBrush;
                        // Grey digits mark an entry that is stopped or not yet started; white
                        // digits mark a running one.
                        if (timers[i].Stopwatch.IsRunning)
                        {
                            tmpBrush = itemFontBrush;
                        }
                        else
                        {
                            tmpBrush = itemFontDisabledBrush;
                        }

                        // A leading minus comes only from a countdown past zero. It is drawn in
                        // the elapsed colour whether or not the countdown still runs.
                        if (sTime.Substring(0, 1) == "-")
                        {
                            // The y puts the centre of the digits half their height above the
                            // row's bottom, plus 3 pixels, so the digits fill the lower part of
                            // the row under the name.
                            gxBuffer.DrawString(
                            sTime,
                            itemFont,
                            itemFontRedBrush,
                            clientWidth - wTextWidth - itemTextSpaceX,
                            (i * itemHeight) + (itemHeight - gxBuffer.MeasureString(sTime, itemFont).Height / 2) + 3,
                            stringFormat);
                        }
                        else
                        {
                            gxBuffer.DrawString(
                            sTime,
                            itemFont,
                            tmpBrush,
                            clientWidth - wTextWidth - itemTextSpaceX,
                            (i * itemHeight) + (itemHeight - gxBuffer.MeasureString(sTime, itemFont).Height / 2) + 3,
                            stringFormat);
                        }
                    }
                    else
                    {
                        int tmpImgX = 0;
                        int tmpImgY = i * itemHeight;
                        Rectangle rectRes = new Rectangle(tmpImgX, tmpImgY, tmpImgX + itemHeight, tmpImgY + itemHeight);
                        imageAdd.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                        // An unused last row shows the current clock time instead, in the disabled
                        // colour.
                        if (i == numItems - 1)
                        {
                            String sTime =
                            DateTime.Now.ToShortTimeString();
                            SizeF sizeText = gxBuffer.MeasureString(sTime, itemFont);
                            int wTextWidth = (int)sizeText.Width;
                            gxBuffer.DrawString(
                                sTime,
                                itemFont,
                                itemFontDisabledBrush,
                                clientWidth - wTextWidth - itemTextSpaceX,
                                (i * itemHeight) + (itemHeight - gxBuffer.MeasureString(sTime, itemFont).Height / 2) + 3,
                                stringFormat);
                        }
                    }

                    // Runs on the first Main paint only; the flag is cleared at once, so later
                    // rows and paints skip it.
                    if (firstLoop)
                    {
                        firstLoop = !firstLoop;
                        if (responseVibrateEnabled)
                        {
                            mVibrate();
                        }
                    }
                }
            }
            else if (currentForm == mForm.Settings)
            {
                // Settings view for timers[selectedItem]. Positions are grid cells of spaceX by
                // spaceY, and images are centred on a column by subtracting imageWidth / 2.
                gxBuffer.Clear(itemColor);

                // Name
                gxBuffer.DrawString(
                    timers[selectedItem].Name,
                    generalFont,
                    itemFontBrush,
                    (Width - gxBuffer.MeasureString(timers[selectedItem].Name, generalFont).Width) / 2,
                    spaceY);

                // Timermode
                gxBuffer.DrawString(
                    lang.GetString("timer", culture),
                    generalFont,
                    itemFontBrush,
                    spaceX * offsetX_TimermodeTimer - gxBuffer.MeasureString(lang.GetString("timer", culture), generalFont).Width / 2,
                    spaceY * offsetY_TimermodeTimer - gxBuffer.MeasureString(lang.GetString("timer", culture), generalFont).Height);

                // With 30 by 20 cells and 40-pixel images, this covers x 40 to 80 and y 60 to 100;
                // recognizeClick tests the same box.
                Rectangle rectRes = new Rectangle(
                    spaceX * offsetX_TimermodeTimer - imageWidth / 2, spaceY * offsetY_TimermodeTimer,
                    spaceX * offsetX_TimermodeTimer - imageWidth / 2 + itemHeight, spaceY * offsetY_TimermodeTimer + itemHeight);
                imageTimer.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                //Icon
                gxBuffer.DrawString(
                "Icon",
                generalFont,
                itemFontBrush,
                spaceX * offsetX_TimermodeIcon - gxBuffer.MeasureString("Icon", generalFont).Width / 2,
                spaceY * offsetY_TimermodeIcon - gxBuffer.MeasureString("Icon", generalFont).Height);

                // Without a loaded custom icon, a prompt is drawn in the icon's place; the tap
                // target stays the same box.
                if ((imageItem != null) && (imageItem[selectedItem] != null))
                {
                    rectRes = new Rectangle(
                    spaceX * offsetX_TimermodeIcon - imageWidth / 2, spaceY * offsetY_TimermodeIcon,
                    spaceX * offsetX_TimermodeIcon - imageWidth / 2 + itemHeight, spaceY * offsetY_TimermodeIcon + itemHeight);
                    imageItem[selectedItem].Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }
                else
                {
                    gxBuffer.DrawString(
                    "Tap to select",
                    smallFont,
                    itemFontBrush,
                    spaceX * offsetX_TimermodeIcon - gxBuffer.MeasureString("Tap to select", smallFont).Width / 2,
                    spaceY * offsetY_TimermodeIcon);
                }

                //Stopwatch
                gxBuffer.DrawString(
                    lang.GetString("stopwatch", culture),
                    generalFont,
                    itemFontBrush,
                    spaceX * offsetX_TimermodeStopwatch - gxBuffer.MeasureString(lang.GetString("stopwatch", culture), generalFont).Width / 2,
                    spaceY * offsetY_TimermodeStopwatch - gxBuffer.MeasureString(lang.GetString("timer", culture), generalFont).Height);

                rectRes = new Rectangle(
                    spaceX * offsetX_TimermodeStopwatch - imageWidth / 2, spaceY * offsetY_TimermodeStopwatch,
                    spaceX * offsetX_TimermodeStopwatch - imageWidth / 2 + itemHeight, spaceY * offsetY_TimermodeStopwatch + itemHeight);
                imageStopwatch.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                // The time read-out and the six plus and minus buttons exist only for an enabled
                // Timer entry; recognizeClick tests them under the same condition.
                String sTime = string.Empty;

                if ((timers[selectedItem].Mode == Timermode.Timer) && (timers[selectedItem].Enabled))
                {
                    sTime =
                        Milliseconds2TimeString(timers[selectedItem].SetTime, Timermode.Timer);
                    int wTextWidth = (int)gxBuffer.MeasureString(sTime, itemFont).Width;
                    gxBuffer.DrawString(
                        sTime,
                        itemFont,
                        itemFontBrush,
                        clientWidth / 2 - wTextWidth / 2,
                        spaceY * offsetY_Time,
                        stringFormat);

                    // The half-size check mark sits in the lower right quarter of the mode button
                    // and marks the active mode.
                    rectRes = new Rectangle(
                        spaceX * offsetX_TimermodeTimer,
                        spaceY * offsetY_TimermodeTimer + imageWidth / 2,
                        spaceX * offsetX_TimermodeTimer + imageWidth / 2,
                        spaceY * offsetY_TimermodeTimer + imageWidth / 2 + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_HoursAdd - imageWidth / 2, spaceY * offsetY_HoursAdd,
                        spaceX * offsetX_HoursAdd - imageWidth / 2 + itemHeight, spaceY * offsetY_HoursAdd + itemHeight);
                    imageUp.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_HoursSub - imageWidth / 2, spaceY * offsetY_HoursSub,
                        spaceX * offsetX_HoursSub - imageWidth / 2 + itemHeight, spaceY * offsetY_HoursSub + itemHeight);
                    imageDown.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_MinutesAdd - imageWidth / 2, spaceY * offsetY_MinutesAdd,
                        spaceX * offsetX_MinutesAdd - imageWidth / 2 + itemHeight, spaceY * offsetY_MinutesAdd + itemHeight);
                    imageUp.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_MinutesSub - imageWidth / 2, spaceY * offsetY_MinutesSub,
                        spaceX * offsetX_MinutesSub - imageWidth / 2 + itemHeight, spaceY * offsetY_MinutesSub + itemHeight);
                    imageDown.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_SecondsAdd - imageWidth / 2, spaceY * offsetY_SecondsAdd,
                        spaceX * offsetX_SecondsAdd - imageWidth / 2 + itemHeight, spaceY * offsetY_SecondsAdd + itemHeight);
                    imageUp.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                    rectRes = new Rectangle(
                        spaceX * offsetX_SecondsSub - imageWidth / 2, spaceY * offsetY_SecondsSub,
                        spaceX * offsetX_SecondsSub - imageWidth / 2 + itemHeight, spaceY * offsetY_SecondsSub + itemHeight);
                    imageDown.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }
                else if (timers[selectedItem].Mode == Timermode.Stopwatch && (timers[selectedItem].Enabled))
                {
                    rectRes = new Rectangle(
                        spaceX * offsetX_TimermodeStopwatch,
                        spaceY * offsetY_TimermodeStopwatch + imageWidth / 2,
                        spaceX * offsetX_TimermodeStopwatch + imageWidth / 2,
                        spaceY * offsetY_TimermodeStopwatch + imageWidth / 2 + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // The keyboard focus outline uses real width and height, imageWidth square, over
                // the same box as the focused button.
                if (currentControl_Settings == mForm_Settings.TimermodeTimer)
                {
                    rectRes = new Rectangle(spaceX * offsetX_TimermodeTimer - imageWidth / 2, spaceY * offsetY_TimermodeTimer,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimermodeStopwatch)
                {
                    rectRes = new Rectangle(spaceX * offsetX_TimermodeStopwatch - imageWidth / 2, spaceY * offsetY_TimermodeStopwatch,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeHoursAdd)
                {
                    rectRes = new Rectangle(spaceX * offsetX_HoursAdd - imageWidth / 2, spaceY * offsetY_HoursAdd,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeHoursSub)
                {
                    rectRes = new Rectangle(spaceX * offsetX_HoursSub - imageWidth / 2, spaceY * offsetY_HoursSub,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeMinutesAdd)
                {
                    rectRes = new Rectangle(spaceX * offsetX_MinutesAdd - imageWidth / 2, spaceY * offsetY_MinutesAdd,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeMinutesSub)
                {
                    rectRes = new Rectangle(spaceX * offsetX_MinutesSub - imageWidth / 2, spaceY * offsetY_MinutesSub,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeSecondsAdd)
                {
                    rectRes = new Rectangle(spaceX * offsetX_SecondsAdd - imageWidth / 2, spaceY * offsetY_SecondsAdd,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_Settings == mForm_Settings.TimeSecondsSub)
                {
                    rectRes = new Rectangle(spaceX * offsetX_SecondsSub - imageWidth / 2, spaceY * offsetY_SecondsSub,
                        imageWidth, imageWidth);
                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
            }
            else if (currentForm == mForm.GlobalSettings)
            {
                // Global settings: one row per option, with a pitch of imageWidth / 2 + 5. With
                // imageWidth 40 the pitch is 25, so rows start at 0, 25, 50 and so on up to 175,
                // and each is 20 high. The labels start 5 pixels right of the 20-pixel box.
                gxBuffer.Clear(itemColor);

                int x = 5;
                int y = imageWidth / 2 + 5;

                // Response Sound
                Rectangle rectRes = new Rectangle(x, y * offsetY_SoundNotification,
                    x + imageWidth / 2, y * offsetY_SoundNotification + imageWidth / 2);
                // Each option draws an empty checkbox and lays the check image over it when the
                // option is on.
                imageCheckbox.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                if (responseSoundEnabled)
                {
                    rectRes = new Rectangle(x, y * offsetY_SoundNotification,
                    x + imageWidth / 2, y * offsetY_SoundNotification + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // Response Vibrate
                rectRes = new Rectangle(x, y * offsetY_VibrateNotification,
                    x + imageWidth / 2, y * offsetY_VibrateNotification + imageWidth / 2);
                imageCheckbox.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                if (responseVibrateEnabled)
                {
                    rectRes = new Rectangle(x, y * offsetY_VibrateNotification,
                    x + imageWidth / 2, y * offsetY_VibrateNotification + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // Elapsed Sound
                rectRes = new Rectangle(x, y * offsetY_ElapsedSound,
                    x + imageWidth / 2, y * offsetY_ElapsedSound + imageWidth / 2);
                imageCheckbox.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                if (elapsedSoundEnabled)
                {
                    rectRes = new Rectangle(x, y * offsetY_ElapsedSound,
                    x + imageWidth / 2, y * offsetY_ElapsedSound + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // Elapsed Vibrate
                rectRes = new Rectangle(x, y * offsetY_ElapsedVibrate,
                    x + imageWidth / 2, y * offsetY_ElapsedVibrate + imageWidth / 2);
                imageCheckbox.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                if (elapsedVibrateEnabled)
                {
                    rectRes = new Rectangle(x, y * offsetY_ElapsedVibrate,
                    x + imageWidth / 2, y * offsetY_ElapsedVibrate + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // Max Volume
                rectRes = new Rectangle(x, y * offsetY_MaxVolume,
                    x + imageWidth / 2, y * offsetY_MaxVolume + imageWidth / 2);
                imageCheckbox.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                if (setVolumeToMax)
                {
                    rectRes = new Rectangle(x, y * offsetY_MaxVolume,
                    x + imageWidth / 2, y * offsetY_MaxVolume + imageWidth / 2);
                    imageSelected.Draw(hdcDest, ref rectRes, IntPtr.Zero);
                }

                // Sound Click
                rectRes = new Rectangle(x, y * offsetY_SoundClick,
                    x + imageWidth / 2, y * offsetY_SoundClick + imageWidth / 2);
                // The three sound rows show an open-file image instead of a checkbox, and their
                // labels carry the chosen file name.
                imageOpen.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                // Sound Click 2
                rectRes = new Rectangle(x, y * offsetY_SoundClick2,
                    x + imageWidth / 2, y * offsetY_SoundClick2 + imageWidth / 2);
                imageOpen.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                // Sound Elapsed
                rectRes = new Rectangle(x, y * offsetY_SoundElapsed,
                    x + imageWidth / 2, y * offsetY_SoundElapsed + imageWidth / 2);
                imageOpen.Draw(hdcDest, ref rectRes, IntPtr.Zero);

                // Labels are centred vertically on the box: y is the row top plus a quarter of
                // imageWidth.
                gxBuffer.DrawString(
                    lang.GetString("response_audio", culture),
                    generalFont,
                    itemFontBrush,
                    x + imageWidth / 2 + x,
                    y * offsetY_SoundNotification + imageWidth / 2 / 2,
                    stringFormat);
                gxBuffer.DrawString(
                    lang.GetString("response_vibrate", culture),
                    generalFont, itemFontBrush,
                    x + imageWidth / 2 + x,
                    y * offsetY_VibrateNotification + imageWidth / 2 / 2,
                    stringFormat);

                gxBuffer.DrawString(lang.GetString("elapsed_audio", culture), generalFont, itemFontBrush,
                    x + imageWidth / 2 + x,
                    y * offsetY_ElapsedSound + imageWidth / 2 / 2, stringFormat);
                gxBuffer.DrawString(lang.GetString("elapsed_vibrate", culture), generalFont, itemFontBrush,
                    x + imageWidth / 2 + x,
                    y * offsetY_ElapsedVibrate + imageWidth / 2 / 2, stringFormat);
                gxBuffer.DrawString(lang.GetString("max_volume", culture), generalFont, itemFontBrush,
                    x + imageWidth / 2 + x,
                    y * offsetY_MaxVolume + imageWidth / 2 / 2, stringFormat);

                gxBuffer.DrawString(lang.GetString("clicksound1", culture) + Path.GetFileName(soundLocationClick), generalFont, itemFontBrush, x + imageWidth / 2 + x,
                    y * offsetY_SoundClick + imageWidth / 2 / 2, stringFormat);
                gxBuffer.DrawString(lang.GetString("clicksound2", culture) + Path.GetFileName(soundLocationClick2), generalFont, itemFontBrush, x + imageWidth / 2 + x,
                    y * offsetY_SoundClick2 + imageWidth / 2 / 2, stringFormat);
                gxBuffer.DrawString(lang.GetString("elapsedsound", culture) + Path.GetFileName(soundLocationElapsed), generalFont, itemFontBrush, x + imageWidth / 2 + x,
                    y * offsetY_SoundElapsed + imageWidth / 2 / 2, stringFormat);

                // The focus outline spans the full width over the row's box height.
                if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundNotification)
                {
                    rectRes = new Rectangle(0, y * offsetY_SoundNotification,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.VibrateNotification)
                {
                    rectRes = new Rectangle(0, y * offsetY_VibrateNotification,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.ElapsedSound)
                {
                    rectRes = new Rectangle(0, y * offsetY_ElapsedSound,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.ElapsedVibrate)
                {
                    rectRes = new Rectangle(0, y * offsetY_ElapsedVibrate,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.MaxVolume)
                {
                    rectRes = new Rectangle(0, y * offsetY_MaxVolume,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundClick)
                {
                    rectRes = new Rectangle(0, y * offsetY_SoundClick,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundClick2)
                {
                    rectRes = new Rectangle(0, y * offsetY_SoundClick2,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }
                else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundElapsed)
                {
                    rectRes = new Rectangle(0, y * offsetY_SoundElapsed,
                        clientWidth - 1, imageWidth / 2);

                    gxBuffer.DrawRectangle(selectedPen, rectRes);
                }

                // The footer lines sit at 18 and 19 twentieths of the client height, computed as
                // clientHeight / 20 first, so a height of 240 gives y 216 and 228.
                gxBuffer.DrawString(
                applicationName + " " + applicationVersion + " - © 2008-2010 Sample Author",
                    footerFont, itemFontBrush,
                    3, clientHeight / 20 * 18,
                    stringFormat);

                gxBuffer.DrawString(
                    lang.GetString("visit", culture) + " http://touchwatch.example",
                        footerFont, itemFontBrush,
                        3, clientHeight / 20 * 19,
                        stringFormat);
            }

            // Copies the finished frame to the screen in one call.
            e.Graphics.DrawImage(backBuffer, 0, 0);

            base.OnPaint(e);
        }

        /// <summary>
        /// Starts a possible tap, swipe or hold: stores the press point and arms the one-shot hold
        /// timer with the current delay.
        /// </summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            stylusIsDown = true;
            gestureXstart = e.X;
            gestureYstart = e.Y;

            gestureTimer.Change(gestureHoldTimeDiff, -1);
        }

        /// <summary>
        /// Classifies the release unless a hold already took over, and sideways movement wins over
        /// vertical. From a press at 100,100, a release at 150,200 is East because diffX 50 exceeds
        /// 40, even though diffY is 100. A release at 110,170 gives diffX 10 and diffY 70, so it is
        /// South, which hides the program. Movement within the thresholds is a tap at the release
        /// point.
        /// </summary>
        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            if (stylusIsDown && !stylusIsHold)
            {
                stylusIsDown = false;

                int diffX = e.X - gestureXstart;
                int diffY = e.Y - gestureYstart;

                if (diffX > gestureMinDiffX)
                {
                    recognizeGesture(Gesture.East, e.X, e.Y);
                }
                else if (diffX < (gestureMinDiffX * (-1)))
                {
                    recognizeGesture(Gesture.West, e.X, e.Y);
                }
                else if (diffY > gestureMinDiffY)
                {
                    recognizeGesture(Gesture.South, e.X, e.Y);
                }
                else if (diffY < (gestureMinDiffY * (-1)))
                {
                    recognizeGesture(Gesture.North, e.X, e.Y);
                }
                else
                {
                    recognizeClick(e.X, e.Y, false);
                }
            }
            else if (stylusIsHold)
            {
                // After a hold, the release only ends it; no click or swipe follows.
                stylusIsDown = false;
                stylusIsHold = false;
            }

            // Resets the delay for the next press. The armed timer is not cancelled; when it fires
            // with stylusIsDown false, it only resets the delay again.
            gestureHoldTimeDiff = gestureHoldTimeDiffInit;
        }

        /// <summary>
        /// The one-shot gesture timer fires on a thread-pool thread and is passed on to the UI
        /// thread. If the stylus or a key is still down there, the press becomes a hold. In the
        /// Settings view the timer re-arms 50 ms sooner each time: 400, 350, ... down to 50 ms.
        /// This repeats the held button faster and faster. In other views it does not re-arm, so
        /// a hold acts once.
        /// </summary>
        private void gestureTimer_Tick(object state)
        {
            // A hold can open dialogs and change the menu, which only the UI thread may do.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(gestureTimerDelegate, state);
                return;
            }

            if (stylusIsDown)
            {
                stylusIsHold = true;

                if (currentForm == mForm.Settings)
                {
                    if (gestureHoldTimeDiff > gestureHoldTimeStep)
                    {
                        gestureHoldTimeDiff -= gestureHoldTimeStep;
                    }

                    // The timer is re-armed only here, so holding keeps repeating only in
                    // Settings, where the plus and minus buttons are.
                    gestureTimer.Change(gestureHoldTimeDiff, -1);
                }

                // A stylus hold repeats at the original press point with hold set, so
                // recognizeClick can tell it from a tap.
                if (!keyIsDown)
                {
                    recognizeClick(gestureXstart, gestureYstart, true);
                }
                else
                {
                    // A key hold acts as Enter with stylusIsHold already true, which
                    // Form1_KeyPress passes on to recognizeClick as the hold flag in Main.
                    Form1_KeyPress(this,
                        new KeyPressEventArgs(
                            Convert.ToChar(Keys.Enter)));
                }
            }
            else
            {
                // The release came first, so the press was a tap or swipe, which MouseUp already
                // handled.
                gestureHoldTimeDiff = gestureHoldTimeDiffInit;
            }
        }

        /// <summary>
        /// Keyboard navigation for all three views. It acts only while keyIsDown is set by KeyDown,
        /// and it sets updateGFX after acting. Keys are compared with key codes cast to char, so
        /// Enter matches char 13 and the arrows arrive through Form1_KeyDown.
        /// </summary>
        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (keyIsDown)
            {
                if (currentForm == mForm.Main)
                {
                    if (e.KeyChar == Convert.ToChar(Keys.Enter))
                    {
                        // Enter acts like a tap 2 pixels right of the icon column in the selected
                        // row, which starts or stops the entry, or resets it when the key is held.
                        // With no row selected (-1) the y is negative, no row matches and nothing
                        // happens.
                        recognizeClick(imageWidth + 2, selectedItem * itemHeight + 2, stylusIsHold);
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Down))
                    {
                        selectedItem++;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Up))
                    {
                        selectedItem--;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Left))
                    {
                        // Left acts like a tap 2 pixels inside the icon column, which opens
                        // Settings or silences the alarm.
                        recognizeClick(imageWidth - 2, selectedItem * itemHeight + 2, stylusIsHold);
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Right))
                    {
                        openGlobalSettings();
                    }

                    // Wraps the selection: Up from row 0, or from -1 at start, goes to row 5, and
                    // Down from row 5 goes to row 0.
                    if (selectedItem < 0)
                    {
                        selectedItem = numItems - 1;
                    }
                    else if (selectedItem >= numItems)
                    {
                        selectedItem = 0;
                    }
                }
                else if (currentForm == mForm.Settings)
                {
                    // Enter applies the focused control as if it had been tapped.
                    if (e.KeyChar == Convert.ToChar(Keys.Enter))
                    {
                        if (currentControl_Settings == mForm_Settings.TimermodeTimer)
                        {
                            setTimermodeTimer();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimermodeStopwatch)
                        {
                            setTimermodeStopwatch();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeHoursAdd)
                        {
                            setHoursAdd();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeHoursSub)
                        {
                            setHoursSub();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeMinutesAdd)
                        {
                            setMinutesAdd();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeMinutesSub)
                        {
                            setMinutesSub();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeSecondsAdd)
                        {
                            setSecondsAdd();
                        }
                        else if (currentControl_Settings == mForm_Settings.TimeSecondsSub)
                        {
                            setSecondsSub();
                        }
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Down))
                    {
                        currentControl_Settings = currentControl_Settings + 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Up))
                    {
                        currentControl_Settings = currentControl_Settings - 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Left))
                    {
                        currentControl_Settings = currentControl_Settings - 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Right))
                    {
                        currentControl_Settings = currentControl_Settings + 1;
                    }

                    // Wraps across all eight controls and skips Nothing: one past TimeSecondsSub
                    // goes to TimermodeTimer, and Nothing or below goes to TimeSecondsSub.
                    if (currentControl_Settings > mForm_Settings.TimeSecondsSub)
                    {
                        currentControl_Settings = mForm_Settings.TimermodeTimer;
                    }
                    else if (currentControl_Settings <= mForm_Settings.Nothing)
                    {
                        currentControl_Settings = mForm_Settings.TimeSecondsSub;
                    }

                    // Without time buttons, only the two mode controls can be reached. Tracing Up
                    // from TimermodeTimer: it becomes Nothing, wraps to TimeSecondsSub, and is
                    // then clamped back to TimermodeTimer. Down from TimermodeStopwatch lands on
                    // TimeHoursAdd and is clamped to TimermodeTimer.
                    if (!timers[selectedItem].Enabled || timers[selectedItem].Mode == Timermode.Stopwatch)
                    {
                        if (currentControl_Settings < mForm_Settings.TimermodeTimer)
                        {
                            currentControl_Settings = mForm_Settings.TimermodeStopwatch;
                        }
                        else if (currentControl_Settings > mForm_Settings.TimermodeStopwatch)
                        {
                            currentControl_Settings = mForm_Settings.TimermodeTimer;
                        }
                    }
                }
                else if (currentForm == mForm.GlobalSettings)
                {
                    // Enter toggles a checkbox option or opens the file dialog for a sound row.
                    if (e.KeyChar == Convert.ToChar(Keys.Enter))
                    {
                        if (currentControl_GlobalSettings == mForm_GlobalSettings.ElapsedSound)
                        {
                            setElapsedSound();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.ElapsedVibrate)
                        {
                            setElapsedVibrate();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.MaxVolume)
                        {
                            setMaxVolume();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundClick)
                        {
                            setSoundClick1();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundClick2)
                        {
                            setSoundClick2();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundElapsed)
                        {
                            setSoundElapsed();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.SoundNotification)
                        {
                            setSoundNotification();
                        }
                        else if (currentControl_GlobalSettings == mForm_GlobalSettings.VibrateNotification)
                        {
                            setVibrateNotification();
                        }
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Down))
                    {
                        currentControl_GlobalSettings = currentControl_GlobalSettings + 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Up))
                    {
                        currentControl_GlobalSettings = currentControl_GlobalSettings - 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Left))
                    {
                        currentControl_GlobalSettings = currentControl_GlobalSettings - 1;
                    }
                    else if (e.KeyChar == Convert.ToChar(Keys.Right))
                    {
                        currentControl_GlobalSettings = currentControl_GlobalSettings + 1;
                    }


                    // Global settings controls cycle through SoundNotification to SoundElapsed,
                    // skipping Nothing.
                    if (currentControl_GlobalSettings > mForm_GlobalSettings.SoundElapsed)
                    {
                        currentControl_GlobalSettings = mForm_GlobalSettings.SoundNotification;
                    }
                    else if (currentControl_GlobalSettings <= mForm_GlobalSettings.Nothing)
                    {
                        currentControl_GlobalSettings = mForm_GlobalSettings.SoundElapsed;
                    }
                }

                // Reached only after a key was handled; asks the draw timer for one repaint.
                updateGFX = true;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Treats a key press like a stylus press, so a held key repeats through the hold timer.
        /// Arrow keys are forwarded to Form1_KeyPress at once, while Enter reaches it through its
        /// own KeyPress event. keyIsDown must be set before forwarding, or KeyPress ignores the
        /// key.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            stylusIsDown = true;
            keyIsDown = true;

            gestureTimer.Change(gestureHoldTimeDiff, -1);

            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                Form1_KeyPress(this,
                    new KeyPressEventArgs(
                        Convert.ToChar(e.KeyCode)));

                e.Handled = true;
            }
        }

        /// <summary>
        /// Any key release ends a hold and restores the initial hold delay, even for keys that were
        /// not forwarded. The dialogs call it as they open, since they take the release.
        /// </summary>
        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            stylusIsDown = false;
            stylusIsHold = false;
            keyIsDown = false;
            gestureHoldTimeDiff = gestureHoldTimeDiffInit;

            e.Handled = true;
        }

        /// <summary>
        /// Left soft key: opens global settings from Main and removes the entry in Settings. In
        /// global settings it has no label and does nothing.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            playClick1();

            // mItemOK
            if (currentForm == mForm.Main)
            {
                openGlobalSettings();
            }
            else if (currentForm == mForm.Settings)
            {
                setRemove();
            }
            else if (currentForm == mForm.GlobalSettings)
            {

            }

            updateGFX = true;
        }
        /// <summary>
        /// Right soft key: hides the program from Main, and accepts and saves in both settings
        /// views.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)
        {
            playClick1();

            // mItemCancel
            if (currentForm == mForm.Main)
            {
                HideApp();
            }
            else if (currentForm == mForm.Settings)
            {
                setAccept();
            }
            else if (currentForm == mForm.GlobalSettings)
            {
                setGlobalAccept();
            }

            updateGFX = true;
        }

        /// <summary>
        /// Clears the keyboard focus so no outline shows until an arrow key is pressed.
        /// </summary>
        private void openSettings()
        {
            currentControl_Settings = mForm_Settings.Nothing;
            changeForm(mForm.Settings);
        }

        private void openGlobalSettings()
        {
            currentControl_GlobalSettings = mForm_GlobalSettings.Nothing;
            changeForm(mForm.GlobalSettings);
        }

        /// <summary>
        /// In any view, a swipe down hides the program and a swipe up opens global settings; east
        /// and west swipes only trigger a repaint.
        /// </summary>
        private void recognizeGesture(Gesture gesture, int mx, int my)
        {
            if (gesture == Gesture.South)
            {
                HideApp();
            }
            else if (gesture == Gesture.North)
            {
                openGlobalSettings();
            }

            updateGFX = true;
        }

        /// <summary>
        /// Handles a tap or hold at (mx, my) for the current view. Hold is true for repeats coming
        /// from the gesture timer.
        /// </summary>
        private void recognizeClick(int mx, int my, bool hold)
        {
            if (currentForm == mForm.Main)
            {
                int index = -1;

                // Rows are tested top down with both edges inclusive, so a point on a border
                // belongs to the upper row: with 40-pixel rows, y 80 selects row 1. A y above the
                // first row or below the last matches nothing and leaves the selection unchanged.
                for (int i = 0; i < numItems; i++)
                {
                    if (my >= i * itemHeight && my <= ((i + 1) * itemHeight))
                    {
                        index = i;

                        selectedItem = index;
                        break;
                    }
                }

                if (index != -1)
                {
                    // A tap in the icon column silences every alarm if this entry's alarm is
                    // showing, and otherwise opens Settings. Holds skip this branch and reach the
                    // reset below.
                    if (mx < imageWidth && !hold)
                    {
                        playClick1();

                        if (timers[index].Elapsed)
                        {
                            stopElapsed(-1);
                        }
                        else
                        {
                            openSettings();
                        }
                    }
                    else if (timers[index].Enabled)
                    {
                        // A hold sets the entry back to zero, clears AlarmPlayed so the alarm can
                        // ring on the next run, and silences all alarms. The sleep then blocks the
                        // UI thread for 100 ms.
                        if (hold)
                        {
                            playClick2();

                            timers[index].Stopwatch.Reset();
                            timers[index].Elapsed = false;
                            timers[index].AlarmPlayed = false;
                            stopElapsed(-1);

                            Thread.Sleep(100);
                        }
                        else
                        {
                            playClick1();

                            // A tap starts or stops the entry. Stopping also clears its alarm
                            // display and silences all alarm sound and vibration. A restart
                            // continues from the elapsed time; only a hold resets it.
                            if (!timers[index].Stopwatch.IsRunning)
                            {
                                timers[index].Stopwatch.Start();
                            }
                            else
                            {
                                timers[index].Stopwatch.Stop();
                                timers[index].Elapsed = false;
                                stopElapsed(-1);
                            }
                        }
                    }
                    else
                    {
                        // On a disabled slot, a tap opens Settings and a hold only plays the
                        // click.
                        playClick1();

                        if (!hold)
                        {
                            openSettings();
                        }
                    }
                }
            }
            else if (currentForm == mForm.Settings)
            {
                // The hit boxes mirror OnPaint: the left edge is the column centre minus
                // imageWidth / 2, the top is the grid row, each box is itemHeight wide and high,
                // and the edges are inclusive.
                if (timers[selectedItem].Mode == Timermode.Timer && (timers[selectedItem].Enabled))
                {
                    // Hours add
                    if (mx >= spaceX * offsetX_HoursAdd - imageWidth / 2 && my >= spaceY * offsetY_HoursAdd &&
                        mx <= spaceX * offsetX_HoursAdd - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_HoursAdd + itemHeight)
                    {
                        setHoursAdd();
                    }
                        // Hours sub
                    else if (mx >= spaceX * offsetX_HoursSub - imageWidth / 2 && my >= spaceY * offsetY_HoursSub &&
                          mx <= spaceX * offsetX_HoursSub - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_HoursSub + itemHeight)
                    {
                        setHoursSub();
                    }
                        // Minutes add
                    else if (mx >= spaceX * offsetX_MinutesAdd - imageWidth / 2 && my >= spaceY * offsetY_MinutesAdd &&
                          mx <= spaceX * offsetX_MinutesAdd - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_MinutesAdd + itemHeight)
                    {
                        setMinutesAdd();
                    }
                        // Minutes sub
                    else if (mx >= spaceX * offsetX_MinutesSub - imageWidth / 2 && my >= spaceY * offsetY_MinutesSub &&
                          mx <= spaceX * offsetX_MinutesSub - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_MinutesSub + itemHeight)
                    {
                        setMinutesSub();
                    }
                        // Seconds add
                    else if (mx >= spaceX * offsetX_SecondsAdd - imageWidth / 2 && my >= spaceY * offsetY_SecondsAdd &&
                          mx <= spaceX * offsetX_SecondsAdd - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_SecondsAdd + itemHeight)
                    {
                        setSecondsAdd();
                    }
                        // Seconds sub
                    else if (mx >= spaceX * offsetX_SecondsSub - imageWidth / 2 && my >= spaceY * offsetY_SecondsSub &&
                         mx <= spaceX * offsetX_SecondsSub - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_SecondsSub + itemHeight)
                    {
                        setSecondsSub();
                    }
                    else if (my >= spaceY * offsetY_Time - (int)gxBuffer.MeasureString("8", itemFont).Height / 2)
                    {
                        // The time read-out band is one digit height centred on its row, and
                        // tapping it opens the full time editor. It is tested only when no button
                        // was hit.
                        if (my <= spaceY * offsetY_Time + (int)gxBuffer.MeasureString("8", itemFont).Height / 2)
                        {
                            switchTimeEdit();
                        }
                    }
                }

                // Timermode Timer
                if (mx >= spaceX * offsetX_TimermodeTimer - imageWidth / 2 && my >= spaceY * offsetY_TimermodeTimer &&
                     mx <= spaceX * offsetX_TimermodeTimer - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_TimermodeTimer + itemHeight)
                {
                    // The mode boxes are tested on every Settings tap, whether or not the entry is
                    // enabled, and picking a mode enables the slot.
                    setTimermodeTimer();
                }
                    // Timermode Icon
                else if (mx >= spaceX * offsetX_TimermodeIcon - imageWidth / 2 && my >= spaceY * offsetY_TimermodeIcon &&
                     mx <= spaceX * offsetX_TimermodeIcon - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_TimermodeIcon + itemHeight)
                {
                    setTimermodeIcon();
                }
                    // Timermode Stopwatch
                else if (mx >= spaceX * offsetX_TimermodeStopwatch - imageWidth / 2 && my >= spaceY * offsetY_TimermodeStopwatch &&
                    mx <= spaceX * offsetX_TimermodeStopwatch - imageWidth / 2 + itemHeight && my <= spaceY * offsetY_TimermodeStopwatch + itemHeight)
                {
                    setTimermodeStopwatch();
                }
                else if (timers[selectedItem].Enabled &&
                    (timers[selectedItem].Mode == Timermode.Timer || timers[selectedItem].Mode == Timermode.Stopwatch))
                {
                    // Name? THerfore Timermode Timer or Stopwatch
                    if (my >= spaceY - (int)gxBuffer.MeasureString("8", generalFont).Height / 2)
                    {
                        // The name band is one digit height centred on the first grid row. It
                        // opens the name editor, for enabled entries only.
                        if (my <= spaceY + (int)gxBuffer.MeasureString("8", generalFont).Height / 2)
                        {
                            showNameEdit();
                        }
                    }
                }
            }
            else if (currentForm == mForm.GlobalSettings)
            {
                // Only y decides the row, so taps in the 5-pixel gap between rows hit nothing.
                // With imageWidth 40, y 22 falls between the first row (0 to 20) and the second
                // (25 to 45).
                int y = imageWidth / 2 + 5;

                // Response Sound
                if (my >= y * offsetY_SoundNotification &&
                    my <= y * offsetY_SoundNotification + imageWidth / 2)
                {
                    setSoundNotification();
                }
                    // Response Vibrate
                else if (my >= y * offsetY_VibrateNotification &&
                    my <= y * offsetY_VibrateNotification + imageWidth / 2)
                {
                    setVibrateNotification();
                }
                    // Elapsed Sound
                else if (my >= y * offsetY_ElapsedSound &&
                    my <= y * offsetY_ElapsedSound + imageWidth / 2)
                {
                    setElapsedSound();
                }
                    // Elapseds Vibrate
                else if (my >= y * offsetY_ElapsedVibrate &&
                    my <= y * offsetY_ElapsedVibrate + imageWidth / 2)
                {
                    setElapsedVibrate();
                }
                    // Max Volume
                else if (my >= y * offsetY_MaxVolume &&
                    my <= y * offsetY_MaxVolume + imageWidth / 2)
                {
                    setMaxVolume();
                }
                    // Sound Click
                else if (my >= y * offsetY_SoundClick &&
                    my <= y * offsetY_SoundClick + imageWidth / 2)
                {
                    setSoundClick1();
                }
                    // Sound Click 2
                else if (my >= y * offsetY_SoundClick2 &&
                    my <= y * offsetY_SoundClick2 + imageWidth / 2)
                {
                    setSoundClick2();
                }
                    // Sound Elapsed
                else if (my >= y * offsetY_SoundElapsed &&
                    my <= y * offsetY_SoundElapsed + imageWidth / 2)
                {
                    setSoundElapsed();
                }
            }

            // Every tap ends with a repaint request.
            updateGFX = true;
        }

        /// <summary>
        /// The time buttons change SetTime by a fixed step in ms and take effect at once, also on a
        /// running countdown; nothing is saved until Accept.
        /// </summary>
        private void setHoursAdd()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime +
                (3600 * 1000);
        }

        /// <summary>
        /// There is no lower limit: 30000 ms minus one minute gives -30000, shown as -00:00:30.
        /// </summary>
        private void setHoursSub()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime -
                (3600 * 1000);
        }

        private void setMinutesAdd()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime +
                (60 * 1000);
        }

        private void setMinutesSub()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime -
                (60 * 1000);
        }

        private void setSecondsAdd()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime +
                (1 * 1000);
        }

        private void setSecondsSub()
        {
            timers[selectedItem].SetTime =
                timers[selectedItem].SetTime -
                (1 * 1000);
        }

        /// <summary>
        /// Switches the entry to countdown mode and enables it, replacing the name with the
        /// localized default; SetTime keeps its previous value.
        /// </summary>
        private void setTimermodeTimer()
        {
            playClick1();

            timers[selectedItem].Mode = Timermode.Timer;
            timers[selectedItem].Name = lang.GetString("timer", culture);
            timers[selectedItem].Enabled = true;
        }

        /// <summary>
        /// Switches to stopwatch mode, zeroes SetTime and resets the name. Focus moves to the
        /// stopwatch button only when keyboard focus is already shown, so a tap does not make an
        /// outline appear.
        /// </summary>
        private void setTimermodeStopwatch()
        {
            playClick1();

            if (currentControl_Settings != mForm_Settings.Nothing)
                currentControl_Settings = mForm_Settings.TimermodeStopwatch;

            timers[selectedItem].Mode = Timermode.Stopwatch;
            timers[selectedItem].SetTime = 0;
            timers[selectedItem].Name = lang.GetString("stopwatch", culture);
            timers[selectedItem].Enabled = true;
        }

        /// <summary>
        /// Stores whatever the dialog returns, including the empty string when it is cancelled,
        /// then reloads that slot's image.
        /// </summary>
        private void setTimermodeIcon()
        {
            string tmpPath = openIcon();
            timers[selectedItem].IconPath = tmpPath;
            loadIcon(selectedItem);
        }
        /// <summary>
        /// Loads one slot's icon at row size into imageItem[index], which must already exist from
        /// InitApp. On any failure the previous entry stays. A factory is created and released on
        /// each call.
        /// </summary>
        private void loadIcon(int index)
        {
            // load gfx
            Guid CLSID_ImagingFactory = new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E");

            IImage iImage = null;
            IImagingFactory pImgFactory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ImagingFactory));
            IBitmapImage iBmp = null;

            try
            {
                pImgFactory.CreateImageFromFile(timers[index].IconPath, out iImage);
                pImgFactory.CreateBitmapFromImage(iImage, (uint)itemHeight, (uint)itemHeight, PixelFormatID.PixelFormat32bppARGB, InterpolationHint.InterpolationHintAveraging, out iBmp);
                imageItem[index] = (IImage)iBmp;
            }
            catch
            {
            }

            try
            {
                Marshal.FinalReleaseComObject(iImage);
            }
            catch
            {
            }
            try
            {
                Marshal.FinalReleaseComObject(pImgFactory);
                pImgFactory = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves every slot and option, then returns to Main.
        /// </summary>
        private void setAccept()
        {
            playClick1();

            saveSettings();
            changeForm(mForm.Main);
        }

        /// <summary>
        /// Frees the slot: stops and zeroes its stopwatch, clears its name and disables it. Mode,
        /// SetTime and icon path stay and are saved as they are.
        /// </summary>
        private void setRemove()
        {
            playClick2();

            timers[selectedItem].Stopwatch.Reset();
            timers[selectedItem].Name = string.Empty;
            timers[selectedItem].Enabled = false;

            saveSettings();

            changeForm(mForm.Main);
        }

        /// <summary>
        /// Also stops any preview sound still playing from a sound picked in this view.
        /// </summary>
        private void setGlobalAccept()
        {
            playClick1();

            saveSettings();

            SndStop(SND_SCOPE_PROCESS, IntPtr.Zero);

            changeForm(mForm.Main);
        }

        /// <summary>
        /// These toggles only flip a flag; the change shows on the next paint and is saved on
        /// accept.
        /// </summary>
        private void setSoundNotification()
        {
            responseSoundEnabled = !responseSoundEnabled;
        }
        private void setVibrateNotification()
        {
            responseVibrateEnabled = !responseVibrateEnabled;
        }
        private void setElapsedSound()
        {
            elapsedSoundEnabled = !elapsedSoundEnabled;
        }
        private void setElapsedVibrate()
        {
            elapsedVibrateEnabled = !elapsedVibrateEnabled;
        }
        private void setMaxVolume()
        {
            setVolumeToMax = !setVolumeToMax;
        }

        /// <summary>
        /// The picked file is opened and played at once as a preview. An empty path means the
        /// dialog was cancelled and nothing changes. The old handle is closed first; a file that
        /// fails to open then leaves no handle, as at start-up, rather than the closed one.
        /// </summary>
        private void setSoundClick1()
        {
            string tmpPath = openSound();
            if (tmpPath != string.Empty)
            {
                soundLocationClick = tmpPath;

                SndClose(hSoundClick);
                hSoundClick = IntPtr.Zero;
                SndOpen(tmpPath, ref hSoundClick);
                SndPlayAsync(hSoundClick, 0);
            }
        }
        private void setSoundClick2()
        {
            string tmpPath = openSound();
            if (tmpPath != string.Empty)
            {
                soundLocationClick2 = tmpPath;

                SndClose(hSoundClick2);
                hSoundClick2 = IntPtr.Zero;
                SndOpen(tmpPath, ref hSoundClick2);
                SndPlayAsync(hSoundClick2, 0);
            }
        }
        private void setSoundElapsed()
        {
            string tmpPath = openSound();
            if (tmpPath != string.Empty)
            {
                soundLocationElapsed = tmpPath;

                SndClose(hSoundElapsed);
                hSoundElapsed = IntPtr.Zero;
                SndOpen(tmpPath, ref hSoundElapsed);
                SndPlayAsync(hSoundElapsed, 0);
            }
        }

        /// <summary>
        /// Shows the file picker for WAV files and returns the chosen path, or an empty string on
        /// cancel. The start folder is the last one used, or AppPath\snd.
        /// </summary>
        private string openSound()
        {
            HartleyCF.OpenFileDlg ofd = new HartleyCF.OpenFileDlg();
            if (lastOpenSoundPath == string.Empty)
            {
                ofd.InitialDirectory = AppPath + "\\snd\\";
            }
            else
            {
                ofd.InitialDirectory = lastOpenSoundPath;
            }
            ofd.Filter = "WAV files (*.wav)|*.wav";
            ofd.FilterIndex = 0;
            // The dialog takes the release, so the press ends here or the hold would reopen it.
            Form1_KeyUp(this, new KeyEventArgs(Keys.None));
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Remembers the folder for the next dialog.
                lastOpenSoundPath = Path.GetDirectoryName(ofd.FileName);
                return ofd.FileName;
            }
            return string.Empty;
        }
        /// <summary>
        /// Works like openSound for PNG icons, starting in AppPath\icons. The null check covers
        /// Path.GetDirectoryName returning null for a root path.
        /// </summary>
        private string openIcon()
        {
            HartleyCF.OpenFileDlg ofd = new HartleyCF.OpenFileDlg();

            if (lastOpenIconPath == null)
                lastOpenIconPath = string.Empty;

            if (lastOpenIconPath == string.Empty)
            {
                ofd.InitialDirectory = AppPath + "\\icons\\";
            }
            else
            {
                ofd.InitialDirectory = lastOpenIconPath;
            }
            ofd.Filter = "PNG files (*.png)|*.png";
            ofd.FilterIndex = 0;
            // The dialog takes the release, so the press ends here or the hold would reopen it.
            Form1_KeyUp(this, new KeyEventArgs(Keys.None));
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                lastOpenIconPath = Path.GetDirectoryName(ofd.FileName);
                return ofd.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Invalidates from any thread. Off the UI thread it queues itself with BeginInvoke and
        /// returns at once, so the draw timer never waits on the UI.
        /// </summary>
        private delegate void thisInvalidateDelegate();
        private void thisInvalidate()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    thisInvalidateDelegate d = thisInvalidate;
                    this.BeginInvoke(d);
                }
                else
                {
                    this.Invalidate();
                }
            }
            catch
            {
                // ok, if somebody closes this form, it could be, that this method is still called.
            }
        }

        /// <summary>
        /// Tap feedback: plays the pre-opened click sound without waiting and starts a short
        /// vibration on its own thread.
        /// </summary>
        private void playClick1()
        {
            if (responseSoundEnabled)
            {
                SndPlayAsync(hSoundClick, 0);
            }

            if (responseVibrateEnabled)
            {
                mVibrate();
            }
        }

        /// <summary>
        /// Same as playClick1, but with the second click sound; it is used for holds and removal.
        /// </summary>
        private void playClick2()
        {
            if (responseSoundEnabled)
            {
                SndPlayAsync(hSoundClick2, 0);
            }

            if (responseVibrateEnabled)
            {
                mVibrate();
            }
        }

        /// <summary>
        /// Starts the alarm on a new foreground thread at highest priority; being a foreground
        /// thread, it keeps the process alive until it ends.
        /// </summary>
        private void playElapsed()
        {
            Device.VideoPowerState = VideoPowerState.VideoPowerOn;

            elapsedThread = new Thread(new ThreadStart(playElapsed_Thread));
            elapsedThread.IsBackground = false;
            elapsedThread.Priority = ThreadPriority.Highest;
            elapsedThread.Start();
        }
        /// <summary>
        /// Rings for the lowest-index elapsed slot, which is not always the one that just fired.
        /// Each round starts a 1-second vibration without waiting, plays the alarm file to its end
        /// and then pauses for timeBetweenAlarms seconds. After the pause it stops early if that
        /// slot's Elapsed was cleared. With the defaults of 20 cycles and 2 seconds there are 19
        /// rounds, and a cycle count of 1 or less gives none.
        /// </summary>
        private void playElapsed_Thread()
        {
            int indexTm = -1;

            for (int t = 0; t < numItems; t++)
            {
                if (timers[t].Elapsed)
                {
                    indexTm = t;
                    break;
                }
            }

            if (indexTm > -1)
            {
                if (setVolumeToMax)
                {
                    Volume = elapsedSoundVolume;
                }

                for (int j = 1; j < elapsedSoundCycles; j++)
                {
                    if (elapsedVibrateEnabled)
                    {
                        mVibrate_Elapsed();
                    }

                    if (elapsedSoundEnabled)
                    {
                        SndPlaySync(soundLocationElapsed, 0);
                    }

                    Thread.Sleep(timeBetweenAlarms * 1000);

                    if (!timers[indexTm].Elapsed)
                    {
                        break;
                    }
                }
                // Clears the alarm display when the rounds run out, even if nobody stopped the
                // alarm.
                timers[indexTm].Elapsed = false;

                // Puts back the volume captured in Form1_Load.
                if (setVolumeToMax)
                {
                    Volume = userVolume;
                }
            }
        }
        /// <summary>
        /// Silences all alarm sound and vibration of the process and clears Elapsed for one slot,
        /// or for every slot when index is -1. A playing alarm thread sees the cleared flag after
        /// its current pause and ends.
        /// </summary>
        private void stopElapsed(int index)
        {
            SndStop(SND_SCOPE_PROCESS, IntPtr.Zero);
            VibrateStop();

            if (index != -1)
            {
                timers[index].Elapsed = false;
            }
            else
            {
                for (int t = 0; t < numItems; t++)
                {
                    timers[t].Elapsed = false;
                }
            }

            SndStop(SND_SCOPE_PROCESS, IntPtr.Zero);
            VibrateStop();
        }
        /// <summary>
        /// Formats a signed millisecond count; m holds the minutes left over after the whole hours.
        /// Integer division truncates toward zero, so for a negative input every part comes out
        /// zero or negative. Stopwatch example: 3723456 ms gives 1 h, 2 min, 3 s and 456 ms, shown
        /// as "01:02:03:45". Timer example: -61500 ms gives hours 0, minutes -1 and seconds -1,
        /// shown as "-00:01:01".
        /// </summary>
        private String Milliseconds2TimeString(long milliseconds, Timermode mode)
        {
            long hours, m;
            long seconds = milliseconds / 1000;
            hours = (int)(seconds / 3600);
            m = (int)(seconds / 60 - hours * 60);
            seconds = seconds % 60;
            long ms = (int)(milliseconds - hours * 3600 * 1000 - m * 60 * 1000 - seconds * 1000);

            if (seconds == 60)
            {
                seconds = 0;
                m++;
            }

            if (m == 60)
            {
                m = 0;
                hours++;
            }

            if (mode == Timermode.Stopwatch)
            {
                // The millisecond part is padded to three digits and cut to its first two, so 456
                // shows as 45 and 45 shows as 04.
                string tmp = ms.ToString().PadLeft(3, '0');
                if (tmp.Length > 2)
                {
                    tmp = tmp.Substring(0, 2);
                }

                return string.Format("{0:00}:{1:00}:{2:00}:{3}", hours, m, seconds, tmp);
            }
            else
            {
                string vzSign = string.Empty;
                // Each negative part loses its own minus, and one shared minus goes in front.
                // Between -999 and 0 ms every part truncates to 0, so no sign is shown and the
                // read-out is 00:00:00.
                string strSeconds = seconds.ToString().PadLeft(2, '0');
                string strMinutes = m.ToString().PadLeft(2, '0');
                string strHours = hours.ToString().PadLeft(2, '0');

                if (strSeconds.Substring(0, 1) == "-")
                {
                    strSeconds = strSeconds.Remove(0, 1);
                    strSeconds = strSeconds.PadLeft(2, '0');

                    vzSign = "-";
                }
                if (strMinutes.Substring(0, 1) == "-")
                {
                    strMinutes = strMinutes.Remove(0, 1);
                    strMinutes = strMinutes.PadLeft(2, '0');

                    vzSign = "-";
                }
                if (strHours.Substring(0, 1) == "-")
                {
                    strHours = strHours.Remove(0, 1);
                    strHours = strHours.PadLeft(2, '0');

                    vzSign = "-";
                }

                return string.Format("{0}{1}:{2}:{3}", vzSign, strHours, strMinutes, strSeconds);
            }
        }

        /// <summary>
        /// Adds this executable's file name to a list of exception entries under a fixed key in
        /// HKEY_CURRENT_USER. It scans the values ExceptionEXE0 to ExceptionEXE9 and remembers the
        /// first one that is an empty string; a missing value reads as null and does not count as
        /// free. Nothing happens when the key does not exist.
        /// </summary>
        private void S2U_addException()
        {
            String keyValue = "ExceptionEXE";
            String presetPath = "\\Windows\\StartUp\\iLock2.lnk";
            int i = -1;
            String progFile = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            bool bExist = false;

            RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\A_C\S2U2", true);
            if (regkey != null)
            {
                for (int j = 0; j < 10; j++)
                {
                    string ExceptionEXE = (string)regkey.GetValue(keyValue + j.ToString());
                    if ((i == -1) && (ExceptionEXE == string.Empty))
                    {
                        i = j;
                    }
                    else if (ExceptionEXE == progFile)
                    {
                        bExist = true;
                        break;
                    }
                }

                // The name is written only when it is absent and a free value was found. If it is
                // absent and all ten are taken, only the message is shown.
                if (!bExist && (i != -1))
                {
                    MessageBox.Show(lang.GetString("s2u", culture));

                    regkey.SetValue(keyValue + i.ToString(), progFile);

                    if (System.IO.File.Exists(presetPath))
                    {
                        System.IO.StreamReader sr = new System.IO.StreamReader(presetPath);
                        string target = sr.ReadLine();
                        sr.Close();
                        target = target.Substring(target.IndexOf(Chr(34))).Replace(Chr(34), string.Empty);

                        if (System.IO.File.Exists(target))
                        {
                            Process mProcess = new Process();
                            mProcess.StartInfo = new ProcessStartInfo(target, "-refresh");
                            mProcess.Start();

                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please restart S2U2 or reset your device.");
                        return;
                    }
                }
                else if (!bExist)
                {
                    MessageBox.Show(lang.GetString("s2u", culture));
                }
            }
        }
        /// <summary>
        /// Returns the one-character string for a byte in code page 1252; values outside 0 to 255
        /// throw. Chr(34) gives the double quote used above.
        /// </summary>
        internal string Chr(int p_intByte)
        {
            if (p_intByte < 0 || p_intByte > 255) { throw new ArgumentOutOfRangeException("p_intByte", "Must be between 1 and 255."); }

            byte[] bytChar = new byte[] { (byte)p_intByte };

            return System.Text.Encoding.GetEncoding(1252).GetString(bytChar, 0, bytChar.Length);
        }

        /// <summary>
        /// Starts a 100 ms vibration on a background thread, so callers do not wait and the thread
        /// does not keep the process alive.
        /// </summary>
        private void mVibrate()
        {
            Thread mVibrate = new Thread(new ThreadStart(Vibrate_Thread));
            mVibrate.IsBackground = true;
            mVibrate.Priority = ThreadPriority.Normal;
            mVibrate.Start();
        }
        /// <summary>
        /// Same, but for 1000 ms, used by the alarm rounds.
        /// </summary>
        private void mVibrate_Elapsed()
        {
            Thread mVibrate = new Thread(new ThreadStart(ElapsedVibrate_Thread));
            mVibrate.IsBackground = true;
            mVibrate.Priority = ThreadPriority.Normal;
            mVibrate.Start();
        }
        private void Vibrate_Thread()
        {
            doVibrateOneTime(100);
        }
        private void ElapsedVibrate_Thread()
        {
            doVibrateOneTime(1000);
        }

        #region LED
        /// <summary>
        /// LED number used for vibration on the Pocket PC path; it is loaded from and saved to the
        /// registry.
        /// </summary>
        uint led = 1;
        #endregion
        /// <summary>
        /// Blocks its own thread for vibDuration ms. The smartphone branch starts and stops the
        /// vibrator, and the Pocket PC branch switches LED number led on and off.
        /// </summary>
        private void doVibrateOneTime(int vibDuration)
        {
            if (Platform.IsSmartPhone)
            {
                Vibrate(0, IntPtr.Zero, 0xFFFFFFFF, 0xFFFFFFFF);
                Thread.Sleep(vibDuration);
                VibrateStop();
            }
            else if (Platform.IsPocketPC)
            {
                NLED_SETTINGS_INFO ledInfo = new NLED_SETTINGS_INFO();
                ledInfo.LedNum = led;
                ledInfo.OffOnBlink = 1;
                NLedSetDevice(ledInfo.LedNum, ref ledInfo);
                Thread.Sleep(vibDuration);
                ledInfo.OffOnBlink = 0;
                NLedSetDevice(ledInfo.LedNum, ref ledInfo);
            }
        }

        /// <summary>
        /// Opens or creates the program's key under HKEY_LOCAL_MACHINE and writes CurrentVersion on
        /// every call; the caller must Close the returned key.
        /// </summary>
        private RegistryKey getRegKey()
        {
            RegistryKey regkey = Registry.LocalMachine.CreateSubKey(@"Software\M_G\" + applicationName);
            regkey.SetValue(
                "CurrentVersion",
                applicationVersion);

            return regkey;
        }
        /// <summary>
        /// Writes every slot and option. Int values are stored as numbers and other values as text,
        /// which is why loadSettings reads SetTime through long.Parse and the booleans through
        /// Convert.ToBoolean. Running state is not stored, so stopwatches start from zero after a
        /// restart.
        /// </summary>
        private void saveSettings()
        {
            RegistryKey regkey = getRegKey();

            for (int e = 0; e < numItems; e++)
            {
                regkey.SetValue("Timer" + e.ToString() + " Mode", (int)timers[e].Mode);
                regkey.SetValue("Timer" + e.ToString() + " Enabled", timers[e].Enabled);
                regkey.SetValue("Timer" + e.ToString() + " SetTime", timers[e].SetTime);
                regkey.SetValue("Timer" + e.ToString() + " Name", timers[e].Name);
                regkey.SetValue("Timer" + e.ToString() + " Icon", timers[e].IconPath);
            }

            regkey.SetValue("ResponseSound", responseSoundEnabled);
            regkey.SetValue("ResponseVibrate", responseVibrateEnabled);
            regkey.SetValue("ElapsedSound", elapsedSoundEnabled);
            regkey.SetValue("ElapsedVibrate", elapsedVibrateEnabled);
            regkey.SetValue("ElapsedSoundCycles", elapsedSoundCycles);
            regkey.SetValue("ElapsedVibrateCycles", elapsedVibrateCycles);
            regkey.SetValue("ElapsedSoundVolume", (int)elapsedSoundVolume);
            regkey.SetValue("SetVolumeToMax", setVolumeToMax);
            regkey.SetValue("TimeBetweenAlarms", timeBetweenAlarms);
            regkey.SetValue("FileResponseSound1", soundLocationClick);
            regkey.SetValue("FileResponseSound2", soundLocationClick2);
            regkey.SetValue("FileElapsedSound", soundLocationElapsed);

            regkey.SetValue("Language", language);

            regkey.SetValue("ItemColor", ColorToHexString(itemColor));
            regkey.SetValue("ItemLineColor", ColorToHexString(itemLineColor));
            regkey.SetValue("ItemFontColor", ColorToHexString(itemFontColor));
            regkey.SetValue("ItemFontElapsedColor", ColorToHexString(itemFontElapsedColor));

            regkey.SetValue("ItemFontColor", ColorToHexString(itemFontColor));
            regkey.SetValue("ItemFontElapsedColor", ColorToHexString(itemFontElapsedColor));
            regkey.SetValue("ItemFontDisabledColor", ColorToHexString(itemFontDisabledColor));

            regkey.SetValue("AllowLandscape", allowLandscape);
            regkey.SetValue("AllowReverseLandscape", allowReverseLandscape);

            regkey.SetValue("LED", led);

            regkey.Close();
        }
        /// <summary>
        /// Reads all options with defaults, builds the pens and brushes, picks a culture and loads
        /// the six slots, then writes everything back so that missing values get stored. It needs
        /// imageItem from InitApp for loadIcon, and the colour values must be valid 6-digit hex or
        /// HexStringToColor throws.
        /// </summary>
        private void loadSettings()
        {
            RegistryKey regkey = getRegKey();
            responseSoundEnabled = Convert.ToBoolean(regkey.GetValue("ResponseSound", true));
            responseVibrateEnabled = Convert.ToBoolean(regkey.GetValue("ResponseVibrate", false));
            elapsedSoundEnabled = Convert.ToBoolean(regkey.GetValue("ElapsedSound", true));
            elapsedVibrateEnabled = Convert.ToBoolean(regkey.GetValue("ElapsedVibrate", true));
            elapsedSoundCycles = (int)regkey.GetValue("ElapsedSoundCycles", 20);
            elapsedVibrateCycles = (int)regkey.GetValue("ElapsedVibrateCycles", 2);
            // The stored int is cast straight back to a Volumes level.
            elapsedSoundVolume = (Volumes)regkey.GetValue("ElapsedSoundVolume", Volumes.VERY_HIGH);
            setVolumeToMax = Convert.ToBoolean(regkey.GetValue("SetVolumeToMax", false));
            timeBetweenAlarms = (int)regkey.GetValue("TimeBetweenAlarms", 2);
            soundLocationClick = (string)regkey.GetValue("FileResponseSound1", AppPath + "\\snd\\click3.wav");
            soundLocationClick2 = (string)regkey.GetValue("FileResponseSound2", AppPath + "\\snd\\click4.wav");
            soundLocationElapsed = (string)regkey.GetValue("FileElapsedSound", AppPath + "\\snd\\alarm4.wav");
            led = Convert.ToUInt32(regkey.GetValue("LED", 1));

            itemColor = HexStringToColor((string)regkey.GetValue("ItemColor", "#181C18"));
            itemLineColor = HexStringToColor((string)regkey.GetValue("ItemLineColor", "#313031"));
            itemLinePen = new Pen(itemLineColor);
            itemFontColor = HexStringToColor((string)regkey.GetValue("ItemFontColor", "#FAFAFA"));
            itemFontBrush = new SolidBrush(itemFontColor);
            itemFontElapsedColor = HexStringToColor((string)regkey.GetValue("ItemFontElapsedColor", "#FA0A0A"));
            itemFontRedBrush = new SolidBrush(itemFontElapsedColor);
            itemFontDisabledColor = HexStringToColor((string)regkey.GetValue("ItemFontDisabledColor", "#8A8A8A"));
            itemFontDisabledBrush = new SolidBrush(itemFontDisabledColor);

            allowLandscape = Convert.ToBoolean(regkey.GetValue("AllowLandscape", false));
            allowReverseLandscape = Convert.ToBoolean(regkey.GetValue("AllowReverseLandscape", true));

            // The default is the two-letter language of the device culture, for example de from
            // de-DE.
            language = (string)regkey.GetValue("Language", CultureInfo.CurrentCulture.Name.Substring(0, 2));
            culture = CultureInfo.CreateSpecificCulture(language);

            // Probing one string throws MissingManifestResourceException when no resources can be
            // found for the culture, and the fallback is then en-US.
            try
            {
                lang.GetString("settings", culture);
            }
            catch (MissingManifestResourceException)
            {
                MessageBox.Show("The language of your device is set to " + CultureInfo.CurrentCulture.Name + ". TouchWatch can't find a translation file for this language. The language is now set to en-US. Have a look at http://touchwatch.example for new translation files.", applicationName);

                language = "en-US";
                culture = CultureInfo.CreateSpecificCulture(language);
            }

            // Defaults: slot 0 is an enabled stopwatch, slot 1 an enabled 15-minute countdown
            // (900000 ms), and the rest are disabled stopwatches.
            for (int e = 0; e < numItems; e++)
            {
                if (e == 0)
                {
                    timers[e].Mode = (Timermode)regkey.GetValue("Timer" + e.ToString() + " Mode", Timermode.Stopwatch);
                    timers[e].Name = (string)regkey.GetValue("Timer" + e.ToString() + " Name", lang.GetString("stopwatch", culture));
                    timers[e].SetTime = long.Parse((string)regkey.GetValue("Timer" + e.ToString() + " SetTime", "0"));
                    timers[e].Enabled = Convert.ToBoolean(regkey.GetValue("Timer" + e.ToString() + " Enabled", true));
                    timers[e].IconPath = (string)regkey.GetValue("Timer" + e.ToString() + " Icon", Path.Combine(AppPath, "icons\\stopwatch.png"));
                }
                else if (e == 1)
                {
                    timers[e].Mode = (Timermode)regkey.GetValue("Timer" + e.ToString() + " Mode", Timermode.Timer);
                    timers[e].Name = (string)regkey.GetValue("Timer" + e.ToString() + " Name", lang.GetString("timer", culture));
                    timers[e].SetTime = long.Parse((string)regkey.GetValue("Timer" + e.ToString() + " SetTime", "900000"));
                    timers[e].Enabled = Convert.ToBoolean(regkey.GetValue("Timer" + e.ToString() + " Enabled", true));
                    timers[e].IconPath = (string)regkey.GetValue("Timer" + e.ToString() + " Icon", Path.Combine(AppPath, "icons\\timer.png"));
                }
                else
                {
                    timers[e].Mode = (Timermode)regkey.GetValue("Timer" + e.ToString() + " Mode", Timermode.Stopwatch);
                    timers[e].Name = (string)regkey.GetValue("Timer" + e.ToString() + " Name", string.Empty);
                    timers[e].SetTime = long.Parse((string)regkey.GetValue("Timer" + e.ToString() + " SetTime", "0"));
                    timers[e].Enabled = Convert.ToBoolean(regkey.GetValue("Timer" + e.ToString() + " Enabled", false));
                    timers[e].IconPath = (string)regkey.GetValue("Timer" + e.ToString() + " Icon", Path.Combine(AppPath, "icons\\stopwatch.png"));
                }

                // Each slot gets a fresh, stopped Stopwatch, so nothing runs after start-up.
                timers[e].Stopwatch = new Stopwatch();

                // Only an empty path skips loading; the default paths point at the stock icons.
                if (timers[e].IconPath != string.Empty)
                {
                    loadIcon(e);
                }
            }

            regkey.Close();
            // Writes back at once so the key holds every value, defaults included.
            saveSettings();

            // The read-out font is created last; OnPaint needs it for Main.
            itemFont = new Font("Digital-7 Mono", 26, FontStyle.Regular);
        }

        /// <summary>
        /// Start-up order: layout and buffer, then settings, then the registry exception entry,
        /// then the timer thread, the hold timer and the sound handles. The sound handles need the
        /// paths from loadSettings, and the timer thread needs the stopwatches that loadSettings
        /// creates.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = applicationName;
            // Load can come before the first Resize, and loadSettings needs AppPath from InitApp.
            InitApp();
            loadSettings();
            S2U_addException();

            // initialize timer-thread
            timerThread = new Thread(new ThreadStart(timer_Thread));
            timerThread.IsBackground = true;
            timerThread.Priority = ThreadPriority.AboveNormal;
            timerThread.Start();

            // Created with due time and period -1, so it stays disarmed until MouseDown or KeyDown
            // arms it.
            gestureTimerDelegate = new TimerCallback(gestureTimer_Tick);
            gestureTimer = new System.Threading.Timer(
                gestureTimerDelegate,
                null,
                -1,
                -1);

            SndOpen(soundLocationClick, ref hSoundClick);
            SndOpen(soundLocationClick2, ref hSoundClick2);
            SndOpen(soundLocationElapsed, ref hSoundElapsed);

            // Sets the soft key labels for the starting view, Main.
            changeForm(currentForm);
            // The user's volume is read before any alarm can raise it.
            userVolume = Volume;
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Application.Exit in exitApp can raise Closing again, so it is handled only once.
            this.Closing -= new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            exitApp();
        }

        /// <summary>
        /// Switches the view and relabels the soft keys from the resources; the left key has no
        /// label in global settings. The input panel is switched off for Main and global settings.
        /// </summary>
        private void changeForm(mForm form)
        {
            currentForm = form;

            switch (form)
            {
                case mForm.Main:
                    {
                        inputPanel1.Enabled = false;
                        menuItem1.Text = lang.GetString("settings", culture);
                        menuItem2.Text = lang.GetString("hide", culture);

                        break;
                    }
                case mForm.Settings:
                    {
                        menuItem1.Text = lang.GetString("remove", culture);
                        menuItem2.Text = lang.GetString("accept", culture);

                        break;
                    }
                case mForm.GlobalSettings:
                    {
                        inputPanel1.Enabled = false;
                        menuItem1.Text = "";
                        menuItem2.Text = lang.GetString("accept", culture);

                        break;
                    }
            }
        }

        /// <summary>
        /// Shutdown: leaves unattended mode, silences alarms, closes the sound handles, saves and
        /// exits.
        /// </summary>
        private void exitApp()
        {
            if (isUnattended)
            {
                PowerPolicyNotify(PPN_UNATTENDEDMODE, false);
            }
            stopElapsed(-1);
            SndClose(hSoundClick);
            SndClose(hSoundClick2);
            try
            {
                SndClose(hSoundElapsed);
            }
            catch
            {
            }
            saveSettings();
            Application.Exit();
        }

        /// <summary>
        /// InitApp rebuilds only when the size has actually changed.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            InitApp();
        }

        private void txtName_GotFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = true;
        }

        /// <summary>
        /// Edits the selected entry's SetTime in a modal dialog coloured like the program, and
        /// copies the dialog's value back however the dialog was closed.
        /// </summary>
        private void switchTimeEdit()
        {
            editTime mEdit = new editTime();

            mEdit.mTextColor = itemFontColor;
            mEdit.mBackColor = itemColor;

            mEdit.Milliseconds = timers[selectedItem].SetTime;

            // The dialog takes the release, so the press ends here or the hold would reopen it.
            Form1_KeyUp(this, new KeyEventArgs(Keys.None));
            mEdit.ShowDialog();

            timers[selectedItem].SetTime = mEdit.Milliseconds;

            mEdit.Dispose();
        }

        /// <summary>
        /// Same as switchTimeEdit, for the entry's name.
        /// </summary>
        private void showNameEdit()
        {
            editName mEdit = new editName();

            mEdit.mTextColor = itemFontColor;
            mEdit.mBackColor = itemColor;

            mEdit.TimerName = timers[selectedItem].Name;

            // The dialog takes the release, so the press ends here or the hold would reopen it.
            Form1_KeyUp(this, new KeyEventArgs(Keys.None));
            mEdit.ShowDialog();

            timers[selectedItem].Name = mEdit.TimerName;

            mEdit.Dispose();
        }
    }
}
