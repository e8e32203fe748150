/*
 * Draws a scaled radio front band and keeps it in step with a CbController. Every element is laid
 * out in design coordinates, which X, Y and K shift by (135, 990) and scale by 0.8 into the
 * 1030×200 panel. Build creates the controls once and wires their events to controller setters.
 * Refresh copies controller state back onto the controls, and Tick animates the RF, SIGNAL and TX
 * lamps from the engine's levels. The constructor must run Build before Refresh, because Refresh
 * dereferences the fields that Build assigns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CbSimulator;

/// Elbex — a 1030×200 "ELBEX MASTER 34" band.
public sealed class ElbexPanel : CbPanel
{
    private const double K = 0.8; // scale
    private const string RedOn = "#FF3A30", RedOff = "#4E0F14";
    private const string GreenOn = "#3CFF5E", GreenOff = "#1C4A24";

    public ElbexPanel(CbController c) : base(c, 1030, 200) { Build(); Refresh(); }

    // Design coordinates are offset and scaled into the panel.
    private static double X(double x) => (x - 135) * K;
    /// <summary>
    /// Example: the chassis at design (138, 996) lands at (2.4, 4.8), and Pl scales its 1274×230
    /// size to 1019.2×184, which fits the 1030×200 panel.
    /// </summary>
    private static double Y(double y) => (y - 990) * K;

    private T Pl<T>(T el, double x, double y, double w, double h) where T : FrameworkElement
        => Add(el, X(x), Y(y), w * K, h * K);
    /// <summary>
    /// Txt centres the label on cx and scales its font by K. For "RF" at cx 188 and width 36,
    /// X(188) is 42.4 and half the scaled width is 14.4, so the left edge is 28.
    /// </summary>
    private TextBlock Txt(string t, double cx, double top, double w, double size, string col = "#E8EAEC", bool bold = true)
        => Label(t, X(cx) - w * K / 2, Y(top), w * K, size * K, col, bold, TextAlignment.Center, false, "Segoe UI");

    private KnobControl KnobP(KnobKind kind, double cx, double cy, double size, Action<double> onVal)
        => Knob(kind, X(cx), Y(cy), size * K, onVal);

    // Level thresholds for the SIGNAL and RF bars.
    private static readonly double[] SigTh = { 0.06, 0.20, 0.38, 0.58, 0.80 };
    /// <summary>
    /// The number of thresholds a smoothed level exceeds is the number of lamps lit, and a level
    /// equal to a threshold does not pass it. For example, 0.45 on SIGNAL passes 0.06, 0.20 and
    /// 0.38, so three lamps light.
    /// </summary>
    private static readonly double[] RfTh = { 0.05, 0.30, 0.50, 0.70, 0.88 };

    private KnobControl? kVol, kRf, kSql, kMic, kClar, kCh;
    private ESlide? sSw1, sMode, sSw3;
    private SevenSegDisplay? disp;
    private readonly Rectangle[] rfBar = new Rectangle[5];
    private readonly Rectangle[] sigBar = new Rectangle[5];
    private Rectangle? txLed;
    /// <summary>
    /// These hold the lamp counts last drawn. Starting at -1 differs from any computed count (0–5,
    /// or 0–1 for TX), so the first Tick paints every lamp.
    /// </summary>
    private int lastRf = -1, lastSig = -1, lastTx = -1;
    private double rfS, sigS;   // smoothed bar levels

    private Rectangle LedRect(double x, double y, double w, double h)
    {
        var r = new Rectangle
        {
            RadiusX = 2, RadiusY = 2, Stroke = Gfx.Br("#050505"), StrokeThickness = 1.2,
            Fill = Gfx.Br(GreenOff), IsHitTestVisible = false
        };
        return Pl(r, x, y, w, h);
    }

    private static void SetLed(Rectangle r, bool on, string onCol, string offCol)
    {
        r.Fill = Gfx.Br(on ? onCol : offCol);
        // The glow uses the lit colour and is removed when the lamp is off. Each call builds a new
        // brush and effect, which is why Tick calls this only when a count changes.
        r.Effect = on ? new DropShadowEffect { Color = Gfx.C(onCol), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.9 } : null;
    }

    private void Build()
    {
        // Chassis band: gunmetal, vertical gradient, drop shadow, 1.5px border.
        Pl(new Border
        {
            Background = Gfx.Vert("#1C1C1F", "#09090A"), CornerRadius = new CornerRadius(5),
            BorderBrush = Gfx.Br("#303034"), BorderThickness = new Thickness(1.5), IsHitTestVisible = false,
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 18, ShadowDepth = 6, Opacity = 0.7 }
        }, 138, 996, 1274, 230);

        // Inner metal collar + top trim.
        Pl(new Rectangle { Fill = Gfx.Br("#0A0A0B"), IsHitTestVisible = false }, 142, 1048, 1266, 172);
        Pl(new Rectangle { Fill = Gfx.Br("#3A3A3E"), IsHitTestVisible = false }, 142, 1046, 1266, 2);

        // Instrument pods on the metal.
        foreach (var (px, pw) in new[] { (150.0, 356.0), (992.0, 192.0), (1196.0, 206.0) })
            Pl(new Border { BorderBrush = Gfx.Br("#26262A"), BorderThickness = new Thickness(1.5), CornerRadius = new CornerRadius(3), IsHitTestVisible = false }, px, 1054, pw, 160);

        // ---- Meter row: RF, SIGNAL and TX ----
        Txt("RF", 188, 1005, 36, 15);
        Txt("W", 488, 1005, 30, 15);
        double[] rfX = { 238, 288, 338, 388, 438 };
        for (int i = 0; i < 5; i++)
        {
            rfBar[i] = LedRect(rfX[i], 1004, 42, 16);
            SetLed(rfBar[i], false, RedOn, RedOff);
            // Lamp i is labelled i+1 just below it. The +5 shift of the label centre is in design
            // units, which is 4 panel units.
            Txt((i + 1).ToString(), rfX[i] + 5, 1024, 20, 14);
        }
        Txt("SIGNAL", 594, 1004, 90, 15);
        Txt("dB", 900, 1004, 30, 13);
        double[] sigX = { 658, 707, 757, 806, 851 };
        string[] sigLbl = { "1", "3", "5", "9", "+20" };
        for (int i = 0; i < 5; i++)
        {
            sigBar[i] = LedRect(sigX[i], 1004, 38, 15);
            SetLed(sigBar[i], false, GreenOn, GreenOff);
            Txt(sigLbl[i], sigX[i] + 4, 1024, 40, 14);
        }
        Txt("TX", 1051, 1002, 30, 15);
        txLed = LedRect(1080, 1003, 44, 18);
        SetLed(txLed, false, GreenOn, GreenOff);

        // ---- Wordmark, model no., slides & knobs ----
        Label("ELBEX", X(1150), Y(996), 104, 24.8, "#F2F4F6", true, TextAlignment.Left, true, "Segoe UI");
        Txt("MASTER 34", 1337, 1004, 150, 22, "#F2F4F6");

        Txt("OFF", 190, 1082, 50, 15); Txt("ANL", 188, 1123, 50, 15); Txt("NB", 192, 1164, 50, 15);
        // The position index p goes straight to the controller. The three legends to the left, at
        // tops 1082, 1123 and 1164, mark the three positions.
        sSw1 = Pl(new ESlide { Positions = 3 }, 205, 1070, 60, 125);
        sSw1.PositionChanged += p => C.SetElbexSw1(p);

        Txt("AM", 292, 1082, 40, 15); Txt("FM", 297, 1123, 40, 15); Txt("SSB", 300, 1164, 46, 15);
        sMode = Pl(new ESlide { Positions = 3 }, 315, 1070, 60, 125);
        sMode.PositionChanged += p => C.SetElbexMode(p);

        Txt("USB", 408, 1082, 46, 15); Txt("LSB", 408, 1123, 46, 15); Txt("PA", 414, 1164, 40, 15);
        sSw3 = Pl(new ESlide { Positions = 3 }, 428, 1070, 60, 125);
        sSw3.PositionChanged += p => C.SetElbexSw3(p);

        Txt("OFF-VOL", 609, 1058, 110, 15);
        Txt("0", 556, 1170, 16, 11);
        kVol = KnobP(KnobKind.HamRing, 610, 1148, 104, v => C.Volume = v);

        Txt("RF-G  ⊙  SQL", 756, 1058, 150, 15);
        kRf = KnobP(KnobKind.HamRing, 757, 1148, 104, v => C.RfGain = v);
        // The squelch knob shares the RF ring's centre (757, 1148), and their sizes of 104 and 62
        // nest it inside the ring. MIC-G and CLAR below repeat this pattern.
        kSql = KnobP(KnobKind.HamKnob, 757, 1148, 62, v => C.Squelch = v);

        Txt("MIC-G  ⊙  CLAR", 902, 1058, 160, 15);
        kMic = KnobP(KnobKind.HamRing, 905, 1148, 104, v => C.MicGain = v);
        kClar = KnobP(KnobKind.HamKnob, 905, 1148, 62, v => C.ElbexClar = v);

        // ---- Channel display + knob ----
        Txt("CHANNEL", 1097, 1062, 120, 16, "#F2F4F6");
        Pl(new Border { Background = Gfx.Vert("#040A05", "#020503"), CornerRadius = new CornerRadius(3), BorderBrush = Gfx.Br("#202024"), BorderThickness = new Thickness(2), IsHitTestVisible = false }, 1000, 1090, 168, 94);
        disp = Pl(new SevenSegDisplay { SegColor = "#27E83A", GhostColor = "#27E83A", Skew = 4 }, 1014, 1100, 140, 74);
        disp.Effect = new DropShadowEffect { Color = Gfx.C("#27E83A"), BlurRadius = 9, ShadowDepth = 0, Opacity = 0.7 };
        // ChannelKnob does not go through KnobP, so its position passes through X and Y by hand
        // and its size is already scaled: 164 × 0.8 = 131.2.
        kCh = ChannelKnob(KnobKind.ChannelHam, X(1300), Y(1150), 131.2);
    }

    protected override void Refresh()
    {
        var s = C.S;
        disp!.On = C.Power; disp.Number = C.EffChannel;
        kVol!.Value = C.Volume; kRf!.Value = C.RfGain; kSql!.Value = C.Squelch;
        // Clarifier comes from the stored state s.ElbexClar, while the other knobs read controller
        // properties. The channel knob turns 9° per channel, so channel 10 sits at 90°.
        kMic!.Value = C.MicGain; kClar!.Value = s.ElbexClar; kCh!.Angle = C.Channel * 9;
        sSw1!.Position = s.ElbexSw1; sMode!.Position = s.ElbexMode; sSw3!.Position = s.ElbexSw3;
    }

    public override void Tick()
    {
        var e = C.Engine;
        // pa is true when the third slide is at index 2, the position labelled PA.
        bool on = C.Power, tx = on && C.Tx, pa = C.S.ElbexSw3 == 2;
        // This is exponential smoothing: each tick closes 45% of the gap to the target, so a jump
        // from 0 to 1 reads 0.45, then 0.6975, then about 0.83. While transmitting or powered off
        // the target is 0, so the bar decays.
        sigS += ((on && !tx ? e.RxLevel : 0f) - sigS) * 0.45;
        int rawS = 0;
        for (int i = 0; i < 5; i++) if (sigS > SigTh[i]) rawS = i + 1;
        if (rawS != lastSig) { lastSig = rawS; for (int i = 0; i < 5; i++) SetLed(sigBar[i], i < rawS, GreenOn, GreenOff); }

        // While transmitting outside PA, the RF target never drops below 0.35. With TxLevel 0 it
        // settles past the first two thresholds and shows two lamps, and TxLevel 1 lights all
        // five. In PA or on receive the target is zero.
        double rfTarget = tx && !pa ? 0.35 + 0.65 * e.TxLevel : 0.0;
        rfS += (rfTarget - rfS) * 0.45;
        int rawR = 0;
        for (int i = 0; i < 5; i++) if (rfS > RfTh[i]) rawR = i + 1;
        if (rawR != lastRf) { lastRf = rawR; for (int i = 0; i < 5; i++) SetLed(rfBar[i], i < rawR, RedOn, RedOff); }

        int rawT = tx ? 1 : 0;
        // The TX lamp is repainted only when the transmit state flips.
        if (rawT != lastTx) { lastTx = rawT; SetLed(txLed!, tx, GreenOn, GreenOff); }
    }
}
