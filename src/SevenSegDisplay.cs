using System;
using System.Windows;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>
/// Two-digit 7-segment board: anti-aliased rounded bars, ghost segments under the lit ones.
/// </summary>
public class SevenSegDisplay : FrameworkElement
{
    /// <summary>
    /// Bit masks per digit 0..9, bits as drawn below: 1 top, 2 upper right, 4 lower right, 8
    /// bottom, 16 lower left, 32 upper left, 64 middle. Example: 7 = 1+2+4, top and both right
    /// bars.
    /// </summary>
    internal static readonly int[] Masks = { 63, 6, 91, 79, 102, 109, 125, 7, 127, 111 };
    public string SegColor { get; set; } = "#33FF44";
    /// <summary>Optional second segment color: with it, the RIGHT (units) digit is lit COLOR2
    /// and the LEFT (tens) digit COLOR, without drawing two displays on top of each other.</summary>
    public string? SegColor2 { get; set; }
    /// <summary>Slant of the digits in degrees; a positive value leans the tops to the right.</summary>
    public double Skew { get; set; }

    private int _n;
    public int Number { get => _n; set { if (value != _n) { _n = value; InvalidateVisual(); } } }

    private bool _on = true;
    /// <summary>false = display OFF (all segments dark, only the ghosts remain).</summary>
    public bool On { get => _on; set { if (value != _on) { _on = value; InvalidateVisual(); } } }

    private double _dim = 1;
    /// <summary>Brightness 0..1 — scales the lit segments.</summary>
    public double Dim { get => _dim; set { if (Math.Abs(value - _dim) > 1e-9) { _dim = value; InvalidateVisual(); } } }

    /// <summary>Ghost-segment color (an unlit segment still glows a little); defaults to
    /// the lit color at low opacity.</summary>
    public string? GhostColor { get; set; }

    internal static void Seg(DrawingContext dc, Brush b, double cx, double cy, double len, double t, bool horiz)
    {
        // Six-point bar with pointed ends: len is tip to tip, t the thickness. Needs len >= t, or
        // the end points cross over.
        Point[] p = horiz
            ? new[] { new Point(cx - len / 2, cy), new Point(cx - len / 2 + t / 2, cy - t / 2),
                      new Point(cx + len / 2 - t / 2, cy - t / 2), new Point(cx + len / 2, cy),
                      new Point(cx + len / 2 - t / 2, cy + t / 2), new Point(cx - len / 2 + t / 2, cy + t / 2) }
            : new[] { new Point(cx, cy - len / 2), new Point(cx + t / 2, cy - len / 2 + t / 2),
                      new Point(cx + t / 2, cy + len / 2 - t / 2), new Point(cx, cy + len / 2),
                      new Point(cx - t / 2, cy + len / 2 - t / 2), new Point(cx - t / 2, cy - len / 2 + t / 2) };
        var sg = new StreamGeometry();
        // Filled, closed figure drawn with a null pen, so only the fill shows.
        using (var ctx = sg.Open()) { ctx.BeginFigure(p[0], true, true); ctx.PolyLineTo(new[] { p[1], p[2], p[3], p[4], p[5] }, true, false); }
        sg.Freeze();
        dc.DrawGeometry(b, null, sg);
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        if (w <= 0 || h <= 0) return;
        var col = Gfx.C(SegColor);
        // Dim becomes the alpha of the lit color. Example: Dim 0.5 gives 127, because the byte
        // cast truncates 127.5.
        var lit = new SolidColorBrush(Color.FromArgb((byte)(255 * Math.Clamp(_dim, 0, 1)), col.R, col.G, col.B));
        var col2 = SegColor2 != null ? Gfx.C(SegColor2) : col;
        var lit2 = new SolidColorBrush(Color.FromArgb((byte)(255 * Math.Clamp(_dim, 0, 1)), col2.R, col2.G, col2.B));
        var gc = GhostColor != null ? Gfx.C(GhostColor) : col;
        // An explicit GhostColor is drawn a little stronger than the default ghost taken from the
        // lit color.
        var ghost = new SolidColorBrush(Color.FromArgb(GhostColor != null ? (byte)46 : (byte)28, gc.R, gc.G, gc.B));
        // The angle is negated so a positive Skew leans the tops to the right, pivoting on the
        // center. It must be popped at the end.
        if (Skew != 0) dc.PushTransform(new SkewTransform(-Skew, 0, w / 2, h / 2));
        // Example for w=100: margins 5, gap 7, each digit 41.5 wide, bar thickness about 8.7.
        double mar = w * 0.05, gap = w * 0.07, dW = (w - 2 * mar - gap) / 2, t = dW * 0.21, yT = h * 0.07, yB = h * 0.93, yM = (yT + yB) / 2;
        // Out-of-range numbers are clamped. Negative shows 00 and 150 shows 99.
        int[] dg = { Math.Clamp(_n, 0, 99) / 10, Math.Clamp(_n, 0, 99) % 10 };  // left = tens, right = units
        for (int d = 0; d < 2; d++)
        {
            double left = mar + d * (dW + gap), right = left + dW, mx = (left + right) / 2;
            // Bar centers are inset by t/2 so the bars stay inside the digit box. Both lengths are
            // shortened so neighbouring bars don't touch.
            double yTop = yT + t / 2, yBot = yB - t / 2, yUp = yM - yTop - 0.15 * t, len = dW - 0.4 * t, x1 = left + t / 2, x2 = right - t / 2;
            int m = On ? Masks[dg[d]] : 0;  // OFF → all segments dark
            Brush P(int bit) => (m & bit) != 0 ? (d == 1 ? lit2 : lit) : ghost;
            Seg(dc, P(1), mx, yTop, len, t, true);
            Seg(dc, P(2), x2, (yTop + yM) / 2, yUp, t, false);
            Seg(dc, P(4), x2, (yM + yBot) / 2, yUp, t, false);
            Seg(dc, P(8), mx, yBot, len, t, true);
            Seg(dc, P(16), x1, (yM + yBot) / 2, yUp, t, false);
            Seg(dc, P(32), x1, (yTop + yM) / 2, yUp, t, false);
            Seg(dc, P(64), mx, yM, len, t, true);
        }
        if (Skew != 0) dc.Pop();
    }
}
