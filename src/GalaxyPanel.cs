/*
 * Draws a radio front plate and ties its knobs, latching buttons, meter and displays to a
 * CbController. Build lays out the controls once, using F and L to shift plate coordinates by (20,
 * 14) into the panel, and subscribes each control to a controller setter. Refresh copies
 * controller state back onto every control and must follow Build, because it dereferences the
 * fields Build fills. Tick eases the meter needle, and the transmit dimming of the meter backlight
 * and both displays, toward their targets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CbSimulator;

/// Galaxy — the 960×284 front plate, offset by (20,14) in a 1000×320 panel.
public sealed class GalaxyPanel : CbPanel
{
    private const double OX = 20, OY = 14;
    private double needle;     // smoothed meter deflection

    public GalaxyPanel(CbController c) : base(c, 1000, 320) { Build(); Refresh(); }

    private T F<T>(T el, double x, double y, double w = double.NaN, double h = double.NaN) where T : FrameworkElement
        => Add(el, x + OX, y + OY, w, h);
    private TextBlock L(string t, double cx, double top, double w, double size, string col = "#EEF2F4", bool bold = true)
        => Label(t, cx - w / 2 + OX, top + OY, w, size, col, bold, TextAlignment.Center, false, "Segoe UI");

    private KnobControl? kVol, kSql, kMic, kRf, kSwr, kBand, kMode, kFine, kCoarse, kCh;
    /// <summary>
    /// Indices 0–2 are the top row (R.B, NB/ANL, ON) and 3–5 the bottom row of the same columns.
    /// Refresh and Tick read these same indices through s.SwGal.
    /// </summary>
    private readonly PushLatch[] btn = new PushLatch[6];
    private SMeterControl? meter;
    private FreqDisplay? freq;
    private SevenSegDisplay? chDisp;
    private Ellipse? led;
    /// <summary>
    /// This is the meter backlight level, where 1 is full brightness. It starts at 1, so receive
    /// begins fully lit with no fade-in.
    /// </summary>
    private double lamp = 1;

    private void Build()
    {
        // Panel: 960×284, vertical gunmetal gradient, grey border, drop shadow.
        F(new Border
        {
            Background = Gfx.Vert("#2C2C2C", "#070707"), CornerRadius = new CornerRadius(5),
            BorderBrush = Gfx.Br("#444444"), BorderThickness = new Thickness(2),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 26, ShadowDepth = 9, Opacity = 0.85 }
        }, 0, 0, 960, 284);

        // Plate: vertical dark charcoal surface, 1.5px border.
        F(new Border
        {
            Background = Gfx.Vert("#181818", "#090909"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#2A2A2A"), BorderThickness = new Thickness(1.5)
        }, 12, 10, 936, 262);
        F(new Rectangle { Fill = Gfx.Br("#38FFFFFF"), IsHitTestVisible = false }, 4, 2, 952, 1.2); // top sheen

        // The font of the returned TextBlock is replaced after creation, overriding the Segoe UI
        // that L passes.
        L("Galaxy", 160, 16, 90, 16, "#E8E8E8", false).FontFamily = new FontFamily("Segoe Script");

        // Meter on the left.
        meter = F(new SMeterControl { Kind = MeterKind.Galaxy }, 69, 38, 194, 84);

        // Three button columns with legends above/below.
        string[] names = { "R.B", "NB/ANL", "ON" }, states = { "OFF", "OFF", "OFF" },
                 lat = { "+10KHz", "SWR", "S/RF" }, rel = { "NORMAL", "CAL", "OFF" };
        double[] bx = { 301, 355, 409 };
        for (int i = 0; i < 3; i++)
        {
            L(names[i], bx[i], 27, 56, 9.5);
            // bx[i] − OX is passed because F adds OX back, so the 40-wide button spans bx to bx+40
            // in the panel. Since OX equals half that width, the button centre matches the legend
            // centre bx+OX, e.g. 321 for bx 301.
            btn[i] = MakeBtn(i, bx[i] - OX, 39);
            L(states[i], bx[i], 71, 56, 9.5);
            L(lat[i], bx[i], 84, 56, 9.5);
            btn[3 + i] = MakeBtn(3 + i, bx[i] - OX, 97);
            L(rel[i], bx[i], 131, 56, 9.5);
        }

        // Frequency counter with glass; TX/RX led + "MHz".
        L("FREQUENCY   COUNTER", 571, 27, 240, 9.5);
        F(new Border
        {
            Background = Gfx.Vert("#3A1A08", "#150903"), CornerRadius = new CornerRadius(4),
            BorderBrush = Gfx.Br("#7A5524"), BorderThickness = new Thickness(2)
        }, 449, 46, 245, 62);
        freq = F(new FreqDisplay(), 455, 52, 233, 50);
        freq.Effect = new DropShadowEffect { Color = Gfx.C("#B6FF2E"), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.55 };
        // Glass takes panel coordinates: (469, 60) is the counter bezel's plate position (449, 46)
        // plus the (20, 14) offset.
        Glass(469, 60, 245, 62, 4);
        L("MHz", 680, 121, 40, 9.5);
        led = Led(744, 60, 15);
        L("TX/RX", 725, 66, 70, 10);

        // Channel panel: framed 7-seg display with a glass window.
        F(new Border
        {
            BorderBrush = Gfx.Br("#D4D4D4"), BorderThickness = new Thickness(1.5), CornerRadius = new CornerRadius(5)
        }, 748, 23, 167, 223);
        var tag = L("PLUTO", 836, 248, 96, 17, "#9C9C9C", false);
        tag.Background = Gfx.Br("#0C0C0C");
        F(new Border
        {
            Background = Gfx.Vert("#4A2208", "#1C0C04"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#3A2208"), BorderThickness = new Thickness(2)
        }, 770, 36, 121, 72);
        chDisp = F(new SevenSegDisplay { SegColor = "#A6FF2E", GhostColor = "#FF7A00" }, 774, 40, 113, 64);
        chDisp.Effect = new DropShadowEffect { Color = Gfx.C("#A6FF2E"), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.5 };
        // Likewise, (790, 50) is the channel bezel's (770, 36) plus the offset. The Knob, Led and
        // ChannelKnob calls in this method also pass positions without OX and OY.
        Glass(790, 50, 121, 72, 3);

        // Left-column knobs.
        L("VOL-⊙-SQ", 70, 147, 110, 9.5);
        kVol = Knob(KnobKind.GalaxyRing, 89, 220, 92, v => C.Volume = v);
        kSql = Knob(KnobKind.GalaxyBar, 89, 220, 46, v => C.Squelch = v);

        L("MIC GAIN-⊙-RF GAIN", 210, 147, 170, 9.5);
        kMic = Knob(KnobKind.GalaxyRing, 226, 220, 92, v => C.MicGain = v);
        kRf = Knob(KnobKind.GalaxyBar, 226, 220, 46, v => C.RfGain = v);

        // SWR CAL; right-click toggles PA.
        L("SWR CAL", 331, 150, 90, 9.5);
        kSwr = Knob(KnobKind.GalaxyBar, 351, 220, 84, v => C.GalSwrCal = v);
        kSwr.RightClick += () => C.TogglePa();
        L("PULL\nPA", 382, 232, 44, 9.5);

        // Band: 6 positions A..F on a 225° arc (start -112.5°, 45° per click).
        string[] bands = { "A", "B", "C", "D", "E", "F" };
        double[,] bandPos = { { 404, 186 }, { 416, 165 }, { 440, 153 }, { 466, 153 }, { 489, 165 }, { 500, 186 } };
        for (int i = 0; i < 6; i++) L(bands[i], bandPos[i, 0], bandPos[i, 1] - 7, 18, 9.5);
        kBand = Knob(KnobKind.GalaxyBar, 469, 220, 78, null);
        kBand.Steps = 6; kBand.StepStart = -112.5; kBand.StepDeg = 45;
        // A knob value from 0 to 1 becomes a band index by rounding v×5, so 0.4 gives 2 (C).
        // Refresh writes back the inverse, GalBand / 5.0.
        kBand.ValueChanged += v => C.GalBand = (int)Math.Round(v * 5);
        L("BAND", 454, 244, 50, 9.5, "#A8A8A8");

        // Mode: FM/AM/USB/LSB positions on a 150° arc (start -75°, 50° per click).
        string[] modes = { "FM", "AM", "USB", "LSB" };
        double[] modeW = { 30, 30, 34, 34 };
        double[,] modePos = { { 521, 166 }, { 544, 149 }, { 598, 149 }, { 619, 164 } };
        for (int i = 0; i < 4; i++) L(modes[i], modePos[i, 0], modePos[i, 1] - 7, modeW[i], 9.5);
        kMode = Knob(KnobKind.GalaxyBar, 593, 220, 80, null);
        kMode.Steps = 4; kMode.StepStart = -75; kMode.StepDeg = 50;
        // Rounding v×3 gives a step index from 0 to 3, counted from the −75° end. Refresh writes
        // back GalMode / 3.0.
        kMode.ValueChanged += v => C.GalMode = (int)Math.Round(v * 3);

        // Fine (outer) / Coarse (inner) channel tuning knob.
        L("FINE-⊙-COARSE", 690, 147, 150, 9.5);
        kFine = Knob(KnobKind.GalaxyRing, 711, 220, 86, v => C.GalFine = v);
        kCoarse = Knob(KnobKind.GalaxyBar, 711, 220, 42, v => C.GalCoarse = v);

        // Channel knob.
        kCh = ChannelKnob(KnobKind.ChannelGalaxy, 855, 201, 150);
    }

    private PushLatch MakeBtn(int idx, double x, double y)
    {
        var b = F<PushLatch>(new PushLatch(), x, y, 40, 30);
        // Each button's lambda captures its own idx, so every PushLatch reports its own slot to
        // SetGal.
        b.Changed += p => C.SetGal(idx, p);
        return b;
    }

    protected override void Refresh()
    {
        var s = C.S; bool on = C.Power;
        chDisp!.On = on; chDisp.Number = C.EffChannel;
        // The frequency counter lights only with power on and the ON button (index 2) latched.
        freq!.On = on && s.SwGal[2] == 1;
        freq.Text = C.FreqText;
        meter!.Lit = on; meter.Tx = C.Tx;

        kVol!.Value = C.Volume; kSql!.Value = C.Squelch;
        kMic!.Value = C.MicGain; kRf!.Value = C.RfGain; kSwr!.Value = s.GalSwrCal;
        kFine!.Value = s.GalFine; kCoarse!.Value = s.GalCoarse;
        kBand!.Value = s.GalBand / 5.0; kMode!.Value = s.GalMode / 3.0;
        kCh!.Angle = C.Channel * 9;

        // Slot 0 mirrors s.RogerBeep rather than SwGal[0], and the other five mirror SwGal entries
        // equal to 1.
        for (int i = 0; i < 6; i++) btn[i].Pressed = i == 0 ? s.RogerBeep : s.SwGal[i] == 1;
        // The LED is lit only with power on: red while transmitting, green otherwise.
        SetLed(led!, on, C.Tx ? "#FF3B30" : "#35E04A");
    }

    public override void Tick()
    {
        var e = C.Engine; var s = C.S;
        double target = 0;
        if (C.Power)
        {
            if (C.Tx)
            {
                // With S/RF (index 5) latched on transmit, the target is 0.55 + 0.35 × TxLevel, so
                // TxLevel 0.5 reads 0.725. With SWR (index 4) latched, it is the SWR CAL setting
                // scaled by 0.9 with the alarm set or 0.25 without, so cal 0.8 gives 0.72 or 0.2.
                // With neither latched, it is the raw CAL setting. On receive the needle follows
                // RxLevel only with S/RF latched, and it otherwise stays at 0, as it does with
                // power off.
                if (s.SwGal[5] == 1) target = 0.55 + 0.35 * e.TxLevel;
                else if (s.SwGal[4] == 1) target = s.GalSwrCal * (s.SwrAlarm ? 0.9 : 0.25);
                else target = s.GalSwrCal;
            }
            else if (s.SwGal[5] == 1) target = e.RxLevel;
        }
        // Each tick closes 35% of the gap, so a step from 0 to 1 reads 0.35, then about 0.58.
        needle += (target - needle) * 0.35;
        meter!.Level = needle;

        // Backlight dims while transmitting; the displays follow the lamp.
        double lampTarget = C.Tx ? 1 - 0.55 * Math.Min(1, e.TxLevel * 1.6) : 1;
        lamp += (lampTarget - lamp) * 0.5;
        meter.Backlight = lamp;
        // The displays dim by only 45% of the lamp's drop: at lamp 0.45, dim is 1 − 0.45 × 0.55 ≈
        // 0.75.
        double dim = 1 - 0.45 * (1 - lamp);
        freq!.Dim = dim;
        chDisp!.Dim = dim;
    }
}
