using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TouchWatch2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Form1 as the program joins it: shown, so that Load runs InitApp and loadSettings, then
/// fed through its own handlers, which are private and so reached by reflection.
/// </summary>
static class App
{
    public const string KeyPath = @"Software\M_G\TouchWatch2";
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static App()
    {
        // Mono reads the machine registry's folder once, so it is moved off /etc/mono/registry
        // before the first registry call.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "touchwatch2-registry-" + Guid.NewGuid().ToString("N")));
    }

    public static Form1 Show()
    {
        Form1 form = new Form1();
        form.Show();
        Pump(200);
        return form;
    }

    public static void ClearSettings()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\M_G", false);
    }

    /// <summary>
    /// Name and value pairs, written as loadSettings would find them on a later run.
    /// </summary>
    public static void Preset(params object[] values)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
        {
            for (int i = 0; i < values.Length; i += 2)
            {
                key.SetValue((string)values[i], values[i + 1]);
            }
        }
    }

    public static object Saved(string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
        {
            return key.GetValue(name);
        }
    }

    public static void Pump(int milliseconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        do
        {
            Application.DoEvents();
            Thread.Sleep(10);
        } while (clock.ElapsedMilliseconds < milliseconds);
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < milliseconds)
        {
            Pump(20);
        }
        return condition();
    }

    /// <summary>
    /// Waits for the alarm thread that came after previous to be started and to end; null if
    /// none did in time.
    /// </summary>
    public static Thread AlarmEnded(Form1 form, Thread previous = null)
    {
        Thread alarm = null;
        WaitFor(() =>
        {
            alarm = (Thread)Field(form, "elapsedThread");
            return alarm != null && alarm != previous && alarm.ThreadState != System.Threading.ThreadState.Unstarted;
        });
        return alarm != null && alarm != previous && alarm.Join(5000) ? alarm : null;
    }

    public static object Field(object target, string name)
    {
        return target.GetType().GetField(name, Members).GetValue(target);
    }

    public static object Call(object target, string name, params object[] args)
    {
        try
        {
            return typeof(Form1).GetMethod(name, Members).Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    public static string View(Form1 form)
    {
        return Field(form, "currentForm").ToString();
    }

    public static object Slot(Form1 form, int index, string field)
    {
        object slot = ((Array)Field(form, "timers")).GetValue(index);
        return slot.GetType().GetField(field).GetValue(slot);
    }

    public static void SetSlot(Form1 form, int index, string field, object value)
    {
        Array timers = (Array)Field(form, "timers");
        object slot = timers.GetValue(index);
        slot.GetType().GetField(field).SetValue(slot, value);
        timers.SetValue(slot, index);
    }

    public static Stopwatch Clock(Form1 form, int index)
    {
        return (Stopwatch)Slot(form, index, "Stopwatch");
    }

    public static int Int(Form1 form, string name)
    {
        return (int)Field(form, name);
    }

    /// <summary>The middle of a main-screen row.</summary>
    public static int Row(Form1 form, int row)
    {
        return row * Int(form, "itemHeight") + Int(form, "itemHeight") / 2;
    }

    public static void Down(Form1 form, int x, int y)
    {
        Call(form, "Form1_MouseDown", form, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    public static void Up(Form1 form, int x, int y)
    {
        Call(form, "Form1_MouseUp", form, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        Pump(30);
    }

    public static void Tap(Form1 form, int x, int y)
    {
        Down(form, x, y);
        Up(form, x, y);
    }

    public static void Swipe(Form1 form, int x, int y, int dx, int dy)
    {
        Down(form, x, y);
        Up(form, x + dx, y + dy);
    }

    /// <summary>A press kept down past the 400 ms hold delay.</summary>
    public static void Hold(Form1 form, int x, int y, int milliseconds = 700)
    {
        Down(form, x, y);
        Pump(milliseconds);
        Up(form, x, y);
    }

    /// <summary>
    /// A key as the form gets it: KeyDown, a KeyPress for Enter (arrow keys are forwarded by
    /// KeyDown itself), then KeyUp after the time it is held.
    /// </summary>
    public static void Key(Form1 form, Keys key, int holdMilliseconds = 0)
    {
        Call(form, "Form1_KeyDown", form, new KeyEventArgs(key));
        if (key == Keys.Enter)
        {
            Call(form, "Form1_KeyPress", form, new KeyPressEventArgs('\r'));
        }
        Pump(holdMilliseconds);
        Call(form, "Form1_KeyUp", form, new KeyEventArgs(key));
    }

    public static void Menu(Form1 form, int item)
    {
        Call(form, "menuItem" + item + "_Click", form, EventArgs.Empty);
        Pump(30);
    }

    public static string MenuText(Form1 form, int item)
    {
        return ((MenuItem)Field(form, "menuItem" + item)).Text;
    }

    /// <summary>
    /// Answers every modal dialog (message boxes, editName, editTime, the file pickers) that
    /// opens until the returned timer is disposed. The wait lets Mono's file picker finish its
    /// thumbnails, which otherwise deadlock with a close.
    /// </summary>
    public static System.Windows.Forms.Timer Answer(Action<Form> answer, int wait = 200)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = wait;
        timer.Tick += delegate
        {
            // The last one opened is on top, and the only one that can close now.
            Form top = null;
            foreach (Form open in Application.OpenForms)
            {
                if (open.Modal)
                {
                    top = open;
                }
            }
            if (top != null)
            {
                answer(top);
            }
        };
        timer.Start();
        return timer;
    }

    public static void Pick(Form picker, string file)
    {
        foreach (Control control in picker.Controls)
        {
            if (control.GetType() == typeof(ComboBox) && control.Text == string.Empty)
            {
                control.Text = file;
            }
        }
        foreach (Control control in picker.Controls)
        {
            if (control is Button && control.Text == "Open")
            {
                ((Button)control).PerformClick();
            }
        }
    }

    public static string TempFile(string name, Color color)
    {
        string dir = Path.Combine(Path.GetTempPath(), "touchwatch2-files-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        if (name.EndsWith(".png"))
        {
            using (Bitmap bitmap = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
        else
        {
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "snd/click3.wav"), path);
        }
        return path;
    }

    /// <summary>Pixels of exactly this colour in an area of the last frame.</summary>
    public static int Count(Form1 form, Rectangle area, Color color)
    {
        form.Refresh();
        Bitmap frame = (Bitmap)Field(form, "backBuffer");
        int count = 0;
        for (int y = area.Top; y < area.Bottom; y++)
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                if (frame.GetPixel(x, y).ToArgb() == color.ToArgb())
                {
                    count++;
                }
            }
        }
        return count;
    }

    [DllImport("libc")]
    static extern int dup(int fd);
    [DllImport("libc")]
    static extern int dup2(int fd, int fd2);
    [DllImport("libc")]
    static extern int open(string path, int flags);
    [DllImport("libc")]
    static extern int close(int fd);

    /// <summary>
    /// What the stand-ins write on stderr while act runs: they stand for the device, so their
    /// lines are what the device did.
    /// </summary>
    public static string Stderr(Action act)
    {
        string file = Path.GetTempFileName();
        int saved = dup(2);
        int fd = open(file, 1 | 0x400); // O_WRONLY | O_APPEND
        dup2(fd, 2);
        close(fd);
        try
        {
            act();
        }
        finally
        {
            dup2(saved, 2);
            close(saved);
        }
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    public static int Lines(string text, string part)
    {
        int count = 0;
        foreach (string line in text.Split('\n'))
        {
            if (line.Contains(part))
            {
                count++;
            }
        }
        return count;
    }
}

/// <summary>
/// Each test shows its own Form1; afterwards its clocks and alarm are stopped, so that its
/// background threads stay quiet, and it is disposed.
/// </summary>
public abstract class FormTest : IDisposable
{
    protected Form1 form;

    protected FormTest()
    {
        // The first call to App moves the machine registry off /etc/mono/registry, which Mono
        // fixes at the first use of any key.
        App.ClearSettings();
    }

    /// <summary>On a main-screen row: right of the icon, and inside the icon column.</summary>
    protected int RightOfIcon
    {
        get { return App.Int(form, "imageWidth") + 20; }
    }

    protected int IconColumn
    {
        get { return App.Int(form, "imageWidth") / 2; }
    }

    protected Form1 Open(params object[] preset)
    {
        App.ClearSettings();
        App.Preset(preset);
        form = App.Show();
        return form;
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed)
        {
            for (int i = 0; i < 6; i++)
            {
                App.Clock(form, i).Reset();
            }
            App.Call(form, "stopElapsed", -1);
            App.Pump(250);
            Thread alarm = (Thread)App.Field(form, "elapsedThread");
            if (alarm != null && alarm.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                alarm.Join(5000);
            }
            form.Dispose();
        }
        Form1.Volume = Form1.Volumes.NORMAL;
        // Lets the last response pulses end before the next test listens to the device.
        App.Pump(250);
    }
}
