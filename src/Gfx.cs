/*
 * Turns hex colour strings into colours and frozen brushes, and draws a single line of text at a
 * chosen alignment.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace CbSimulator;

public static class Gfx
{
    /// <summary>
    /// Accepts any string WPF's ColorConverter parses, including #RRGGBB and #AARRGGBB, and throws
    /// on a string it cannot parse.
    /// </summary>
    public static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    public static SolidColorBrush Br(string hex)
    {
        var b = new SolidColorBrush(C(hex));
        // Freezing makes the brush immutable and shareable across threads, and any later attempt
        // to change it throws.
        b.Freeze();
        return b;
    }

    public static LinearGradientBrush Lin(Point s, Point e, params (double Pos, string Color)[] st)
    {
        // Start and end points are relative to the filled element's bounds, so Vert runs from top
        // edge to bottom edge at any size.
        var b = new LinearGradientBrush { StartPoint = s, EndPoint = e };
        foreach (var (p, col) in st) b.GradientStops.Add(new GradientStop(C(col), p));
        b.Freeze();
        return b;
    }

    public static LinearGradientBrush Vert(string top, string bottom) => Lin(new Point(0, 0), new Point(0, 1), (0, top), (1, bottom));
    public static LinearGradientBrush Horiz(string left, string right) => Lin(new Point(0, 0), new Point(1, 0), (0, left), (1, right));

    /// Off-centre radial gradient.
    public static RadialGradientBrush Rad(params (double Pos, string Color)[] st)
    {
        // The highlight origin sits up and left of centre. A 0.62 radius reaches past the edge
        // midpoints (0.5), so the last stop's colour fills only the corners.
        var b = new RadialGradientBrush { GradientOrigin = new Point(0.38, 0.30), Center = new Point(0.5, 0.5), RadiusX = 0.62, RadiusY = 0.62 };
        foreach (var (p, col) in st) b.GradientStops.Add(new GradientStop(C(col), p));
        b.Freeze();
        return b;
    }

    /// align: 0 left, 1 center, 2 right, anchored at (x, y) with y = top of the text run.
    public static void Text(DrawingContext dc, Visual v, string s, double x, double y, double size,
        Brush b, int align = 0, bool bold = false, bool italic = false, string font = "Segoe UI")
    {
        var tf = new Typeface(new FontFamily(font), italic ? FontStyles.Italic : FontStyles.Normal,
            bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var ft = new FormattedText(s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, tf,
            size, b, VisualTreeHelper.GetDpi(v).PixelsPerDip);
        // Any align other than 0 or 1 right-aligns. For example, centring a 40-wide run at x 100
        // starts drawing at 80.
        double tx = align == 0 ? x : align == 1 ? x - ft.Width / 2 : x - ft.Width;
        dc.DrawText(ft, new Point(tx, y));
    }
}
