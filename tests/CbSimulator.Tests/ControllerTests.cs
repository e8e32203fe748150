/*
 * Tests CbController through its public members: settings surviving a restart, channel and group
 * wrap-around, the network room key, frequency read-outs, per-model values reaching the engine,
 * and the generated roger files. Several tests read and write the real settings file under
 * application data and files in the assets folder, the same paths the application uses. The last
 * test swaps a private engine buffer by reflection to measure what reaches the TX output.
 */
namespace CbSimulator.Tests;

public class ControllerTests
{
    [Fact]
    public void Settings_survive_a_restart()
    {
        // The controller is disposed at the end of this block, and disposing saves the settings,
        // so the second controller below reads them back from the file.
        using (var c = Rig.Controller())
        {
            c.SetModel(CbModel.GalaxyPluto);
            c.Channel = 17;
            c.GalBand = 5;
        }
        using var again = new CbController();
        Assert.Equal(CbModel.GalaxyPluto, again.S.Model);
        Assert.Equal(17, again.Channel);
        Assert.Equal(5, again.GalBand);
    }

    [Fact]
    public void Missing_groups_or_an_unreadable_file_give_the_defaults()
    {
        // Saving an empty group list and loading it back gives four groups, the count this test
        // expects from CbGroup.Defaults.
        new AppSettings { Groups = new() }.Save();
        Assert.Equal(4, AppSettings.Load().Groups.Count);

        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CbSimulator", "settings.json");
        // Unparsable content makes Load fall back to a fresh instance, so the defaults return:
        // Volume 0.7 and the first default group's name.
        File.WriteAllText(file, "{ not json");
        var s = AppSettings.Load();
        Assert.Equal(0.7, s.Volume);
        Assert.Equal("Gruppo 1", s.Groups[0].Name);
    }

    [Fact]
    public void Channel_and_group_wrap_and_the_zodiac_switch_pins_the_channel()
    {
        using var c = Rig.Controller();
        c.Channel = 40;
        // 40 is the top channel: one step up wraps to 1, and one step down from 1 wraps back to
        // 40.
        c.StepChannel(1);
        Assert.Equal(1, c.Channel);
        c.StepChannel(-1);
        Assert.Equal(40, c.Channel);

        c.SetGroup(3);
        // With four groups, index 3 plus one wraps to 0, and 0 minus one wraps back to 3.
        c.StepGroup(1);
        Assert.Equal(0, c.S.CurrentGroup);
        c.StepGroup(-1);
        Assert.Equal(3, c.S.CurrentGroup);

        c.SetModel(CbModel.ZodiacM5034);
        c.Channel = 5;
        Assert.Equal(5, c.EffChannel);          // default switch: CB
        // Switch 1 overrides the channel: position 0 gives 9 and position 1 gives 19, while its
        // default keeps the set's own channel 5.
        c.SetSw(1, 0);
        Assert.Equal(9, c.EffChannel);
        c.SetSw(1, 1);
        Assert.Equal(19, c.EffChannel);
        // The room shows the group as a 1-based number (index 3 becomes 4) and uses the effective
        // channel 19, not the selected channel 5.
        Assert.Equal("gruppo 4/19", c.Net.Room);
    }

    [Fact]
    public void RoomKey_adds_band_and_mode_only_off_their_defaults()
    {
        // The surrounding spaces and the capital letter are gone from the room key, so the name is
        // trimmed and lower-cased.
        using var c = Rig.Controller(s => s.Groups[0].Name = " Amici ");
        c.Channel = 9;
        c.SetModel(CbModel.GalaxyPluto);
        Assert.Equal("amici/9", c.RoomKey);
        // Band 4 and mode 0 differ from the AppSettings defaults of 3 and 1, so both are appended
        // to the key.
        c.GalBand = 4; c.GalMode = 0;
        Assert.Equal("amici/9/bE/mFM", c.RoomKey);

        c.SetModel(CbModel.HyGainV);
        Assert.Equal("amici/9", c.RoomKey);
        // HyMode's default is 3; setting 4 appends that mode's name.
        c.HyMode = 4;
        Assert.Equal("amici/9/mFM", c.RoomKey);

        c.SetModel(CbModel.ElbexMaster34);
        c.SetElbexSw3(2);
        Assert.Equal("amici/9/mPA", c.RoomKey);
    }

    [Fact]
    public void Frequency_counters_follow_band_channel_plus10_and_tuning()
    {
        using var c = Rig.Controller();
        c.SetModel(CbModel.GalaxyPluto);
        c.GalBand = 0; c.Channel = 1;
        Assert.Equal("25.6150", c.FreqText);
        c.GalBand = 3; c.Channel = 23;
        Assert.Equal("27.2550", c.FreqText);
        // Switch 3 on adds 10 kHz (27.2550 becomes 27.2650). COARSE at 1 with FINE at 0 then adds
        // another 8 kHz.
        c.SetGal(3, true);
        Assert.Equal("27.2650", c.FreqText);
        c.GalCoarse = 1; c.GalFine = 0;
        Assert.Equal("27.2730", c.FreqText);

        c.SetModel(CbModel.MagnumS9);
        c.MagBand = 7; c.Channel = 40;
        Assert.Equal("29.205", c.MagFreqText);
        // +10 together with FINE at 1 raises 29.205 by 12 kHz to 29.217, shown with three
        // decimals.
        c.SetMagPlus10(true); c.MagFine = 1;
        Assert.Equal("29.217", c.MagFreqText);
    }

    [Fact]
    public void Apply_sets_the_engine_per_model()
    {
        using var c = Rig.Controller();
        c.SetModel(CbModel.ZodiacM5034);
        c.RfGain = 0.3;
        // The RfGain of 0.3 is set, but the engine still gets 1.
        Assert.Equal(1f, c.Engine.RfGain);       // the Zodiac has no RF knob
        c.SetSw(0, 2);
        Assert.True(c.Engine.Pa);                // PA position

        c.SetModel(CbModel.MagnumS9);
        c.MicGain = 0.9; c.SetMagTopGun(true);
        Assert.Equal(1f, c.Engine.MicGain);      // TOP GUN is capped at 1
        c.MagEchoVol = 0.5;
        // 0.5 is above the 0.05 threshold noted on MagEchoVol in AppSettings.
        Assert.True(c.Engine.EchoOn);            // Mag-Echo turns the echo on by itself

        c.SetModel(CbModel.ColtExcalibur);
        c.SetColtSw(0, 1);
        // Switch 0 at position 1 turns the power off, and with no power PTT does not key the
        // engine.
        Assert.False(c.Power);                   // the Colt's POWER switch, not the volume
        c.SetPtt(true);
        Assert.False(c.Engine.Tx);
    }

    [Fact]
    public void Ham_rf_and_comp_reach_the_engine()
    {
        using var c = Rig.Controller();
        c.SetModel(CbModel.HamMultimode3);
        c.HamRf = 0.5;
        Assert.Equal(0.5f, c.Engine.RfGain);
        c.SetHamDx(false);
        // LOC takes 0.5 down to 0.2, a factor of 0.4. The comparison allows for float rounding to
        // five decimal places.
        Assert.Equal(0.2f, c.Engine.RfGain, 5);  // LOC scales the RF gain
        c.SetHamComp(0);
        // COMP ON (position 0) gives 0.85 and 0.5W (position 2) gives 0.45.
        Assert.Equal(0.85f, c.Engine.MicGain);
        c.SetHamComp(2);
        Assert.Equal(0.45f, c.Engine.MicGain);
    }

    [Fact]
    public void A_fresh_hygain_roger_file_is_the_peewit()
    {
        string hy = Path.Combine(CbAudioEngine.AssetsDir, CbController.RogerFileFor(CbModel.HyGainV));
        string alan = Path.Combine(CbAudioEngine.AssetsDir, CbController.RogerFileFor(CbModel.Alan48));
        // Both files are deleted first, so EnsureRogerFiles has to write them again.
        File.Delete(hy); File.Delete(alan);
        CbAudioEngine.EnsureRogerFiles();
        using (var r = new NAudio.Wave.WaveFileReader(hy)) Assert.Equal(330, (int)r.TotalTime.TotalMilliseconds);
        using (var r = new NAudio.Wave.WaveFileReader(alan)) Assert.Equal(200, (int)r.TotalTime.TotalMilliseconds);
    }

    [Fact]
    public void A_long_roger_reaches_the_tx_output_whole()
    {
        using var c = Rig.Controller(s => s.RogerBeep = true);
        string file = Path.Combine(CbAudioEngine.AssetsDir, c.Engine.RogerFile);
        try
        {
            // One second at 48 kHz, 16-bit mono: 48000 samples, which is 96000 bytes.
            using (var w = new NAudio.Wave.WaveFileWriter(file, new NAudio.Wave.WaveFormat(48000, 16, 1)))
                w.WriteSamples(Enumerable.Repeat((short)8000, 48000).ToArray(), 0, 48000);   // 1 s
            // The TX output as Start makes it; the test drains it the way the device would.
            var tb = new NAudio.Wave.BufferedWaveProvider(new NAudio.Wave.WaveFormat(48000, 16, 1)) { DiscardOnBufferOverflow = true, BufferDuration = TimeSpan.FromMilliseconds(400) };
            // Puts a 400 ms buffer that discards overflow in place of the private txBuf. Bytes
            // pushed faster than they are drained would be lost, and the total would come up
            // short.
            typeof(CbAudioEngine).GetField("txBuf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(c.Engine, tb);
            Rig.Over(c);
            int got = 0;
            // 2880 bytes is 30 ms of this format, drained every 30 ms as a device would. 80 rounds
            // give about 2.4 s for the 1 s roger.
            var buf = new byte[2880];
            for (int i = 0; i < 80; i++) { Thread.Sleep(30); got += tb.Read(buf, 0, Math.Min(buf.Length, tb.BufferedBytes)); }
            // Exactly the file's 96000 bytes: nothing dropped and nothing extra.
            Assert.Equal(96000, got);
        }
        finally { File.Delete(file); }
    }
}
