/*
 * Each test opens Form1 with preset registry values and drives it through App's taps, holds, keys
 * and menu calls. It then checks private fields and slots by reflection, the values saved in the
 * registry, exact-colour pixel counts in the back buffer, and the device lines captured from
 * stderr by App.Stderr. App.Answer closes or fills any modal dialog that a step opens.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using TouchWatch2;
using Xunit;

/// <summary>One test for each job in JOBS.md, through Form1 as the program joins it.</summary>
public class JobTests : FormTest
{
    /// <summary>
    /// Count compares exact ARGB values, so these must equal the ItemFont colours that loadSettings
    /// saves by default.
    /// </summary>
    static readonly Color Text = ColorTranslator.FromHtml("#FAFAFA");
    static readonly Color Disabled = ColorTranslator.FromHtml("#8A8A8A");
    static readonly Color Elapsed = ColorTranslator.FromHtml("#FA0A0A");

    /// <summary>The lower half of a row, where its time is drawn.</summary>
    Rectangle TimeArea(int row)
    {
        // Example: with itemHeight 60, row 1 spans y 92 to 120, which is 60 + 30 + 2 with a height
        // of 30 - 2.
        int h = App.Int(form, "itemHeight");
        return new Rectangle(0, row * h + h / 2 + 2, App.Int(form, "clientWidth"), h / 2 - 2);
    }

    [Fact]
    public void Start_shows_six_rows_and_writes_every_default()
    {
        // No preset, so loadSettings finds an empty key and writes every default that the Saved
        // checks read below.
        Open();

        Assert.Equal("Main", App.View(form));
        Assert.Equal("Settings", App.MenuText(form, 1));
        Assert.Equal("Hide", App.MenuText(form, 2));
        // Mode is an enum and is compared by name.
        Assert.Equal("Stopwatch", App.Slot(form, 0, "Mode").ToString());
        Assert.Equal("Stopwatch", App.Slot(form, 0, "Name"));
        Assert.True((bool)App.Slot(form, 0, "Enabled"));
        Assert.Equal("Timer", App.Slot(form, 1, "Mode").ToString());
        Assert.Equal("Timer", App.Slot(form, 1, "Name"));
        Assert.Equal(900000L, App.Slot(form, 1, "SetTime"));
        Assert.True((bool)App.Slot(form, 1, "Enabled"));
        for (int i = 2; i < 6; i++)
        {
            Assert.False((bool)App.Slot(form, i, "Enabled"));
        }
        // Stopped timers, and the clock in the last unused row, are drawn in the disabled colour.
        Assert.NotEqual(0, App.Count(form, TimeArea(0), Disabled));
        Assert.NotEqual(0, App.Count(form, TimeArea(1), Disabled));
        Assert.NotEqual(0, App.Count(form, TimeArea(5), Disabled));
        Assert.Equal(0, App.Count(form, TimeArea(4), Disabled));

        // Modes and counts are saved as integers, while flags and set times are saved as strings.
        // The expected types differ value by value.
        Assert.Equal(0, App.Saved("Timer0 Mode"));
        Assert.Equal("True", App.Saved("Timer0 Enabled"));
        Assert.Equal("Stopwatch", App.Saved("Timer0 Name"));
        Assert.Equal(1, App.Saved("Timer1 Mode"));
        Assert.Equal("900000", App.Saved("Timer1 SetTime"));
        Assert.EndsWith("icons\\timer.png", (string)App.Saved("Timer1 Icon"));
        Assert.Equal("False", App.Saved("Timer5 Enabled"));
        Assert.Equal("", App.Saved("Timer5 Name"));
        Assert.EndsWith("icons\\stopwatch.png", (string)App.Saved("Timer5 Icon"));
        Assert.Equal("True", App.Saved("ResponseSound"));
        Assert.Equal("False", App.Saved("ResponseVibrate"));
        Assert.Equal("True", App.Saved("ElapsedSound"));
        Assert.Equal("True", App.Saved("ElapsedVibrate"));
        Assert.Equal(20, App.Saved("ElapsedSoundCycles"));
        Assert.Equal(2, App.Saved("ElapsedVibrateCycles"));
        Assert.Equal(-1, App.Saved("ElapsedSoundVolume"));
        Assert.Equal("False", App.Saved("SetVolumeToMax"));
        Assert.Equal(2, App.Saved("TimeBetweenAlarms"));
        Assert.EndsWith("snd\\click3.wav", (string)App.Saved("FileResponseSound1"));
        Assert.EndsWith("snd\\click4.wav", (string)App.Saved("FileResponseSound2"));
        Assert.EndsWith("snd\\alarm4.wav", (string)App.Saved("FileElapsedSound"));
        Assert.Equal("en", App.Saved("Language"));
        Assert.Equal("#181C18", App.Saved("ItemColor"));
        Assert.Equal("#313031", App.Saved("ItemLineColor"));
        Assert.Equal("#FAFAFA", App.Saved("ItemFontColor"));
        Assert.Equal("#FA0A0A", App.Saved("ItemFontElapsedColor"));
        Assert.Equal("#8A8A8A", App.Saved("ItemFontDisabledColor"));
        Assert.Equal("False", App.Saved("AllowLandscape"));
        Assert.Equal("True", App.Saved("AllowReverseLandscape"));
        Assert.Equal("1", App.Saved("LED"));
        Assert.Equal("2.4.4", App.Saved("CurrentVersion"));
    }

    [Fact]
    public void A_tap_right_of_the_icon_starts_and_stops_a_timer()
    {
        Open();

        // RightOfIcon is imageWidth + 20, so the tap lands on the row's text rather than the icon
        // column, which opens Settings.
        App.Tap(form, RightOfIcon, App.Row(form, 0));
        Assert.True(App.Clock(form, 0).IsRunning);
        Assert.NotEqual(0, App.Count(form, TimeArea(0), Text));
        Assert.Equal(0, App.Count(form, TimeArea(0), Disabled));

        App.Tap(form, RightOfIcon, App.Row(form, 0));
        Assert.False(App.Clock(form, 0).IsRunning);
        // Once stopped, the time area holds no text-colour pixels.
        Assert.Equal(0, App.Count(form, TimeArea(0), Text));

        // The tap selected row 0; Enter acts on the row below it.
        App.Key(form, Keys.Down);
        App.Key(form, Keys.Enter);
        Assert.True(App.Clock(form, 1).IsRunning);
    }

    [Fact]
    public void A_hold_resets_the_row_and_clears_its_alarm()
    {
        Open();
        App.Tap(form, RightOfIcon, App.Row(form, 0));
        // This gives the clock some elapsed time for the hold to clear.
        App.Pump(100);
        // SetSlot writes the changed slot back into the timers array, so these flags reach the
        // form.
        App.SetSlot(form, 0, "Elapsed", true);
        App.SetSlot(form, 0, "AlarmPlayed", true);

        // The 700 ms hold passes the hold delay. The device output shows which response sound
        // played.
        string device = App.Stderr(() => App.Hold(form, RightOfIcon, App.Row(form, 0)));

        Assert.False(App.Clock(form, 0).IsRunning);
        Assert.Equal(0L, App.Clock(form, 0).ElapsedMilliseconds);
        Assert.False((bool)App.Slot(form, 0, "Elapsed"));
        Assert.False((bool)App.Slot(form, 0, "AlarmPlayed"));
        Assert.Contains("play", device);
        // A hold plays the second response sound, click4.wav, where a tap plays click3.wav.
        Assert.Contains("click4.wav", device);
    }

    [Fact]
    public void The_alarm_brings_the_app_up_and_rings_its_rounds_at_the_alarm_volume()
    {
        // A 1000 ms countdown on row 1 elapses within a second. Three sound cycles with no gap
        // between alarms keep the alarm short.
        Open("Timer1 SetTime", "1000", "SetVolumeToMax", "True", "ElapsedSoundCycles", 3, "TimeBetweenAlarms", 0);
        // This is the volume before the alarm. It must be back in place once the alarm ends.
        Form1.Volumes user = Form1.Volume;

        string device = App.Stderr(() =>
        {
            App.Tap(form, RightOfIcon, App.Row(form, 1));
            // AlarmEnded waits for elapsedThread to start and then joins it for up to 5 s. A null
            // result means no alarm ran.
            Assert.NotNull(App.AlarmEnded(form));
            // More pumping lets the UI thread handle what follows the alarm before the output is
            // read.
            App.Pump(1200);
        });

        // The second search starts at the raised line, so the other volume line must come after
        // it.
        int raised = device.IndexOf("volume set to 0xFFFFFFFF");
        Assert.True(raised >= 0);
        Assert.True(device.IndexOf("volume set to 0x66666666", raised) > raised);
        Assert.Equal(user, Form1.Volume);
        Assert.False((bool)App.Slot(form, 1, "Elapsed"));
        Assert.Contains("shell: bring file://", device);
        Assert.Contains("TouchWatch2.exe", device);
        Assert.Contains("coredll: display power on", device);
        Assert.Equal(2, App.Lines(device, "alarm4.wav"));
        Assert.Equal(2, App.Lines(device, "LED 1 on"));
        // Past zero the countdown is drawn in the elapsed colour.
        Assert.NotEqual(0, App.Count(form, TimeArea(1), Elapsed));
    }

    [Fact]
    public void Slot_settings_set_mode_time_name_and_icon_then_accept_or_remove()
    {
        Open();
        // This is a 16 by 16 red PNG in a fresh temporary folder.
        string icon = App.TempFile("red.png", Color.Red);
        // An icon-column tap on unused row 2 opens that slot's settings, where menu item 1 becomes
        // Remove.
        App.Tap(form, IconColumn, App.Row(form, 2));
        Assert.Equal("Settings", App.View(form));
        Assert.Equal(2, App.Int(form, "selectedItem"));
        Assert.Equal("Remove", App.MenuText(form, 1));
        // Settings-screen taps are placed in these grid units. For example, sx * 2, sy * 3 + 5
        // picks the Timer mode.
        int sx = App.Int(form, "spaceX");
        int sy = App.Int(form, "spaceY");

        App.Tap(form, sx * 2, sy * 3 + 5);
        Assert.Equal("Timer", App.Slot(form, 2, "Mode").ToString());
        Assert.Equal("Timer", App.Slot(form, 2, "Name"));
        Assert.True((bool)App.Slot(form, 2, "Enabled"));

        App.Tap(form, sx * 2, sy * 7 + 5);
        // 3600000 ms is one hour.
        Assert.Equal(3600000L, App.Slot(form, 2, "SetTime"));

        // The dialog blocks the tap until the answer closes it. Leaving the using block then stops
        // the answering timer.
        using (App.Answer(dialog =>
        {
            ((NumericUpDown)dialog.Controls.Find("numHours", true)[0]).Value = 0;
            ((NumericUpDown)dialog.Controls.Find("numMinutes", true)[0]).Value = 30;
            ((NumericUpDown)dialog.Controls.Find("numSeconds", true)[0]).Value = 15;
            dialog.Close();
        }))
        {
            App.Tap(form, 5, sy * 6);
        }
        // The fields give (0 * 60 + 30) * 60 + 15 = 1815 s, which editTime.Milliseconds reads back
        // as 1815000.
        Assert.Equal(1815000L, App.Slot(form, 2, "SetTime"));

        using (App.Answer(dialog =>
        {
            dialog.Controls.Find("txtName", true)[0].Text = "Tea";
            dialog.Close();
        }))
        {
            // A tap at the left edge on the sy line opens the name dialog.
            App.Tap(form, 5, sy);
        }
        Assert.Equal("Tea", App.Slot(form, 2, "Name"));

        // A hold fires on a pool thread, yet the dialog it opens belongs to the UI thread. The
        // dialog takes the release, and the hold must not open it again.
        int dialogs = 0;
        int offThread = 0;
        using (App.Answer(dialog =>
        {
            dialogs++;
            offThread += dialog.InvokeRequired ? 1 : 0;
            dialog.Close();
        }))
        {
            App.Hold(form, 5, sy, 1500);
        }
        // Exactly one dialog opened, and it ran on the UI thread.
        Assert.Equal(1, dialogs);
        Assert.Equal(0, offThread);

        // The longer 1500 ms wait lets the file picker finish before Pick fills in the path.
        using (App.Answer(picker => App.Pick(picker, icon), 1500))
        {
            App.Tap(form, sx * 4, sy * 3 + 5);
        }
        Assert.Equal(icon, App.Slot(form, 2, "IconPath"));
        // The chosen icon is drawn on the settings screen near sx * 4.
        Assert.NotEqual(0, App.Count(form, new Rectangle(sx * 4 - 10, sy * 3 + 5, 20, 20), Color.Red));

        // Menu item 2 accepts: the view returns to Main and the slot is saved.
        App.Menu(form, 2);
        Assert.Equal("Main", App.View(form));
        Assert.Equal(1, App.Saved("Timer2 Mode"));
        Assert.Equal("1815000", App.Saved("Timer2 SetTime"));
        Assert.Equal("Tea", App.Saved("Timer2 Name"));
        Assert.Equal(icon, App.Saved("Timer2 Icon"));
        Assert.NotEqual(0, App.Count(form, new Rectangle(10, App.Row(form, 2) - 10, 20, 20), Color.Red));

        // Settings for row 2 is opened again, then menu item 1 removes the slot.
        App.Tap(form, IconColumn, App.Row(form, 2));
        App.Menu(form, 1);
        Assert.Equal("Main", App.View(form));
        Assert.False((bool)App.Slot(form, 2, "Enabled"));
        Assert.Equal("False", App.Saved("Timer2 Enabled"));
        Assert.Equal("", App.Saved("Timer2 Name"));
        // Remove keeps the mode, the set time and the icon.
        Assert.Equal(1, App.Saved("Timer2 Mode"));
        Assert.Equal("1815000", App.Saved("Timer2 SetTime"));
        Assert.Equal(icon, App.Saved("Timer2 Icon"));
    }

    [Fact]
    public void Global_settings_toggle_pick_sounds_and_accept()
    {
        Open();
        // The name does not end in .png, so the colour is unused and click3.wav is copied as
        // bell.wav.
        string sound = App.TempFile("bell.wav", Color.Empty);
        App.Menu(form, 1);
        Assert.Equal("GlobalSettings", App.View(form));
        Assert.Equal("Accept", App.MenuText(form, 2));
        // Global rows lie imageWidth / 2 + 5 pixels apart. Tapping 3 px into the first five rows
        // flips ResponseSound, ResponseVibrate, ElapsedSound, ElapsedVibrate and SetVolumeToMax.
        int pitch = App.Int(form, "imageWidth") / 2 + 5;
        for (int row = 0; row < 5; row++)
        {
            App.Tap(form, 100, row * pitch + 3);
        }

        string device = App.Stderr(() =>
        {
            using (App.Answer(picker => App.Pick(picker, sound), 1500))
            {
                // Rows 5 to 7 each open a picker. Each chosen file is played once, which gives
                // three play lines.
                for (int row = 5; row < 8; row++)
                {
                    App.Tap(form, 100, row * pitch + 3);
                }
            }
            // Accept stops the sounds, saves, and returns to Main.
            App.Menu(form, 2);
        });

        Assert.Equal("Main", App.View(form));
        Assert.Equal(3, App.Lines(device, "play " + sound));
        Assert.Contains("stop sounds", device);
        Assert.Equal("False", App.Saved("ResponseSound"));
        Assert.Equal("True", App.Saved("ResponseVibrate"));
        Assert.Equal("False", App.Saved("ElapsedSound"));
        Assert.Equal("False", App.Saved("ElapsedVibrate"));
        Assert.Equal("True", App.Saved("SetVolumeToMax"));
        Assert.Equal(sound, App.Saved("FileResponseSound1"));
        Assert.Equal(sound, App.Saved("FileResponseSound2"));
        Assert.Equal(sound, App.Saved("FileElapsedSound"));
    }

    [Fact]
    public void Keys_move_the_selection_and_act_on_it()
    {
        Open();

        // Selection starts at row 0. Up wraps it to row 5, and Down wraps it back.
        App.Key(form, Keys.Up);
        Assert.Equal(5, App.Int(form, "selectedItem"));
        App.Key(form, Keys.Down);
        Assert.Equal(0, App.Int(form, "selectedItem"));
        App.Key(form, Keys.Enter);
        Assert.True(App.Clock(form, 0).IsRunning);
        // A held Enter first taps, then repeats as a hold: the row is reset.
        App.Key(form, Keys.Enter, 700);
        Assert.False(App.Clock(form, 0).IsRunning);
        Assert.Equal(0L, App.Clock(form, 0).ElapsedMilliseconds);

        // Left opens Settings for the selected row, and Right opens the global settings.
        App.Key(form, Keys.Left);
        Assert.Equal("Settings", App.View(form));
        App.Menu(form, 2);
        App.Key(form, Keys.Right);
        Assert.Equal("GlobalSettings", App.View(form));
        App.Key(form, Keys.Down);
        // Down then Enter turns off the response sound.
        App.Key(form, Keys.Enter);
        Assert.False((bool)App.Field(form, "responseSoundEnabled"));

        // Enter on a sound row opens one picker, which takes the key's release.
        for (int i = 0; i < 5; i++)
        {
            App.Key(form, Keys.Down);
        }
        int pickers = 0;
        using (App.Answer(picker => { pickers++; picker.Close(); }, 1500))
        {
            // The picker opens on the key down, and the release must not open another.
            App.Key(form, Keys.Enter);
        }
        Assert.Equal(1, pickers);
    }

    [Fact]
    public void A_swipe_down_or_Hide_minimises_and_a_swipe_up_opens_global_settings()
    {
        Open();

        string device = App.Stderr(() =>
        {
            // A 100 px downward swipe minimises, and so does Hide, which gives two lines.
            App.Swipe(form, 120, 60, 0, 100);
            App.Menu(form, 2);
        });
        Assert.Equal(2, App.Lines(device, "minimised"));

        // A 100 px upward swipe opens the global settings.
        App.Swipe(form, 120, 160, 0, -100);
        Assert.Equal("GlobalSettings", App.View(form));
    }

    [Fact]
    public void Settings_survive_a_restart_and_a_language_without_resources_falls_back()
    {
        int messages = 0;
        using (App.Answer(box => { messages++; box.Close(); }))
        {
            // Language "de" has no resources, so one message box appears and the names stay
            // English.
            Open("Language", "de", "ItemColor", "#102030");
        }
        Assert.Equal(1, messages);
        Assert.Equal("Stopwatch", App.Slot(form, 0, "Name"));
        App.Menu(form, 1);
        // This tap at the top of the global settings turns off the response sound before Accept.
        App.Tap(form, 100, 3);
        App.Menu(form, 2);
        App.Tap(form, IconColumn, App.Row(form, 3));
        // In row 3's settings, sx * 6, sy * 3 + 5 picks Stopwatch mode before Accept.
        App.Tap(form, App.Int(form, "spaceX") * 6, App.Int(form, "spaceY") * 3 + 5);
        App.Menu(form, 2);
        // Closing saves everything, and the next Form1 reads it back from the registry.
        form.Close();
        App.Pump(100);

        using (App.Answer(box => { messages++; box.Close(); }))
        {
            form = App.Show();
        }
        // No second message, since the fallback language was saved as en-US.
        Assert.Equal(1, messages);
        Assert.Equal("en-US", App.Field(form, "language"));
        Assert.False((bool)App.Field(form, "responseSoundEnabled"));
        Assert.True((bool)App.Slot(form, 3, "Enabled"));
        Assert.Equal("Stopwatch", App.Slot(form, 3, "Mode").ToString());
        // #102030 parses to 16, 32, 48 and is saved back unchanged.
        Assert.Equal(Color.FromArgb(16, 32, 48), App.Field(form, "itemColor"));
        Assert.Equal("#102030", App.Saved("ItemColor"));
    }

    [Fact]
    public void The_sensor_turns_the_screen_and_a_new_size_lays_it_out_again()
    {
        Open();
        Sensors.GSensor sensor = (Sensors.GSensor)App.Field(form, "mySensor");
        try
        {
            // Setting Orientation raises OrientationChanged on the form at once.
            sensor.Orientation = Sensors.ScreenOrientation.Landscape;
            // Landscape keeps Angle0, in line with AllowLandscape defaulting to False.
            // ReverseLandscape is allowed and gives Angle270.
            Assert.Equal(Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0, SystemSettings.ScreenOrientation);

            sensor.Orientation = Sensors.ScreenOrientation.ReverseLandscape;
            Assert.Equal(Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270, SystemSettings.ScreenOrientation);
            // Widening the form raises the resize that lays the screen out again.
            form.Width = form.Width + 40;
            App.Pump(50);
            Assert.True((bool)App.Field(form, "isLandscape"));
            // In landscape the names follow the icon column.
            int h = App.Int(form, "itemHeight");
            // In landscape, name text appears just right of an itemHeight-wide icon column, in the
            // row's upper half.
            Assert.NotEqual(0, App.Count(form, new Rectangle(h, 0, 60, h / 2), Text));

            sensor.Orientation = Sensors.ScreenOrientation.Portrait;
            Assert.Equal(Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0, SystemSettings.ScreenOrientation);
        }
        finally
        {
            // ScreenOrientation is static, so it is put back for the tests that follow.
            SystemSettings.ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0;
        }
    }

    [Fact]
    public void Taps_click_and_pulse_when_response_sound_and_vibrate_are_on()
    {
        string device = App.Stderr(() =>
        {
            // Opening inside Stderr captures the LED pulse of the first paint.
            Open("ResponseVibrate", "True");
            App.Tap(form, RightOfIcon, App.Row(form, 0));
            App.Hold(form, RightOfIcon, App.Row(form, 0));
            App.Pump(300);
        });

        // The tap plays click3.wav and the hold plays click4.wav, each once. With ResponseVibrate
        // on, each of the three responses pulses the LED.
        Assert.Equal(1, App.Lines(device, "click3.wav"));
        Assert.Equal(1, App.Lines(device, "click4.wav"));
        // The first paint, the tap and the hold.
        Assert.Equal(3, App.Lines(device, "LED 1 on"));
        Assert.Equal(3, App.Lines(device, "LED 1 off"));
    }

    [Fact]
    public void A_running_timer_keeps_the_device_unattended_until_none_runs()
    {
        Open();

        string device = App.Stderr(() =>
        {
            App.Tap(form, RightOfIcon, App.Row(form, 0));
            // WaitFor polls isUnattended for up to 3 s after the timer starts.
            Assert.True(App.WaitFor(() => (bool)App.Field(form, "isUnattended")));
            App.Pump(1500);
            App.Tap(form, RightOfIcon, App.Row(form, 0));
            Assert.True(App.WaitFor(() => !(bool)App.Field(form, "isUnattended")));
        });

        // Over 1.5 s of running, unattended mode turns on once and off once.
        Assert.Equal(1, App.Lines(device, "unattended mode on"));
        Assert.Equal(1, App.Lines(device, "unattended mode off"));
    }

    [Fact]
    public void Closing_leaves_unattended_mode_silences_and_saves()
    {
        Open();
        App.Tap(form, RightOfIcon, App.Row(form, 0));
        Assert.True(App.WaitFor(() => (bool)App.Field(form, "isUnattended")));
        App.Menu(form, 1);
        // Response sound is turned off without Accept, yet closing still saves it as False.
        App.Tap(form, 100, 3);

        string device = App.Stderr(() =>
        {
            form.Close();
            App.Pump(100);
        });

        Assert.True(form.IsDisposed);
        Assert.Contains("unattended mode off", device);
        Assert.Contains("stop sounds", device);
        Assert.Equal("False", App.Saved("ResponseSound"));
    }

    [Fact]
    public void Start_lists_the_program_as_a_lock_screen_exception_once()
    {
        // The key holds one used ExceptionEXE entry and two empty ones.
        const string S2U2 = @"Software\A_C\S2U2";
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(S2U2))
        {
            key.SetValue("ExceptionEXE0", "other.exe");
            key.SetValue("ExceptionEXE1", "");
            key.SetValue("ExceptionEXE2", "");
        }
        try
        {
            int messages = 0;
            using (App.Answer(box => { messages++; box.Close(); }))
            {
                Open();
                // The second start finds the program already listed, so it adds nothing and shows
                // no message.
                form.Dispose();
                Open();
            }

            // The "s2u" message, then the request to restart S2U2; nothing on the second start.
            Assert.Equal(2, messages);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(S2U2))
            {
                Assert.Equal("other.exe", key.GetValue("ExceptionEXE0"));
                // The program takes the first empty entry and leaves ExceptionEXE2 empty.
                Assert.Equal("TouchWatch2.exe", key.GetValue("ExceptionEXE1"));
                Assert.Equal("", key.GetValue("ExceptionEXE2"));
            }
        }
        finally
        {
            // The whole parent key is deleted, so later tests start without it.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\A_C", false);
        }
    }
}
