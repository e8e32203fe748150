/*
 * Uses the same two-way binding as HamPanel: Build lays out a 1000×270 face whose controls call
 * CbController when changed, Refresh writes the controller's state back, and Tick eases the meter
 * needle. The BAND and MODE lever knobs work differently. Stepped snaps them to detents and
 * reports an index, and Refresh turns the stored index back into a 0–1 knob value, so the step
 * counts in Build and the divisors in Refresh must agree. NB, PEEWIT and PA are wired by hand
 * rather than through shared switch helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

/// <summary>Hy-Gain V – satin alloy face, cream lever knobs. 1000×270.</summary>
public sealed class HyGainPanel : CbPanel
{
    private double needle;
    private KnobControl kVol = null!, kSql = null!, kRf = null!, kFine = null!, kCoarse = null!, kBand = null!, kMode = null!, kCh = null!;
    private RockerSwitch sNb = null!;
    private HSlide sPeewit = null!;
    private PushLatch bPa = null!;
    private SMeterControl meter = null!;
    private SevenSegDisplay disp = null!;
    private Ellipse ledTx = null!;

    /// <summary>
    /// Build must run first, because Refresh reads the controls Build creates.
    /// </summary>
    public HyGainPanel(CbController c) : base(c, 1000, 270) { Build(); Refresh(); }

    /// <summary>
    /// Centre-based like HamPanel's L, but the default text colour is dark to suit the light upper
    /// face.
    /// </summary>
    private TextBlock L(string t, double cx, double top, double w, double size = 11, string col = "#1E1E1E")
        => Label(t, cx - w / 2, top, w, size, col);

    /// <summary>Scale labels on a circle of radius r, angles clockwise from twelve o'clock.</summary>
    private void Scale(double cx, double cy, double r, string[] t, double start, double step)
    {
        for (int i = 0; i < t.Length; i++)
        {
            // Turns degrees clockwise from twelve o'clock into radians. Sine gives the x offset
            // and minus cosine gives the y offset, because screen y grows downward.
            double a = (start + i * step) * Math.PI / 180.0;
            // Example: for A on BAND (−45°, radius 42, centre 580, 205), x = 580 − 29.7 = 550.3
            // and top = 205 − 29.7 − 7 = 168.3. L then centres the 34-wide label on that x.
            L(t[i], cx + r * Math.Sin(a), cy - r * Math.Cos(a) - 7, 34, 9.5, "#E8E8E2");
        }
    }

    /// <summary>
    /// A stepped lever knob: the value is reported only after it is snapped to an index, and
    /// Refresh writes index / (steps − 1) back.
    /// </summary>
    private KnobControl Stepped(double cx, double cy, int steps, double start, double deg, Action<int> f)
    {
        // No handler goes to Knob here; the handler that rounds to an index is attached to
        // ValueChanged just below.
        var k = Knob(KnobKind.HyLever, cx, cy, 58, null!);
        k.Steps = steps; k.StepStart = start; k.StepDeg = deg;
        // With four steps, a value of 0.667 times 3 rounds to 2, which is detent C.
        k.ValueChanged += v => f((int)Math.Round(v * (steps - 1)));
        return k;
    }

    private void Build()
    {
        // ----- housing -----
        Add(new Border
        {
            Background = Gfx.Vert("#E2E2DC", "#8E8E88"), CornerRadius = new CornerRadius(6),
            BorderBrush = Gfx.Br("#3A3A36"), BorderThickness = new Thickness(2),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 24, ShadowDepth = 8, Opacity = 0.8 }
        }, 10, 10, 980, 250);
        // The brushed overlay covers the same rectangle as the housing. With IsHitTestVisible
        // false it takes no mouse input.
        Add(new Border { Background = BrushedBrush(), CornerRadius = new CornerRadius(6), IsHitTestVisible = false }, 10, 10, 980, 250);
        // dark lower strip under the knobs
        Add(new Border { Background = Gfx.Vert("#2A2A28", "#0E0E0C"), CornerRadius = new CornerRadius(0, 0, 5, 5), IsHitTestVisible = false }, 12, 142, 976, 116);
        Label("HY-GAIN", 880, 20, 100, 20, "#1E1E1E", true, TextAlignment.Right, true);
        Label("V", 880, 44, 100, 26, "#B0201A", true, TextAlignment.Right, true);

        // ----- meter, TX lamp, channel -----
        meter = Add(new SMeterControl { Kind = MeterKind.HyGain }, 30, 24, 210, 100);
        Glass(30, 24, 210, 100);
        ledTx = Led(262, 50);
        L("TX", 262, 62, 30);

        Add(new Border { Background = Gfx.Vert("#140404", "#060202"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#2A2A28"), BorderThickness = new Thickness(2) }, 292, 28, 116, 82);
        disp = Add(new SevenSegDisplay { SegColor = "#FF3A2A", GhostColor = "#5A0A06" }, 298, 34, 104, 70);
        disp.Effect = new DropShadowEffect { Color = Gfx.C("#FF3A2A"), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.7 };
        Glass(292, 28, 116, 82);
        L("CHANNEL", 350, 113, 90, 10);
        kCh = ChannelKnob(KnobKind.ChannelHy, 480, 76, 104, true);

        // ----- NB, PEEWIT, PA: own handlers (Rocker writes the Zodiac array) -----
        L("NB", 590, 18, 40);
        sNb = Add(new RockerSwitch { Kind = SwitchKind.Zodiac, Positions = 3 }, 575, 34, 30, 84);
        // The position goes straight to SetHyNb: 0 is ON RCVR, 1 is OFF and 2 is ON XMTR,
        // following the label order below.
        sNb.PositionChanged += p => C.SetHyNb(p);
        string[] nb = { "ON RCVR", "OFF", "ON XMTR" };
        for (int i = 0; i < 3; i++) Label(nb[i], 610, 34 + 84 * (i + 0.5) / 3 - 8, 70, 10, "#1E1E1E", true, TextAlignment.Left);

        L("PEEWIT", 730, 40, 80);
        sPeewit = Add(new HSlide { Positions = 2 }, 698, 58, 64, 30);
        // PEEWIT on is position 1. Refresh sets this slide from RogerBeep, the same setting
        // HamPanel's ROGER slide shows.
        sPeewit.PositionChanged += p => C.SetHyPeewit(p == 1);
        L("OFF", 682, 96, 30, 9.5); L("ON", 778, 96, 30, 9.5);

        L("PA", 840, 40, 40);
        bPa = Add(new PushLatch(), 818, 58, 44, 30);
        // Each press calls ToggleHyPa. Refresh overwrites the latch with HyPa, so the button shows
        // the stored PA state rather than its own toggle, unlike HamPanel's MODE button, which is
        // released.
        bPa.Changed += _ => C.ToggleHyPa();

        // ----- knob row -----
        L("VOLUME", 80, 150, 90, 11, "#E8E8E2");
        kVol = Knob(KnobKind.HyLeverSkirt, 80, 205, 72, v => C.Volume = v);
        L("OFF", 46, 240, 30, 9, "#C8C8C0");
        L("SQUELCH", 190, 150, 90, 11, "#E8E8E2");
        kSql = Knob(KnobKind.HyLeverSkirt, 190, 205, 72, v => C.Squelch = v);
        L("RF GAIN", 300, 150, 90, 11, "#E8E8E2");
        kRf = Knob(KnobKind.HyLeverSkirt, 300, 205, 72, v => C.RfGain = v);

        L("FINE  ⊙  COARSE", 430, 150, 140, 11, "#E8E8E2");
        // The FINE ring (84 wide) and the COARSE lever (44 wide) share the centre (430, 205) as
        // one concentric pair.
        kFine = Knob(KnobKind.HyRing, 430, 205, 84, v => C.HyFine = v);
        kCoarse = Knob(KnobKind.HyLever, 430, 205, 44, v => C.HyCoarse = v);

        // BAND: four detents A..D (−45° to +45°); MODE: five, CW..FM (−60° to +60°).
        L("BAND", 580, 244, 60, 10, "#E8E8E2");
        Scale(580, 205, 42, new[] { "A", "B", "C", "D" }, -45, 30);
        // Four detents start at −45° and step 30°, ending at +45°, which matches the A..D scale
        // drawn just above.
        kBand = Stepped(580, 205, 4, -45, 30, i => C.HyBand = i);
        L("MODE", 740, 244, 60, 10, "#E8E8E2");
        Scale(740, 205, 48, CbController.HyModes, -60, 30);
        // Five detents run from −60° to +60°. The scale labels come from CbController.HyModes, so
        // that array must hold five names for labels and detents to line up.
        kMode = Stepped(740, 205, 5, -60, 30, i => C.HyMode = i);
    }

    protected override void Refresh()
    {
        var s = C.S;
        bool on = C.Power;
        disp.On = on;
        disp.Number = C.EffChannel;
        meter.Lit = on;
        meter.Tx = C.Tx;
        kVol.Value = C.Volume;
        kSql.Value = C.Squelch;
        kRf.Value = C.RfGain;
        kFine.Value = s.HyFine;
        kCoarse.Value = s.HyCoarse;
        // Reverses Stepped's rounding: HyBand 2 gives 2/3.0 = 0.667, which reads back as 2. The 3
        // here and the 4 below are steps − 1 for BAND and MODE.
        kBand.Value = s.HyBand / 3.0;
        kMode.Value = s.HyMode / 4.0;
        // Each channel step turns the knob 9°, as on the other panels.
        kCh.Angle = C.Channel * 9.0;
        sNb.Position = s.HyNb;
        sPeewit.Position = s.RogerBeep ? 1 : 0;
        bPa.Pressed = s.HyPa;
        SetLed(ledTx, C.Tx);
    }

    public override void Tick()
    {
        var eng = C.Engine;
        // Same target as HamPanel: 0 when the power is off, 0.55 + 0.35·TxLevel in transmit, and
        // RxLevel in receive.
        double target = !C.Power ? 0.0 : C.Tx ? 0.55 + 0.35 * eng.TxLevel : eng.RxLevel;
        // Moves 35% of the remaining gap per tick, so with a steady target the needle approaches
        // it without overshooting.
        needle += (target - needle) * 0.35;
        meter.Level = needle;
    }
}
