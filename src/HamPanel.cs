/*
 * Draws one radio's front panel on a 1000×270 canvas and binds its controls in both directions.
 * Each control's change event calls a CbController setter or property, and Refresh copies the
 * controller's state back into every control. The constructor must run Build before Refresh. Tick
 * is separate: MainWindow's 30 ms timer calls it, and it only eases the meter needle toward the
 * current receive or transmit level. The needle value lives in this instance, so it is kept across
 * Refresh calls and starts at zero for a new panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

/// <summary>Ham Multimode 3 – black face, amber meter, red channel LEDs. 1000×270.</summary>
public sealed class HamPanel : CbPanel
{
    /// <summary>
    /// The smoothed needle position, carried from one Tick to the next; it starts at 0.
    /// </summary>
    private double needle;
    private KnobControl kVol = null!, kSql = null!, kRf = null!, kClar = null!, kTune = null!, kCh = null!;
    private RockerSwitch sComp = null!, sNb = null!;
    private HSlide sClari = null!, sPa = null!, sRoger = null!, sDx = null!;
    private PushLatch bMode = null!;
    private TextBlock modeText = null!;
    private SMeterControl meter = null!;
    private SevenSegDisplay disp = null!;
    private Ellipse ledTx = null!;

    /// <summary>
    /// Build must run first, because Refresh reads the controls Build creates.
    /// </summary>
    public HamPanel(CbController c) : base(c, 1000, 270) { Build(); Refresh(); }

    /// <summary>
    /// Takes a centre x instead of a left edge. For example, a width of 60 at cx 318 puts the
    /// label's left edge at 288.
    /// </summary>
    private TextBlock L(string t, double cx, double top, double w, double size = 11, string col = "#E8E8E8")
        => Label(t, cx - w / 2, top, w, size, col);

    /// <summary>Three-position lever with its labels on the right, top to bottom.</summary>
    private RockerSwitch Three(string title, string[] pos, double x, Action<int> f)
    {
        L(title, x + 15, 18, 70);
        // The lever is 84 pixels high with three positions, so each position owns a 28-pixel band.
        var r = Add(new RockerSwitch { Kind = SwitchKind.Zodiac, Positions = 3 }, x, 34, 30, 84);
        r.PositionChanged += p => f(p);
        // Centres each label on its position's band. The formula 34 + 84·(i + 0.5)/3 − 8 gives
        // tops of 40, 68 and 96, and the −8 lifts the 10-point text to the middle of the band.
        for (int i = 0; i < 3; i++) Label(pos[i], x + 34, 34 + 84 * (i + 0.5) / 3 - 8, 70, 10, "#E8E8E8", true, TextAlignment.Left);
        return r;
    }

    /// <summary>On/off slide: position 1 is the right-hand word.</summary>
    private HSlide Slide(string title, string off, string on, double cx, Action<bool> f)
    {
        L(title, cx, 160, 90);
        var s = Add(new HSlide { Positions = 2 }, cx - 32, 178, 64, 30);
        // Only position 1 counts as on, so for DX / LOC the handler receives true when the slide
        // is at DX.
        s.PositionChanged += p => f(p == 1);
        // The two words sit 16 pixels either side of the slide's centre: the off word on the left,
        // the on word on the right.
        L(off, cx - 16, 214, 40, 9.5, "#B8B8B8"); L(on, cx + 16, 214, 40, 9.5, "#B8B8B8");
        return s;
    }

    private void Build()
    {
        // ----- housing -----
        Add(new Border
        {
            Background = Gfx.Vert("#2C2C30", "#08080A"), CornerRadius = new CornerRadius(6),
            BorderBrush = Gfx.Br("#4A4A4E"), BorderThickness = new Thickness(2),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 24, ShadowDepth = 8, Opacity = 0.85 }
        }, 10, 10, 980, 250);
        Add(new Border { Background = Gfx.Vert("#22FFFFFF", "#00FFFFFF"), CornerRadius = new CornerRadius(5), IsHitTestVisible = false }, 14, 13, 972, 30);
        Label("HAM", 870, 22, 110, 22, "#F2F2F2", true, TextAlignment.Right, true);
        Label("MULTIMODE 3", 850, 52, 130, 12, "#D8D8D8", true, TextAlignment.Right);

        // ----- meter, TX lamp, mode, channel -----
        meter = Add(new SMeterControl { Kind = MeterKind.Ham }, 30, 28, 200, 90);
        Glass(30, 28, 200, 90);
        ledTx = Led(252, 50);
        L("TX", 252, 62, 30);

        Add(new Border { Background = Gfx.Br("#050505"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#3A3A3E"), BorderThickness = new Thickness(1.5) }, 280, 30, 76, 34);
        modeText = Label("", 280, 34, 76, 17, "#FFB020");
        // MODE steps FM, AM, USB, LSB; Refresh releases the latch, so it acts as a push button.
        L("MODE", 318, 70, 60, 10);
        bMode = Add(new PushLatch(), 298, 86, 40, 26);
        // Steps through CbController.HamModes by adding one and taking the remainder, so the last
        // index wraps back to 0.
        bMode.Changed += _ => C.HamMode = (C.HamMode + 1) % CbController.HamModes.Length;

        Add(new Border { Background = Gfx.Vert("#140404", "#060202"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#2A2A2E"), BorderThickness = new Thickness(2) }, 372, 28, 116, 82);
        disp = Add(new SevenSegDisplay { SegColor = "#FF2A1A", GhostColor = "#5A0A06" }, 378, 34, 104, 70);
        disp.Effect = new DropShadowEffect { Color = Gfx.C("#FF2A1A"), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.7 };
        Glass(372, 28, 116, 82);
        L("CHANNEL", 430, 113, 90, 10);
        kCh = ChannelKnob(KnobKind.ChannelHam, 565, 76, 104);

        // The label arrays run top to bottom, and each array index is the position passed to
        // SetHamComp or SetHamNb. Reordering a label array therefore changes what each position
        // means.
        sComp = Three("COMP", new[] { "COMP ON", "4W", "0.5W" }, 640, p => C.SetHamComp(p));
        sNb = Three("NB", new[] { "ANL+NB", "OFF", "ANL" }, 750, p => C.SetHamNb(p));

        // ----- knob row -----
        L("VOL  ⊙  SQL", 90, 140, 110);
        // VOL and SQL share the centre (90, 205): the 96-wide ring surrounds the 54-wide knob, so
        // the two form one concentric control.
        kVol = Knob(KnobKind.HamRing, 90, 205, 96, v => C.Volume = v);
        kSql = Knob(KnobKind.HamKnob, 90, 205, 54, v => C.Squelch = v);
        L("RF", 200, 150, 60);
        kRf = Knob(KnobKind.HamKnob, 200, 205, 62, v => C.HamRf = v);
        L("CLAR", 290, 150, 60);
        kClar = Knob(KnobKind.HamKnob, 290, 205, 62, v => C.HamClar = v);
        L("TUNE", 380, 150, 60);
        kTune = Knob(KnobKind.HamKnob, 380, 205, 62, v => C.HamTune = v);

        sClari = Slide("CLARI", "OFF", "ON", 500, on => C.SetHamClari(on));
        sPa = Slide("PA", "OFF", "ON", 610, on => C.SetHamPa(on));
        sRoger = Slide("ROGER", "OFF", "ON", 720, on => C.SetHamRoger(on));
        sDx = Slide("DX / LOC", "LOC", "DX", 830, dx => C.SetHamDx(dx));
    }

    protected override void Refresh()
    {
        var s = C.S;
        bool on = C.Power;
        disp.On = on;
        disp.Number = C.EffChannel;
        meter.Lit = on;
        meter.Tx = C.Tx;
        // The mode window goes blank when the power is off.
        modeText.Text = on ? CbController.HamModes[s.HamMode] : "";
        bMode.Pressed = false;
        kVol.Value = C.Volume;
        kSql.Value = C.Squelch;
        kRf.Value = s.HamRf;
        kClar.Value = s.HamClar;
        kTune.Value = s.HamTune;
        // Each channel step turns the knob 9°, as on the other panels.
        kCh.Angle = C.Channel * 9.0;
        sComp.Position = s.HamComp;
        sNb.Position = s.HamNb;
        sClari.Position = s.HamClari ? 1 : 0;
        sPa.Position = s.HamPa ? 1 : 0;
        // The ROGER slide shows RogerBeep, a setting shared by all models, rather than a Ham-only
        // field. HyGainPanel's PEEWIT slide reads the same value.
        sRoger.Position = s.RogerBeep ? 1 : 0;
        sDx.Position = s.HamDx ? 1 : 0;
        SetLed(ledTx, C.Tx);
    }

    public override void Tick()
    {
        var eng = C.Engine;
        // With the power off, the target is 0. In transmit it is 0.55 plus 0.35 of TxLevel, so a
        // TxLevel of 0 reads 0.55 and a TxLevel of 1 reads 0.9. In receive the target follows
        // RxLevel.
        double target = !C.Power ? 0.0 : C.Tx ? 0.55 + 0.35 * eng.TxLevel : eng.RxLevel;
        // Each tick closes 35% of the remaining gap. Moving from 0 toward 1, the needle reads
        // 0.35, 0.58 and 0.73 after three ticks, which is about 90 ms on the 30 ms timer.
        needle += (target - needle) * 0.35;
        meter.Level = needle;
    }
}
