/*
 * Exercises a touch-driven timer form's private rules through reflection helpers: reading fields,
 * calling methods and feeding taps, holds, swipes, keys and menu presses into the shared form.
 * Most tests call Open, sometimes with setting names and values, before using the form. They then
 * drive input and assert on views, clocks, slot fields and painted pixels. The volume test works
 * on static members and does not open the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TouchWatch2;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : FormTest
{
    /// <summary>
    /// Returns the field's ToString, so a current-control enum can be compared by its name.
    /// </summary>
    string Control(string name)
    {
        return App.Field(form, name).ToString();
    }

    object Mode(string name)
    {
        // Timermode is a non-public nested enum, so its value is made by reflection to match the
        // private method's parameter type.
        return Enum.Parse(typeof(Form1).GetNestedType("Timermode", BindingFlags.NonPublic), name);
    }

    [Fact]
    public void Times_show_stopwatch_hundredths_and_put_a_countdown_sign_in_front()
    {
        Open();

        // 3723456 ms is 1 h 2 min 3.456 s, and stopwatch mode shows the hundredths as 45, which
        // drops the last digit rather than rounding it.
        Assert.Equal("01:02:03:45", App.Call(form, "Milliseconds2TimeString", 3723456L, Mode("Stopwatch")));
        Assert.Equal("00:15:00", App.Call(form, "Milliseconds2TimeString", 900000L, Mode("Timer")));
        // 61.5 s is shown as 01:01 with a leading minus, so the fraction is dropped.
        Assert.Equal("-00:01:01", App.Call(form, "Milliseconds2TimeString", -61500L, Mode("Timer")));
    }

    [Fact]
    public void Colours_round_trip_as_hex_a_wrong_length_throws_and_a_bad_pair_is_zero()
    {
        Open();

        // 0x1A, 0x2B and 0x3C are 26, 43 and 60.
        Assert.Equal(Color.FromArgb(26, 43, 60), App.Call(form, "HexStringToColor", "#1A2B3C"));
        Assert.Equal("#1A2B3C", Form1.ColorToHexString(Color.FromArgb(26, 43, 60)));
        Assert.Equal(Color.FromArgb(26, 43, 60), App.Call(form, "HexStringToColor", "1A2B3C"));
        // Five hex digits must raise exactly Exception, because Assert.Throws does not accept
        // subclasses.
        Assert.Throws<Exception>(() => App.Call(form, "HexStringToColor", "#1A2B3"));
        // Only the bad red pair becomes 0, and the other channels still parse.
        Assert.Equal(Color.FromArgb(0, 43, 60), App.Call(form, "HexStringToColor", "#ZZ2B3C"));
    }

    [Fact]
    public void The_volume_reads_back_each_level_and_an_unknown_level_as_off()
    {
        Form1.Volume = Form1.Volumes.MEDIUM;
        Assert.Equal(Form1.Volumes.MEDIUM, Form1.Volume);
        Form1.Volume = Form1.Volumes.VERY_HIGH;
        Assert.Equal(Form1.Volumes.VERY_HIGH, Form1.Volume);
        // A value outside the enum reads back as OFF.
        Form1.Volume = (Form1.Volumes)0x12345678;
        Assert.Equal(Form1.Volumes.OFF, Form1.Volume);
    }

    [Fact]
    public void The_line_between_rows_belongs_to_the_upper_row_and_the_icon_column_opens_settings()
    {
        Open();
        int h = App.Int(form, "itemHeight");
        int w = App.Int(form, "imageWidth");

        // A tap at exactly (imageWidth, itemHeight) starts clock 0, so that boundary line counts
        // as row 0 and lies outside the icon column.
        App.Tap(form, w, h);
        Assert.True(App.Clock(form, 0).IsRunning);
        Assert.False(App.Clock(form, 1).IsRunning);

        // One pixel to the left is inside the icon column.
        App.Tap(form, w - 1, h);
        Assert.Equal("Settings", App.View(form));
        Assert.Equal(0, App.Int(form, "selectedItem"));
    }

    [Fact]
    public void Across_is_tested_before_down_and_a_release_after_a_hold_is_neither_tap_nor_swipe()
    {
        Open();

        string device = App.Stderr(() =>
        {
            // 45 px across and 60 px down is a swipe east, which does nothing.
            App.Swipe(form, RightOfIcon, App.Row(form, 0), 45, 60);
            // The held row must still be stopped at the end, so a hold does not start the clock.
            App.Hold(form, RightOfIcon, App.Row(form, 0));
            App.Down(form, RightOfIcon, App.Row(form, 0));
            App.Pump(700);
            // The release comes 700 ms after the press and 100 px lower, and it must count as
            // neither a tap nor a swipe.
            App.Up(form, RightOfIcon, App.Row(form, 0) + 100);
        });

        Assert.Equal("Main", App.View(form));
        Assert.False(App.Clock(form, 0).IsRunning);
        // The error output is captured so the test can assert that no line reports the window as
        // minimised.
        Assert.Equal(0, App.Lines(device, "minimised"));
    }

    [Fact]
    public void Selections_wrap_in_every_view_and_a_stopwatch_or_empty_slot_keeps_to_the_mode_controls()
    {
        Open();

        App.Menu(form, 1);
        // Up from the first control wraps round to the last one.
        App.Key(form, Keys.Up);
        Assert.Equal("SoundElapsed", Control("currentControl_GlobalSettings"));
        App.Key(form, Keys.Right);
        Assert.Equal("SoundNotification", Control("currentControl_GlobalSettings"));
        App.Menu(form, 2);

        App.Tap(form, IconColumn, App.Row(form, 1));
        // Row 1 is a timer slot, so its controls include the time buttons and Up wraps to the last
        // of them.
        App.Key(form, Keys.Up);
        Assert.Equal("TimeSecondsSub", Control("currentControl_Settings"));
        App.Key(form, Keys.Down);
        Assert.Equal("TimermodeTimer", Control("currentControl_Settings"));
        App.Menu(form, 2);

        App.Tap(form, IconColumn, App.Row(form, 0));
        // Row 0 is a stopwatch, so Down only cycles between the two mode controls, and Left does
        // not leave them.
        App.Key(form, Keys.Down);
        App.Key(form, Keys.Down);
        Assert.Equal("TimermodeStopwatch", Control("currentControl_Settings"));
        App.Key(form, Keys.Down);
        Assert.Equal("TimermodeTimer", Control("currentControl_Settings"));
        App.Key(form, Keys.Left);
        Assert.Equal("TimermodeTimer", Control("currentControl_Settings"));
        App.Menu(form, 2);

        App.Tap(form, IconColumn, App.Row(form, 2));
        // On the empty row 2, Up keeps to TimermodeTimer.
        App.Key(form, Keys.Up);
        Assert.Equal("TimermodeTimer", Control("currentControl_Settings"));
    }

    [Fact]
    public void The_alarm_rings_once_a_run_again_after_a_reset_and_stops_on_the_icon_or_a_stop()
    {
        Open("Timer1 SetTime", "1000", "TimeBetweenAlarms", 1);
        // With a 1000 ms time, slot 1's Elapsed flag shows whether the alarm is ringing.
        Func<bool> ringing = () => (bool)App.Slot(form, 1, "Elapsed");

        App.Tap(form, RightOfIcon, App.Row(form, 1));
        Assert.True(App.WaitFor(ringing));
        App.Tap(form, IconColumn, App.Row(form, 1));
        Assert.False(ringing());
        Thread first = App.AlarmEnded(form);
        Assert.NotNull(first);

        // Stopped and started again, the same run does not ring again.
        App.Tap(form, RightOfIcon, App.Row(form, 1));
        App.Tap(form, RightOfIcon, App.Row(form, 1));
        App.Pump(1500);
        Assert.False(ringing());
        Assert.True((bool)App.Slot(form, 1, "AlarmPlayed"));

        // The hold resets the run, which lets the alarm ring again.
        App.Hold(form, RightOfIcon, App.Row(form, 1));
        App.Tap(form, RightOfIcon, App.Row(form, 1));
        Assert.True(App.WaitFor(ringing));
        App.Tap(form, RightOfIcon, App.Row(form, 1));
        Assert.False(ringing());
        Assert.False(App.Clock(form, 1).IsRunning);
        Assert.NotNull(App.AlarmEnded(form, first));
    }

    [Fact]
    public void The_time_buttons_step_a_hold_repeats_sooner_and_stopwatch_mode_zeroes_the_time()
    {
        Open();
        App.Tap(form, IconColumn, App.Row(form, 1));
        int sx = App.Int(form, "spaceX");
        int sy = App.Int(form, "spaceY");
        // Each entry gives the x multiple of spaceX, the y multiple of spaceY and the expected
        // change in SetTime. Row 7 adds and row 9 subtracts, for hours, minutes and seconds.
        int[,] buttons = { { 2, 7, 3600000 }, { 2, 9, -3600000 }, { 4, 7, 60000 }, { 4, 9, -60000 }, { 6, 7, 1000 }, { 6, 9, -1000 } };

        for (int i = 0; i < buttons.GetLength(0); i++)
        {
            long before = (long)App.Slot(form, 1, "SetTime");
            // The extra 5 px places the tap inside the button rather than on its top edge.
            App.Tap(form, sx * buttons[i, 0], sy * buttons[i, 1] + 5);
            Assert.Equal(before + buttons[i, 2], App.Slot(form, 1, "SetTime"));
        }

        // The six taps net to zero, so this check sees only the hold on the plus-one-second
        // button.
        App.Down(form, sx * 6, sy * 7 + 5);
        App.Pump(1200);
        Assert.True(App.Int(form, "gestureHoldTimeDiff") < 400);
        App.Up(form, sx * 6, sy * 7 + 5);
        Assert.True((long)App.Slot(form, 1, "SetTime") >= 902000);

        // After switching to stopwatch mode, the slot is renamed and its time is set to zero.
        App.Tap(form, sx * 6, sy * 3 + 5);
        Assert.Equal("Stopwatch", App.Slot(form, 1, "Mode").ToString());
        Assert.Equal("Stopwatch", App.Slot(form, 1, "Name"));
        Assert.Equal(0L, App.Slot(form, 1, "SetTime"));
    }

    [Fact]
    public void An_icon_that_cannot_be_loaded_leaves_a_null_entry_or_the_old_bitmap()
    {
        Open("Timer0 Icon", "/nonexistent/clock.png");
        List<IImage> images = (List<IImage>)App.Field(form, "imageItem");
        Assert.Null(images[0]);
        // OnPaint falls back to the built-in icon and still draws the row.
        Assert.NotEqual(0, App.Count(form, new Rectangle(0, 0, 240, App.Int(form, "itemHeight")), ColorTranslator.FromHtml("#8A8A8A")));

        IImage before = images[1];
        Assert.NotNull(before);
        App.Tap(form, IconColumn, App.Row(form, 1));
        // The helper closes the picker that this tap opens. A cancelled pick leaves IconPath empty
        // and keeps the same bitmap instance.
        using (App.Answer(picker => picker.Close(), 1500))
        {
            App.Tap(form, App.Int(form, "spaceX") * 4, App.Int(form, "spaceY") * 3 + 5);
        }
        Assert.Equal("", App.Slot(form, 1, "IconPath"));
        Assert.Same(before, images[1]);
    }
}
