/*
 * Builds and animates a WPF front panel for a CB radio simulator. Build lays out the housing,
 * meter, seven-segment channel display, rocker switches and knobs once, and hooks each metal knob
 * to a setter on the shared controller C. Refresh pushes controller state into those controls:
 * power, effective channel, dimming, knob values, switch positions and the TX led. Tick eases the
 * meter needle toward a level read from the engine and drives the AWI led. The constructor runs
 * Build before Refresh, because Refresh writes to controls that Build creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

/// <summary>ALAN 48 – precision series. offset (-70,-260).</summary>
public sealed class AlanPanel : CbPanel
{
    /// <summary>
    /// Offset added by F and L to every coordinate they receive, so their layout numbers live in a
    /// design space shifted by (-70,-260); the housing at (80,270) lands at (10,10).
    /// </summary>
    private const double SX = -70, SY = -260;
    private double needle;
    /// <summary>
    /// Assigned in Build; null! only silences nullable warnings until then.
    /// </summary>
    private KnobControl kVol = null!, kSql = null!, kRf = null!, kMic = null!, kCh = null!;
    /// <summary>
    /// Index i matches C.S.SwAlan[i], which Refresh copies into Position.
    /// </summary>
    private readonly RockerSwitch[] sw = new RockerSwitch[4];
    private SMeterControl meter = null!;
    private SevenSegDisplay disp = null!;
    private Ellipse ledAwi = null!, ledTx = null!;

    public AlanPanel(CbController c) : base(c, 900, 250) { Build(); Refresh(); }

    /// <summary>
    /// Shifts by SX,SY and then hands off to the base Add, returning the same element so callers
    /// can keep a reference.
    /// </summary>
    private T F<T>(T el, double x, double y, double w = double.NaN, double h = double.NaN) where T : FrameworkElement
        => Add(el, x + SX, y + SY, w, h);

    private TextBlock L(string t, double x, double y, double w, double size, string col = "#E8EEF2",
        bool bold = true, TextAlignment al = TextAlignment.Center, bool italic = false)
        => Label(t, x + SX, y + SY, w, size, col, bold, al, italic);

    private void Build()
    {
        // ----- housing -----
        Border housing = new()
        {
            Background = Gfx.Lin(new(0, 0), new(0, 1),
                (0.00, "#9AA1A6"), (0.06, "#3A3D40"), (0.50, "#16181A"), (0.94, "#2A2C2E"), (1.00, "#8D9498")),
            CornerRadius = new(7),
            BorderBrush = Gfx.Br("#C9CED1"),
            BorderThickness = new(2.5),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 24, ShadowDepth = 8, Opacity = 0.8 },
        };
        F(housing, 80, 270, 840, 230);
        F(new Border { Background = Gfx.Horiz("#8B9296", "#D9DDDF"), CornerRadius = new CornerRadius(2),
            BorderBrush = Gfx.Br("#3A3D40"), BorderThickness = new Thickness(1) }, 918, 305, 12, 52);
        F(new Border { Background = Gfx.Horiz("#8B9296", "#D9DDDF"), CornerRadius = new CornerRadius(2),
            BorderBrush = Gfx.Br("#3A3D40"), BorderThickness = new Thickness(1) }, 918, 405, 12, 52);

        // ----- display face -----
        F(new Border
        {
            Background = Gfx.Vert("#27303B", "#0F1419"), CornerRadius = new(4),
            BorderBrush = Gfx.Br("#05080A"), BorderThickness = new(1.5),
        }, 90, 278, 820, 214);
        F(new Border { Background = Gfx.Br("#30FFFFFF") }, 94, 279, 812, 1); // top glint

        // ----- S/PO meter -----
        F(new Border
        {
            Background = Gfx.Vert("#56737E", "#2F434C"), CornerRadius = new(10),
            BorderBrush = Gfx.Br("#10181C"), BorderThickness = new(2),
        }, 100, 288, 420, 112);
        F(new Border { Background = Gfx.Br("#10181B"), CornerRadius = new(5) }, 106, 294, 208, 86);
        meter = F(new SMeterControl { Kind = MeterKind.Alan }, 110, 298, 200, 78);
        // meter glass
        Glass(40, 38, 200, 78);
        // AWI / TX labels + leds
        ledAwi = Led(260, 56);
        // Led, Glass, Rocker and Knob take already-shifted coordinates and bypass SX/SY, so y 94
        // here is design y 354, beside the TX label at 346.
        ledTx = Led(260, 94);
        L("AWI", 346, 308, 40, 12, "#EEF3F5", true, TextAlignment.Left);
        L("TX", 346, 346, 40, 12, "#EEF3F5", true, TextAlignment.Left);

        // ----- seven-segment channel display -----
        F(new Border
        {
            Background = Gfx.Vert("#020602", "#061006"), CornerRadius = new(3),
            BorderBrush = Gfx.Br("#0B1316"), BorderThickness = new(2),
        }, 385, 296, 128, 78);
        disp = F(new SevenSegDisplay { SegColor = "#33FF44" }, 390, 300, 118, 70);
        // Zero shadow depth turns the drop shadow into a green glow centred on the digits.
        disp.Effect = new DropShadowEffect { Color = Gfx.C("#33FF44"), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.7 };
        // Design position (387,298) sits inside the display border drawn at (385,296).
        Glass(317, 38, 124, 74, 3);

        // ----- brand -----
        TextBlock midland = new()
        {
            Text = "MIDLAND", FontSize = 17, FontWeight = FontWeights.Black,
            Foreground = Gfx.Lin(new(0, 0), new(0, 1), (0, "#F4F6F7"), (1, "#8E979C")),
            IsHitTestVisible = false,
        };
        F(midland, 110, 408);
        F(new TextBlock { Text = "|  ALAN48", FontSize = 17, FontWeight = FontWeights.SemiBold,
            Foreground = Gfx.Br("#C4CBCF"), IsHitTestVisible = false }, 205, 408);
        L("precision series", 700, 281, 200, 17, "#1E9BE6", true, TextAlignment.Right, italic: true);

        // ----- rockers -----
        string[] r1 = { "BRT", "ANL", "FIL", "CB" };
        string[] r2 = { "DIM", "OFF", "OUT", "PA" };
        for (int i = 0; i < 4; i++)
        {
            // Column centres fall at 600, 672, 744 and 816; each 76-wide label starts 20 left of
            // the centre.
            double cx = 600 + i * 72;
            L(r1[i], cx - 20, 301, 76, 12);
            // Only x needs a manual SX shift; y 60 is already shifted (design 320).
            sw[i] = Rocker(SwitchKind.Alan, 2, i, cx + SX, 60, 36, 58);
            L(r2[i], cx - 20, 382, 76, 12);
        }

        // ----- knob cap (decoration) -----
        F(new Ellipse { Fill = Gfx.Br("#30000000") }, 76, 431, 50, 50);
        Ellipse cap = new()
        {
            Fill = Gfx.Lin(new(0, 0), new(1, 1),
                (0, "#F6F6F6"), (0.5, "#8C9296"), (1, "#3A3E40")),
            Stroke = Gfx.Br("#111111"), StrokeThickness = 1.5,
        };
        F(cap, 78, 429, 46, 46);
        Ellipse inner = new()
        {
            Fill = Gfx.Rad((0, "#2A2A2A"), (1, "#050505")),
            Stroke = Gfx.Br("#5A5F62"), StrokeThickness = 1,
        };
        F(inner, 88, 439, 26, 26);
        // Five dots at 72° steps on a radius-7 circle around (101,452); the -2 centres each 4×4
        // dot, so d=0 lands at (99,443).
        for (int d = 0; d < 5; d++)
        {
            double ang = d * 72 * Math.PI / 180.0;
            Ellipse dot = new() { Fill = Gfx.Br("#9AA0A4") };
            F(dot, 101 + 7 * Math.Sin(ang) - 2, 452 - 7 * Math.Cos(ang) - 2, 4, 4);
        }

        // ----- metal knobs -----
        L("VOLUME", 180, 391, 90, 13);
        L("OFF", 170, 474, 40, 10, "#CFD6DA");
        // Each knob change writes straight to the controller; Refresh later reads the value back
        // into the knob.
        kVol = Knob(KnobKind.Metal, 155, 185, 64, v => C.Volume = v);
        kCh = ChannelKnob(KnobKind.ChannelAlan, 325, 175, 112, true);
        L("SQUELCH", 515, 391, 90, 13);
        kSql = Knob(KnobKind.Metal, 490, 185, 62, v => C.Squelch = v);
        L("RF GAIN", 627, 391, 90, 13);
        kRf = Knob(KnobKind.Metal, 602, 185, 62, v => C.RfGain = v);
        L("MIC GAIN", 745, 391, 90, 13);
        kMic = Knob(KnobKind.Metal, 720, 185, 62, v => C.MicGain = v);

        // top glass sheen
        F(new Border { Background = Gfx.Vert("#22FFFFFF", "#00FFFFFF"), CornerRadius = new(6),
            IsHitTestVisible = false }, 84, 273, 832, 40);
    }

    protected override void Refresh()
    {
        bool on = C.Power;
        disp.On = on;
        disp.Number = C.EffChannel;
        // Dimming scales the digits to 45% rather than blanking them.
        disp.Dim = C.Dim ? 0.45 : 1;
        meter.Lit = on;
        meter.Tx = C.Tx;

        kVol.Value = C.Volume;
        kSql.Value = C.Squelch;
        kRf.Value = C.RfGain;
        kMic.Value = C.MicGain;
        // Nine degrees per channel step, so channel 10 turns the knob 90°.
        kCh.Angle = C.Channel * 9.0;
        for (int i = 0; i < 4; i++) sw[i].Position = C.S.SwAlan[i];
        // Refresh updates only the TX led; Tick updates the AWI led.
        SetLed(ledTx, C.Tx, "#FF3B30");
    }

    public override void Tick()
    {
        var eng = C.Engine;
        // Power off pins the needle to 0; transmitting maps TxLevel 0..1 onto 0.55..0.9; receiving
        // uses RxLevel directly.
        double target = !C.Power ? 0.0 : C.Tx ? 0.55 + 0.35 * eng.TxLevel : eng.RxLevel;
        // Each tick closes 35% of the remaining gap: rising from 0 toward 1 gives 0.35, 0.5775,
        // 0.725.
        needle += (target - needle) * 0.35;
        meter.Level = needle;
        // AWI lights only when power, transmit and the SWR alarm are all true.
        SetLed(ledAwi, C.Power && C.Tx && C.S.SwrAlarm);
    }
}
