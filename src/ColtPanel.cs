/*
 * Builds and drives a CB radio front panel. The constructor runs Build once to lay out the
 * artwork, meters, display, LEDs, slide switches and knobs through the base helpers (Add, Label,
 * Knob, Led), then runs Refresh. Knob and switch callbacks write into the controller C. Refresh
 * reads C and its state object S back into the knobs, switches and LEDs. Tick separately computes
 * target meter levels from power, transmit state, calibration and two switch positions, and eases
 * the needles toward them. All geometry in Build is relative to the OX/OY offset, which F, L, CK
 * and CS add.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace CbSimulator;

/// <summary>
/// Colt Excalibur SSB front panel (1100×390).
/// </summary>
public sealed class ColtPanel : CbPanel
{
    /// <summary>
    /// Every placement helper below adds these, so the numbers in Build are relative to the body's
    /// top-left corner, and changing them moves the whole panel.
    /// </summary>
    const double OX = 25, OY = 20;   // placement offset of the panel body

    /// <summary>
    /// The null! fields are assigned in Build, so the constructor must call Build before Refresh,
    /// which dereferences them.
    /// </summary>
    SMeterControl mSig = null!, mSwr = null!;
    SevenSegDisplay disp = null!;
    KnobControl kCal = null!, kTune = null!, kRf = null!, kMic = null!, kCh = null!,
                kMode = null!, kAnt = null!, kBand = null!, kSql = null!, kAf = null!, kClar = null!;
    Ellipse ledPwr = null!;
    Rectangle ledOnAir = null!, ledRx = null!;
    /// <summary>
    /// The index is the mode value that Refresh compares with s.ColtMode, not the on-panel order:
    /// FM sits top right while LSB, AM and USB form the bottom row.
    /// </summary>
    readonly Rectangle[] ledMode = new Rectangle[4];   // LSB AM USB FM  → colt mode 0..3
    /// <summary>
    /// Index i is sent to C.SetColtSw as idx and read back through s.SwColt[i]; Tick reads indices
    /// 4 (RF POW) and 5 (SWR/CALIB).
    /// </summary>
    readonly SlideSwitch[] sw = new SlideSwitch[6];

    public ColtPanel(CbController c) : base(c, 1100, 390)
    {
        // Build creates every control before Refresh pushes the current controller state into
        // them.
        Build();
        Refresh();
    }

    // placement shifted by OX/OY
    T F<T>(T el, double x, double y, double w = double.NaN, double h = double.NaN) where T : FrameworkElement
        => Add(el, x + OX, y + OY, w, h);

    /// <summary>
    /// Centres a label of width w on cx: its left edge is cx - w/2 + OX, so cx 570 with w 40 gives
    /// 575.
    /// </summary>
    TextBlock L(string t, double cx, double top, double w, double size = 8.5,
                string col = "#1C1C1C", bool bold = false)
        => Label(t, cx - w / 2 + OX, top + OY, w, size, col, bold,
                 TextAlignment.Center, false, "Segoe UI Semibold");

    /// <summary>Places scale labels on a circle of radius r around the knob centre.</summary>
    void Scale(double kx, double ky, double r, string[] t, double start, double step,
               double size = 7.5, double w = 16)
    {
        // Angles are in degrees, measured clockwise from straight up (x = kx + r·sin, y = ky -
        // r·cos). The label is lifted by 0.8·size so its text sits near the point rather than
        // below it.
        for (int i = 0; i < t.Length; i++)
        {
            double a = (start + i * step) * Math.PI / 180.0;
            L(t[i], kx + r * Math.Sin(a), ky - r * Math.Cos(a) - size * 0.8, w, size, "#1C1C1C");
        }
    }

    /// <summary>
    /// Continuous knob: AngMin/AngMax bound its sweep, and its value goes straight to the callback.
    /// </summary>
    KnobControl CK(double cx, double cy, double size, double amin, double amax, Action<double> f)
    {
        var k = Knob(KnobKind.ColtKnob, cx + OX, cy + OY, size, f);
        k.AngMin = amin; k.AngMax = amax;
        return k;
    }

    /// <summary>
    /// Stepped knob: the callback receives an integer index rather than the raw value.
    /// </summary>
    KnobControl CS(double cx, double cy, double size, int steps,
                   double start, double deg, Action<int> f)
    {
        var k = Knob(KnobKind.ColtKnob, cx + OX, cy + OY, size, null);
        k.Steps = steps; k.StepStart = start; k.StepDeg = deg;
        // Rounds v·(steps-1) to an index, so a 4-step knob at v = 0.667 yields round(2.0) = 2.
        // Refresh applies the inverse, index/(steps-1).
        k.ValueChanged += v => f((int)Math.Round(v * (steps - 1)));
        return k;
    }

    SlideSwitch SS(int idx, double cx, SlideKind kind)
    {
        // Every switch shares top 162 and a 30×48 box centred on cx.
        var s = F(new SlideSwitch { Kind = kind }, cx - 15, 162, 30, 48);
        s.Changed += p => C.SetColtSw(idx, p);
        return s;
    }

    Rectangle RLed(double cx, double cy)
    {
        var r = new Rectangle
        {
            Stroke = Gfx.Br("#050505"), StrokeThickness = 1,
            RadiusX = 1.5, RadiusY = 1.5, Fill = Gfx.Br("#3A1008"),
            IsHitTestVisible = false
        };
        // A 26×12 lamp centred on (cx, cy).
        return F(r, cx - 13, cy - 6, 26, 12);
    }

    /// <summary>Glossy gradient and glow when lit.</summary>
    static void SetRLed(Rectangle r, bool on, string onCol, string offCol)
    {
        // The key caches the last look in Tag. The off key gets "off" appended, so it cannot equal
        // an on key for the same colour. Matching keys return early and skip rebuilding brushes
        // and effects on each Refresh; the first call always paints, because Tag starts unset.
        string key = on ? onCol : offCol + "off";
        if (r.Tag is string t && t == key) return;
        r.Tag = key;
        r.Fill = on
            ? Gfx.Lin(new Point(0, 0), new Point(0, 1),
                (0, "#FFFFFF"), (0.35, onCol), (1, onCol))
            : Gfx.Br(offCol);
        // The glow exists only while lit; clearing Effect removes it.
        r.Effect = on ? new DropShadowEffect
        {
            Color = Gfx.C(onCol), BlurRadius = 9, ShadowDepth = 0, Opacity = .9
        } : null;
    }

    void Build()
    {
        // outer alloy body with side end-caps
        var body = new Border
        {
            Background = Gfx.Lin(new Point(0, 0), new Point(1, 0),
                (0, "#CFD0D2"), (.5, "#E9EAEB"), (1, "#CBCCCE")),
            CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#8D8E90"), BorderThickness = new Thickness(1.5),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 26, ShadowDepth = 10, Opacity = .75 }
        };
        // The brushed overlay covers the same rectangle and is not hit-testable, so input still
        // reaches the controls beneath it.
        F(body, 0, 0, 1048, 340);
        F(new Border { Background = BrushedBrush(), CornerRadius = new CornerRadius(3), IsHitTestVisible = false },
          0, 0, 1048, 340);
        F(new Rectangle { Fill = Gfx.Br("#8E8F91"), IsHitTestVisible = false }, 60, 2, 1.2, 336);
        F(new Rectangle { Fill = Gfx.Br("#9A9B9D"), IsHitTestVisible = false }, 970, 2, 1.2, 336);
        // Left and right end-caps: only the outer side and top/bottom borders are drawn, rounded
        // on the outside corners.
        F(new Border
        {
            BorderBrush = Gfx.Lin(new Point(0, 0), new Point(1, 0), (0, "#56625F"), (1, "#2A3331")),
            BorderThickness = new Thickness(13, 11, 0, 11), CornerRadius = new CornerRadius(26, 0, 0, 26), IsHitTestVisible = false,
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 8, ShadowDepth = 3, Opacity = .6 }
        }, 2, 24, 66, 282);
        F(new Border
        {
            BorderBrush = Gfx.Lin(new Point(0, 0), new Point(1, 0), (0, "#C8CDD0"), (1, "#707880")),
            BorderThickness = new Thickness(0, 11, 13, 11), CornerRadius = new CornerRadius(0, 26, 26, 0), IsHitTestVisible = false,
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 8, ShadowDepth = 3, Opacity = .6 }
        }, 972, 24, 66, 284);

        // casing wordmark
        var word = new TextBlock { FontSize = 23, Foreground = Gfx.Br("#1B2A5E"), IsHitTestVisible = false,
            FontFamily = new FontFamily("Segoe UI") };
        // The wordmark is one TextBlock made of three runs with separate weights and styles.
        word.Inlines.Add(new Run("Colt") { FontWeight = FontWeights.Black });
        word.Inlines.Add(new Run(" Excalibur") { FontStyle = FontStyles.Italic, FontWeight = FontWeights.Medium });
        word.Inlines.Add(new Run("SSB") { FontWeight = FontWeights.Black });
        F(word, 160, 4);

        // display window + bezel
        F(new Border
        {
            Background = Gfx.Vert("#1A1A1A", "#050505"), CornerRadius = new CornerRadius(3),
            BorderBrush = Gfx.Br("#2A2A2A"), BorderThickness = new Thickness(1.5)
        }, 151, 38, 534, 106);

        mSig = F(new SMeterControl { Kind = MeterKind.ColtSignal }, 176 + 2, 58 + 1, 104, 64);
        mSwr = F(new SMeterControl { Kind = MeterKind.ColtSwr }, 302, 58 + 1, 105, 64);
        F(new Border
        {
            Background = Gfx.Vert("#1E0606", "#080202"), CornerRadius = new CornerRadius(2),
            BorderBrush = Gfx.Br("#150404"), BorderThickness = new Thickness(1.5)
        }, 443 - 6, 58 + 1, 101, 65);
        // The display sits inside the dark red window drawn just before it; the red drop shadow
        // acts as a glow.
        disp = F(new SevenSegDisplay { SegColor = "#FF2A1A", GhostColor = "#6A0A06", Skew = 6 },
                 443, 63, 90, 57);
        disp.Effect = new DropShadowEffect
        {
            Color = Gfx.C("#FF2A1A"), BlurRadius = 9, ShadowDepth = 0, Opacity = .7
        };

        // gloss pass over the window
        Glass(176, 58, 534, 106);

        // ON AIR / RECEIVE / FM row  (colt mode index: FM=3, LSB=0, AM=1, USB=2)
        ledOnAir = RLed(570, 67);
        ledRx = RLed(606, 67);
        ledMode[3] = RLed(644, 67);     // FM   = mode 3
        ledMode[0] = RLed(570, 115);    // LSB  = mode 0
        ledMode[1] = RLed(606, 115);    // AM   = mode 1
        ledMode[2] = RLed(644, 115);    // USB  = mode 2
        L("ON AIR", 570, 73, 40, 7, "#E8E8E8");
        L("RECEIVE", 606, 73, 44, 7, "#E8E8E8");
        L("FM", 644, 73, 30, 7, "#E8E8E8");
        L("LSB", 570, 98, 30, 7, "#E8E8E8");
        L("AM", 606, 98, 30, 7, "#E8E8E8");
        L("USB", 644, 98, 30, 7, "#E8E8E8");

        // The power lamp is a round base-class LED driven by SetLed, not SetRLed.
        ledPwr = Led(147, 118, 10);

        // jack-hole matrix
        for (int r = 0; r < 5; r++)
            for (int i = 0; i < 6; i++)
            {
                // A 5×6 grid of decorative holes, spaced 33.1 by 32.7, each 24 px wide and centred
                // on (jx, jy).
                double jx = 736 + i * 33.1, jy = 55 + r * 32.7;
                var j = new Ellipse
                {
                    Fill = Gfx.Lin(new Point(0, 0), new Point(0, 1),
                                 (0, "#0A0A0A"), (.7, "#1E1E1E"), (1, "#4A4A4A")),
                    Stroke = Gfx.Br("#7E7F81"), StrokeThickness = 1.3, IsHitTestVisible = false
                };
                F(j, jx - 12, jy - 12, 24, 24);
            }

        // ---- switches -------------------------------------------------
        string[] labs = { "POWER", "NB", "ANL", "CB", "RF POW", "SWR" };
        string[] vts = { "OFF", "OFF", "OFF", "PA", "LOW", "CALIB" };
        double[] swx = { 124, 194, 236, 278, 319, 363 };
        // Switches 1 and 2 (NB, ANL) are the pull type, and their lower labels are shifted 6 px
        // right.
        for (int i = 0; i < 6; i++)
        {
            L(labs[i], swx[i], 147, 50);
            L(vts[i], swx[i] + (i == 1 || i == 2 ? 6 : 0), 212, 44);
            sw[i] = SS(i, swx[i], i == 1 || i == 2 ? SlideKind.PanelPull : SlideKind.Slide);
        }

        // microphone
        L("MICROPHONE", 125, 222, 80);
        var mic = new Ellipse
        {
            Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1),
                         (0, "#F0F0F0"), (.5, "#8C9296"), (1, "#3A3E40")),
            Stroke = Gfx.Br("#111111"), StrokeThickness = 1.3, IsHitTestVisible = false
        };
        F(mic, 103, 238, 46, 46);
        var micIn = new Ellipse
        {
            Fill = Gfx.Rad((0, "#1A1A1A"), (1, "#000000")), Stroke = Gfx.Br("#4A4A4A"), IsHitTestVisible = false
        };
        F(micIn, 111, 246, 30, 30);
        // Four grille dots, each 5 px wide and centred on the listed points.
        double[,] dots = { { 120, 253 }, { 132, 253 }, { 120, 269 }, { 132, 269 } };
        for (int i = 0; i < 4; i++)
        {
            var d = new Ellipse
            {
                Fill = Gfx.Br("#B8B8B8"), IsHitTestVisible = false
            };
            F(d, dots[i, 0] - 2.5, dots[i, 1] - 2.5, 5, 5);
        }

        // ---- knobs ------------------------------------------------------
        L("CALIBRATE", 195, 224, 80);
        L("TUNE", 268, 224, 60);
        L("RF GAIN", 342, 224, 70);
        L("MIC GAIN", 416, 224, 70);

        var sCal = new[] { "3", "4", "5", "6", "7", "8", "9", "10" };
        // Eight labels at -37 + i·24 end at 131°, matching the knob's AngMax.
        Scale(189, 272, 33, sCal, -37, 24);
        kCal = CK(189, 272, 46, -37, 131, v => C.ColtCal = v);

        // The TUNE scale ends at -55 + 7·29 = 148°, its AngMax.
        Scale(264, 272, 33, new[] { "2", "1", "0", "1", "2", "3", "4", "+5" }, -55, 29);
        kTune = CK(264, 272, 46, -55, 148, v => C.ColtTune = v);

        var sRf = new[] { "2", "3", "4", "5", "6", "7", "8", "9", "10" };
        Scale(340, 272, 33, sRf, -83, 28);
        kRf = CK(340, 272, 46, -83, 143, v => C.RfGain = v);
        Scale(414, 272, 33, sRf, -83, 28);
        kMic = CK(414, 272, 46, -83, 143, v => C.MicGain = v);

        // channel selector (clicky wheel, coloured cap)
        L("CHANNEL", 485, 146, 90);
        // The channel wheel has no callback here; Refresh sets its Angle from C.Channel.
        kCh = ChannelKnob(KnobKind.ChannelColt, 509, 222, 92);

        // MODE selector
        L("MODE", 591, 146, 60);
        Scale(590, 200, 41, new[] { "LSB", "AM", "USB", "FM" }, -45, 30, 8, 28);
        // Four positions at -45, -15, 15 and 45° line up with the LSB/AM/USB/FM labels.
        kMode = CS(590, 200, 46, 4, -45, 30, i => C.ColtMode = i);

        L("ANTENNA", 667, 146, 70);
        Scale(669, 201, 38, new[] { "A", "B" }, -20, 40, 8, 16);
        // Two positions, A at -20° and B at +20°.
        kAnt = CS(669, 201, 46, 2, -20, 40, i => C.ColtAnt = i);

        // BAND
        L("BAND", 591, 227, 60);

        L("SQUELCH", 667, 227, 70);
        L("AF GAIN", 744, 227, 70);
        L("CLARIFIER", 821, 227, 80);
        L("PHONE", 900, 227, 50);

        Scale(590, 277, 36, new[] { "A", "B", "C", "D" }, -42, 28);
        // Band positions A–D fall at -42, -14, 14 and 42°.
        kBand = CS(590, 277, 46, 4, -42, 28, i => C.ColtBand = i);

        var sVol = new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        // Ten labels from -142° in 28° steps end at 110°, the AngMax shared by squelch and AF
        // gain.
        Scale(668, 279, 36, sVol, -142, 28);
        kSql = CK(668, 279, 46, -142, 110, v => C.Squelch = v);

        Scale(745, 278, 36, sVol, -142, 28);
        kAf = CK(745, 278, 46, -142, 110, v => C.Volume = v);

        // Eleven labels from -135° in 27° steps end at +135°, spanning the knob's full symmetric
        // sweep.
        Scale(824, 277, 36, new[] { "–5", "4", "3", "2", "1", "0", "1", "2", "3", "4", "+5" },
              -135, 27);
        kClar = CK(824, 277, 46, -135, 135, v => C.ColtClar = v);

        // phone jack (the remaining knob-row cell)
        var phn = new Ellipse
        {
            Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#9A9A9A"), (1, "#3A3A3A")),
            Stroke = Gfx.Br("#1A1A1A"), IsHitTestVisible = false
        };
        F(phn, 888, 262, 24, 24);
        var phi = new Ellipse
        {
            Fill = Gfx.Rad((0, "#1A1A1A"), (1, "#000000")), IsHitTestVisible = false
        };
        F(phi, 893, 267, 14, 14);
    }

    protected override void Refresh()
    {
        var s = C.S;
        bool on = C.Power;

        // The display shows EffChannel, while the wheel angle below uses Channel.
        disp.On = on; disp.Number = C.EffChannel;
        mSig.Lit = on; mSwr.Lit = on;
        SetLed(ledPwr, on, "#FF2A2A");

        kCal.Value = s.ColtCal;
        kTune.Value = s.ColtTune;
        kRf.Value = C.RfGain;
        kMic.Value = C.MicGain;
        kSql.Value = C.Squelch;
        kAf.Value = C.Volume;
        kClar.Value = s.ColtClar;
        // Divides by 3 to map indices 0..3 back onto the stepped knob's value: ColtMode 2 gives
        // 0.667, which CS rounds back to 2.
        kBand.Value = s.ColtBand / 3.0;
        kMode.Value = s.ColtMode / 3.0;
        // With two steps, steps-1 is 1, so the index 0/1 is used as the value directly.
        kAnt.Value = s.ColtAnt;
        // Nine degrees per channel.
        kCh.Angle = C.Channel * 9;

        for (int i = 0; i < 6; i++) sw[i].Position = s.SwColt[i];

        // status LEDs.
        SetRLed(ledOnAir, on && C.Tx, "#FF2A20", "#3A0C08");
        SetRLed(ledRx, on && !C.Tx, "#25D14A", "#0C3216");
        // When powered, the lamp whose index equals ColtMode lights, and the rest show the dim off
        // colour.
        for (int i = 0; i < 4; i++)
            SetRLed(ledMode[i], on && s.ColtMode == i, ModeOn[i], "#3A3A10");
    }

    /// <summary>
    /// On-colours indexed by mode value; FM's is slightly different.
    /// </summary>
    static readonly string[] ModeOn = { "#FFA020", "#FFA020", "#FFA020", "#FFB020" };

    /// <summary>
    /// Smoothed needle positions that carry over between ticks.
    /// </summary>
    double nSig, nSwr;

    public override void Tick()
    {
        var eng = C.Engine;
        var s = C.S;
        // With power off, both targets stay 0 and the needles decay toward rest.
        double sig = 0, swr = 0;
        if (C.Power)
        {
            if (C.Tx)
            {
                // Colt meter during TX = relative output power;
                // during RX = audio strength
                sig = 0.30 + 0.6 * eng.TxLevel;
                // Calibration sets the full-scale reading: ColtCal 0.5 gives pow 0.65.
                double pow = 0.35 + 0.6 * s.ColtCal;
                // When switch 5 is at position 1, the second meter shows pow itself. Otherwise it
                // shows a fraction: 0.85·pow with SwrAlarm set, else 0.20·pow (0.13 for pow 0.65).
                swr = s.SwColt[5] == 1 ? pow : pow * (s.SwrAlarm ? 0.85 : 0.20);
                // Switch 4 at position 1 scales the reading by 0.6.
                if (s.SwColt[4] == 1) swr *= 0.6;   // LOW power pull
            }
            else
                sig = eng.RxLevel;
        }
        // Each tick covers 35% of the remaining gap: from 0 toward a target of 1, the needle reads
        // 0.35, then 0.5775.
        nSig += (sig - nSig) * 0.35; nSwr += (swr - nSwr) * 0.35;
        mSig.Level = nSig; mSwr.Level = nSwr;
    }
}
