/*
 * Lays out the front panel of one CB radio model as a fixed set of WPF shapes, labels and controls
 * on a 930 by 360 CbPanel, and keeps those controls in step with the shared CbController. The
 * constructor builds the layout once and then calls Refresh, which copies power, channel, volume,
 * squelch, transmit state and switch positions into the controls. The volume and squelch knobs
 * write back to the controller through callbacks. Tick runs on its own and only moves the signal
 * meter, easing it toward the engine's receive or transmit level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

public sealed class ZodiacPanel : CbPanel
{
    /// <summary>
    /// F and L add this offset to every position, so the chrome body given at (50, 40) lands at
    /// (10, 10) on the panel.
    /// </summary>
    private const double SX = -40, SY = -30;
    /// <summary>
    /// Smoothed meter values that carry over from one Tick to the next and start at zero.
    /// </summary>
    private double needle, mod;

    /// <summary>
    /// These fields are set in Build. The null! initialisers only put off assignment, so nothing
    /// may read them before Build has run.
    /// </summary>
    private KnobControl kVol = null!, kSql = null!, kCh = null!;
    private readonly RockerSwitch[] sw = new RockerSwitch[2];
    private SMeterControl meter = null!;
    private SevenSegDisplay disp = null!;

    /// <summary>
    /// Build must run before Refresh, because Refresh reads every control that Build creates.
    /// </summary>
    public ZodiacPanel(CbController c) : base(c, 930, 360) { Build(); Refresh(); }

    private T F<T>(T el, double x, double y, double w = double.NaN, double h = double.NaN) where T : FrameworkElement => Add(el, x + SX, y + SY, w, h);
    private TextBlock L(string t, double x, double y, double w, double size, string col = "#EDEDED", bool bold = true, TextAlignment al = TextAlignment.Center, bool italic = false, string font = "Segoe UI") => Label(t, x + SX, y + SY, w, size, col, bold, al, italic, font);

    private void Build()
    {
        var chrome = new Border
        {
            Background = Gfx.Lin(new Point(0, 0), new Point(0, 1), (0, "#3A3A3A"), (0.05, "#222222"), (0.6, "#0B0B0B"), (1, "#050505")),
            CornerRadius = new CornerRadius(10), BorderBrush = Gfx.Br("#4A4A4A"), BorderThickness = new Thickness(2),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 26, ShadowDepth = 9, Opacity = 0.85 }
        };
        F(chrome, 50, 40, 900, 330);
        F(new Border { Background = Gfx.Vert("#30FFFFFF", "#00FFFFFF"), CornerRadius = new CornerRadius(8), IsHitTestVisible = false }, 54, 43, 892, 34);

        // Display panel
        F(new Border { Background = Gfx.Vert("#101010", "#030303"), CornerRadius = new CornerRadius(6), BorderBrush = Gfx.Br("#2A2A2A"), BorderThickness = new Thickness(2) }, 70, 58, 860, 156);
        meter = F(new SMeterControl { Kind = MeterKind.Zodiac }, 82, 68, 262, 104);

        (string l, string r)[] labels = { ("ANL", "CH9"), ("CB", "CH19"), ("PA", "OFF") };
        for (int i = 0; i < 3; i++)
        {
            // The three label rows are spread over an 84-unit band that starts at y 90, with 9
            // subtracted from each. For rows 0, 1 and 2 this gives y 95, 123 and 151.
            double yy = 90 + 84 * (i + 0.5) / 3.0 - 9;
            L(labels[i].l, 340, yy, 48, 13, "#EDEDED", true, TextAlignment.Right);
            L(labels[i].r, 436, yy, 50, 13, "#EDEDED", true, TextAlignment.Left);
        }
        // Rockers 0 and 1 are the ones Refresh drives from C.S.SwZod[0] and C.S.SwZod[1].
        sw[0] = Rocker(SwitchKind.Zodiac, 3, 0, 354, 60, 34, 84);
        sw[1] = Rocker(SwitchKind.Zodiac, 3, 1, 450, 60, 34, 84);
        L("CHANNEL", 560, 62, 170, 13, "#EDEDED");
        F(new Border { Background = Gfx.Br("#060206"), CornerRadius = new CornerRadius(3), BorderBrush = Gfx.Br("#1A1A1A"), BorderThickness = new Thickness(1.5) }, 565, 84, 160, 98);
        disp = F(new SevenSegDisplay { SegColor = "#FF2A8A", Skew = 9, Effect = new DropShadowEffect { Color = Gfx.C("#FF2A8A"), BlurRadius = 12, ShadowDepth = 0, Opacity = 0.8 } }, 570, 88, 150, 90);

        L("ZODIAC", 760, 66, 160, 30, "#F4F4F4", true, TextAlignment.Right, true, "Segoe UI Black");
        L("M5034", 760, 104, 160, 16, "#F4F4F4", true, TextAlignment.Right);
        F(new Rectangle { Fill = Gfx.Horiz("#00FFFFFF", "#F4F4F4"), Height = 2 }, 790, 100, 130);

        // Slant lamination
        F(new Polygon { Points = new PointCollection { new Point(0, 0), new Point(380, 0), new Point(250, 156), new Point(0, 156) }, Fill = Gfx.Horiz("#18FFFFFF", "#00FFFFFF"), IsHitTestVisible = false }, 72, 59);

        var hex = new Polygon { Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#E4E6E8"), (0.5, "#8C9296"), (1, "#3C4044")), Stroke = Gfx.Br("#111111"), StrokeThickness = 1.2 };
        // The six vertices sit at 30, 90, ..., 330 degrees on a radius of 33 around (34, 34), so
        // the hexagon fits its 68 by 68 box with a corner pointing straight up and another
        // straight down.
        for (int i = 0; i < 6; i++)
        {
            double a = (30 + 60 * i) * Math.PI / 180;
            hex.Points.Add(new Point(34 + 33 * Math.Cos(a), 34 + 33 * Math.Sin(a)));
        }
        F(hex, 90, 236, 68, 68);
        F(new Ellipse { Fill = Gfx.Rad((0, "#FFFFFF"), (0.6, "#9AA0A4"), (1, "#40454A")), Stroke = Gfx.Br("#111111"), StrokeThickness = 1.2 }, 98, 244, 52, 52);
        F(new Ellipse { Fill = Gfx.Br("#0A0A0A"), Stroke = Gfx.Br("#707070"), StrokeThickness = 1 }, 112, 258, 24, 24);
        F(new Ellipse { Fill = Gfx.Br("#C9B26A") }, 120, 266, 8, 8);

        F(new Border { Background = Gfx.Vert("#0D0D0D", "#161616"), CornerRadius = new CornerRadius(8), BorderBrush = Gfx.Br("#2C2C2C"), BorderThickness = new Thickness(1.5) }, 240, 208, 330, 140);
        L("VOLUME", 270, 214, 120, 13, "#EDEDED");
        kVol = Knob(KnobKind.Ribbed, 290, 242, 96, v => C.Volume = v, metalFrame: true);
        L("OFF", 262, 322, 40, 10, "#CFCFCF");
        L("MAX", 358, 322, 40, 10, "#CFCFCF");
        L("SQUELCH", 410, 214, 120, 13, "#EDEDED");
        kSql = Knob(KnobKind.Ribbed, 430, 242, 96, v => C.Squelch = v, metalFrame: true);
        L("MIN", 402, 322, 40, 10, "#CFCFCF");
        L("MAX", 498, 322, 40, 10, "#CFCFCF");

        kCh = ChannelKnob(KnobKind.ChannelZodiac, 775, 240, 140);
    }

    protected override void Refresh()
    {
        bool on = C.Power;
        disp.On = on; disp.Number = C.EffChannel;
        meter.Lit = on; meter.Tx = C.Tx;
        // The channel knob turns 9 degrees per channel, so channel 20 sits at 180 degrees. The
        // knob follows C.Channel, while the display shows C.EffChannel.
        kVol.Value = C.Volume; kSql.Value = C.Squelch; kCh.Angle = C.Channel * 9.0;
        for (int i = 0; i < 2; i++) sw[i].Position = C.S.SwZod[i];
    }

    public override void Tick()
    {
        var e = C.Engine;
        // Each tick the needle moves 40% of the remaining gap. Going from 0 toward a level of 1 it
        // reads 0.4, 0.64 and then 0.784. It falls back toward 0 while the radio is off or
        // transmitting.
        needle += ((C.Power && !C.Tx ? e.RxLevel : 0f) - needle) * 0.4;
        // The modulation reading closes half of its gap each tick, heads toward TxLevel only while
        // transmitting, and otherwise decays to 0.
        mod += ((C.Tx ? e.TxLevel : 0f) - mod) * 0.5;
        meter.Level = needle; meter.Mod = mod;
    }
}
