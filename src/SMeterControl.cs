/*
 * Draws a needle or bar-graph signal meter in one of several fixed styles, chosen by Kind,
 * entirely in OnRender using vector drawing calls and the Gfx helpers for brushes and text.
 * Callers set Level, Mod, Tx, Lit and Backlight. Each setter stores the value and requests a
 * repaint only when it really changes. OnRender then picks one Render method, which draws the
 * face, scales and labels, and finally the pointer from the clamped Level. Lit dims or brightens
 * each style, and Mod and Tx are used only by the bar-graph fallback style.
 */
using System.Windows;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>High-quality vector S-meter rendering. Level is 0..1 for the pointer.</summary>
public class SMeterControl : FrameworkElement
{
    /// <summary>
    /// Pointer position in 0..1. Every renderer clamps it before use, so values outside that range
    /// pin the pointer at an end of the scale.
    /// </summary>
    private double _level;
    /// <summary>
    /// Modulation level in 0..1, shown only by RenderZodiac's lower ladder while transmitting.
    /// </summary>
    private double _mod;
    private bool _tx;
    /// <summary>
    /// Setting Kind does not call InvalidateVisual, so a new style appears only at the next repaint
    /// caused by something else.
    /// </summary>
    public MeterKind Kind { get; set; }
    /// <summary>
    /// Changes of 0.002 or less are ignored entirely, not just left undrawn. Many tiny steps
    /// therefore leave the stored value unchanged, which keeps frequent updates from forcing a
    /// repaint for an invisible movement.
    /// </summary>
    public double Level { get => _level; set { if (Math.Abs(value - _level) > 0.002) { _level = value; InvalidateVisual(); } } }
    public double Mod { get => _mod; set { if (Math.Abs(value - _mod) > 0.002) { _mod = value; InvalidateVisual(); } } }
    private bool _lit = true;
    public bool Lit { get => _lit; set { if (value != _lit) { _lit = value; InvalidateVisual(); } } }
    public bool Tx { get => _tx; set { if (value != _tx) { _tx = value; InvalidateVisual(); } } }
    /// <summary>
    /// Backlight brightness, read only by RenderGalaxy, where it is clamped to 0..1.
    /// </summary>
    private double _bl = 1.0;
    /// <summary>
    /// Uses a coarser 0.004 dead band than Level and Mod, for the same reason of skipping repaints
    /// that would not be visible.
    /// </summary>
    public double Backlight { get => _bl; set { if (Math.Abs(value - _bl) > 0.004) { _bl = value; InvalidateVisual(); } } }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        // Before layout or when collapsed, the size is zero and nothing is drawn.
        if (w <= 0 || h <= 0) return;
        // Any Kind not tested here, including Zodiac itself, falls through to RenderZodiac.
        if (Kind == MeterKind.Alan) RenderAlan(dc, w, h);
        else if (Kind == MeterKind.Galaxy) RenderGalaxy(dc, w, h);
        else if (Kind == MeterKind.HyGain) RenderHy(dc, w, h);
        else if (Kind == MeterKind.Magnum) RenderMagnum(dc, w, h);
        else if (Kind == MeterKind.Ham) RenderHam(dc, w, h);
        else if (Kind == MeterKind.ColtSignal || Kind == MeterKind.ColtSwr) RenderColt(dc, w, h, Kind == MeterKind.ColtSwr);
        else RenderZodiac(dc, w, h);
    }

    private void RenderAlan(DrawingContext dc, double w, double h)
    {
        // Unlit, the face is a flat dark olive instead of the bright radial gradient. The scale
        // ink stays the same colour either way.
        Brush face = _lit
            ? Gfx.Rad(new (double, string)[] { (0, "#F6F9A8"), (0.6, "#C9D63A"), (1, "#7C8A1C") })
            : Gfx.Br("#4D5420");
        dc.DrawRoundedRectangle(face, new Pen(Gfx.Br("#1B2428"), 2), new Rect(0, 0, w, h), 4, 4);

        var ink = Gfx.Br("#1E2200");
        var scalePen = new Pen(ink, 1);
        // The scale spans 7% to 95% of the width. Tick fractions and the pointer are mapped into
        // this span.
        double left = w * 0.07, right = w * 0.95;
        double fs = h * 0.13;
        Gfx.Text(dc, this, "SIGNAL", w / 2, h * 0.02, fs, ink);

        string[] sTop = { "1", "3", "5", "7", "9+30" };
        // Tick fractions are spaced unevenly to match the printed scale, while the pointer moves
        // linearly with Level. A label therefore lines up with the pointer only at its own
        // fraction.
        double[] xTop = { 0.0, 0.24, 0.46, 0.66, 0.88 };
        double yTop = h * 0.40;
        dc.DrawLine(scalePen, new Point(left, yTop), new Point(right, yTop));
        for (int i = 0; i < sTop.Length; i++)
        {
            double x = left + xTop[i] * (right - left);
            dc.DrawLine(scalePen, new Point(x, yTop - 3), new Point(x, yTop + 3));
            Gfx.Text(dc, this, sTop[i], x, h * 0.18, fs, ink);
        }
        // The second scale is drawn and labelled in the same way, with its labels placed above its
        // line.
        string[] dbs = { "0", "2", "3", "5", "10" };
        double[] xDb = { 0.0, 0.30, 0.52, 0.75, 1.0 };
        double yDb = h * 0.70;
        dc.DrawLine(scalePen, new Point(left, yDb), new Point(right, yDb));
        for (int i = 0; i < dbs.Length; i++)
        {
            double x = left + xDb[i] * (right - left);
            dc.DrawLine(scalePen, new Point(x, yDb - 3), new Point(x, yDb + 3));
            Gfx.Text(dc, this, dbs[i], x, h * 0.47, fs, ink);
        }
        Gfx.Text(dc, this, "POWER", w / 2, h * 0.77, fs, ink);

        // Pointer sweeping across the lower dB scale.
        dc.PushClip(new RectangleGeometry(new Rect(2, 2, w - 4, h - 4)));
        // xt is where the pointer crosses the top edge. The pivot sits far below the face at (w/2,
        // 3h), so the needle leans like a real meter needle instead of staying vertical.
        double xt = left + Math.Clamp(_level, 0, 1) * (right - left);
        double px = w * 0.5, py = h * 3.0;
        // X(y) interpolates along the line from the pivot to (xt, 0). With h=40 and y=h, the
        // factor is (40-120)/(-120) = 2/3. For w=300 and Level=1, xt=285, so the bottom end lies
        // at 150 + 135*2/3 = 240.
        double X(double y) => px + (xt - px) * ((y - py) / (0 - py));
        dc.DrawLine(new Pen(Gfx.Br("#D41E1E"), 1.7), new Point(X(h), h), new Point(X(0), 0));
        dc.Pop();
        // The glare highlight is drawn after the clip is popped, so it lies over the top 45% of
        // the face, pointer included.
        dc.DrawRoundedRectangle(Gfx.Vert("#38FFFFFF", "#00FFFFFF"), null, new Rect(2, 2, w - 4, h * 0.45), 3, 3);
    }

    private void RenderHy(DrawingContext dc, double w, double h)
    {
        // Rebuilds the colour from the hex value with the given alpha. Unlit text is dimmed
        // through transparency rather than through a separate palette.
        static SolidColorBrush Hc(string hex, byte alpha)
        {
            var c = Gfx.C(hex);
            return new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        dc.DrawRoundedRectangle(Gfx.Vert("#DADAD6", "#66666A"), new Pen(Gfx.Br("#262626"), 1.2), new Rect(0, 0, w, h), 3, 3);
        var rect = new Rect(5, 8, w - 10, h - 16);
        // Centre and origin at the bottom middle make the glow rise from the lower edge of the
        // panel.
        var panel = new RadialGradientBrush { GradientOrigin = new Point(0.5, 1), Center = new Point(0.5, 1), RadiusX = 0.85, RadiusY = 0.95 };
        panel.GradientStops.Add(new GradientStop(Gfx.C(_lit ? "#C0601C" : "#1C1612"), 0));
        panel.GradientStops.Add(new GradientStop(Gfx.C(_lit ? "#55280E" : "#12100E"), 0.5));
        panel.GradientStops.Add(new GradientStop(Gfx.C("#08080B"), 1));
        dc.DrawRectangle(panel, new Pen(Gfx.Br("#141414"), 1), rect);
        // A thin light strip across the top of the panel.
        dc.DrawRectangle(Gfx.Vert("#F0F0F0", "#8A8A8A"), null, new Rect(5, 8, w - 10, 5));
        byte a = (byte)(_lit ? 255 : 110);
        var ink = Hc("#CFCFCA", a);
        var accent = Hc("#FF8F30", a);
        double sFs = h * 0.115;
        double left = w * 0.10, right = w * 0.90;
        Gfx.Text(dc, this, "SIGNAL", w / 2, h * 0.14, sFs * 0.9, ink, italic: true);
        string[] s = { "G1", "3", "5", "7", "9", "+30" };
        double[] xs = { 0.0, 0.17, 0.35, 0.53, 0.71, 0.92 };
        double yTop = h * 0.47;
        dc.DrawLine(new Pen(ink, 1), new Point(left, yTop), new Point(right, yTop));
        for (int i = 0; i < s.Length; i++)
        {
            // The extra 0.97 factor squeezes the top labels slightly left of the full span. The
            // +30 mark therefore lands at about 0.89 of the span instead of 0.92.
            double x = left + xs[i] * (right - left) * 0.97;
            dc.DrawLine(new Pen(ink, 1), new Point(x, yTop - 3), new Point(x, yTop + 3));
            Gfx.Text(dc, this, s[i], x, h * 0.26, sFs * 0.9, ink, italic: true);
        }
        string[] dbs = { "2", "3", "5", "10" };
        double[] xd = { 0.34, 0.50, 0.68, 0.90 };
        double yBot = h * 0.56;
        // The power scale line starts 30% into the span, just left of its first tick at 0.34.
        dc.DrawLine(new Pen(accent, 1), new Point(left + (right - left) * 0.30, yBot), new Point(right, yBot));
        for (int i = 0; i < dbs.Length; i++)
        {
            double x = left + xd[i] * (right - left);
            dc.DrawLine(new Pen(accent, 1), new Point(x, yBot - 3), new Point(x, yBot + 3));
            Gfx.Text(dc, this, dbs[i], x, h * 0.58, sFs * 1.05, accent, italic: true);
        }
        Gfx.Text(dc, this, "POWER", w / 2, h * 0.72, sFs * 1.1, accent, italic: true);
        double px = left + Math.Clamp(_level, 0, 1) * (right - left);
        // A translucent dark copy offset 1.2 px to the right acts as a drop shadow under the
        // vertical pointer.
        dc.DrawLine(new Pen(Gfx.Br("#80000000"), 2.4), new Point(px + 1.2, h * 0.22), new Point(px + 1.2, h * 0.64));
        dc.DrawLine(new Pen(Gfx.Br("#FFE6BF"), 1.4), new Point(px, h * 0.22), new Point(px, h * 0.64));
    }

    private void RenderMagnum(DrawingContext dc, double w, double h)
    {
        static SolidColorBrush Mc(string hex, byte alpha)
        {
            var c = Gfx.C(hex);
            return new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        // The round dial uses the smaller dimension, so it stays circular and centred in a
        // non-square control.
        double size = Math.Min(w, h);
        double r = size / 2;
        var center = new Point(w / 2, h / 2);

        // The shadow disc is offset 2 px right and 4 px down and drawn before the bezel so the
        // bezel covers it.
        dc.DrawEllipse(Gfx.Br("#80000000"), null, new Point(center.X + 2, center.Y + 4), r, r);
        dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), new (double, string)[]
        {
            (0, "#FFFFFF"), (0.30, "#9AA2A6"), (0.55, "#F2F4F5"), (1, "#5A6064")
        }), new Pen(Gfx.Br("#101010"), 1.2), center, r, r);

        double rr = r * 0.92;
        Brush cardFill = _lit
            ? new RadialGradientBrush(Gfx.C("#FFFFFF"), Gfx.C("#DADAD4"))
            {
                GradientOrigin = new Point(0.5, 0.4), RadiusX = 0.8, RadiusY = 0.8
            }
            : Gfx.Br("#B9BAB6");
        dc.DrawEllipse(cardFill, new Pen(Gfx.Br("#3A3A3A"), 1), center, rr, rr);
        // All card contents, including the needle, are clipped to the card circle until the Pop
        // near the end.
        dc.PushClip(new EllipseGeometry(center, rr, rr));

        byte a = (byte)(_lit ? 255 : 150);
        var ink = Mc("#1E1E1E", a);
        var red = Mc("#D8201A", a);
        var grey = Mc("#5A5A5A", a);
        // The needle pivot lies 0.4 r below the dial centre, so the arcs centred on it bow upward
        // across the card.
        var pv = new Point(center.X, center.Y + r * 0.40);
        var penInk = new Pen(ink, 1.1);
        var penRed = new Pen(red, 1.8);
        // Maps a scale fraction of 0..1 to -52..+52 degrees in radians. For example, f=0.5 gives
        // 0, which is straight up from the pivot.
        double Ang(double f) => (-52.0 + f * 104.0) * Math.PI / 180.0;
        // Sine gives the sideways offset and the subtracted cosine gives the upward offset, so
        // larger fractions move clockwise from upper left to upper right.
        Point Pt(double f, double rad) => new(pv.X + rad * Math.Sin(Ang(f)), pv.Y - rad * Math.Cos(Ang(f)));

        // "RF POWER" sits in the empty top band of the dial.
        Gfx.Text(dc, this, "RF POWER", center.X, center.Y - r * 0.76, r * 0.24 / 2, grey, italic: true);

        double rO = r * 0.68;
        // The outer arc is drawn as 60 short chords, which is smooth enough at this size.
        for (int i = 0; i < 60; i++) dc.DrawLine(penInk, Pt(i / 60.0, rO), Pt((i + 1) / 60.0, rO));
        for (int i = 0; i <= 60; i += 4)
        {
            // Every fourth step gets a tick. Those on multiples of 12 (0, 12, 24, 36, 48, 60) are
            // twice as long, which makes 16 ticks in total.
            double rr2 = rO + (i % 12 == 0 ? r * 0.08 : r * 0.04);
            dc.DrawLine(penInk, Pt(i / 60.0, rO), Pt(i / 60.0, rr2));
        }
        string[] sO = { "5", "10", "20", "50", "80" };
        double[] fO = { 0.12, 0.30, 0.55, 0.82, 1.0 };
        for (int i = 0; i < sO.Length; i++)
        {
            var lab = Pt(fO[i], rO + r * 0.17);
            Gfx.Text(dc, this, sO[i], lab.X, lab.Y - r * 0.07, r * 0.26 / 2, ink, italic: true);
        }

        // Lower dB scale: black arc, turning red towards the top end.
        double rL = r * 0.47;
        // The lower arc covers fractions 0.12 to 0.92 in 50 chords. The first 33 are ink and the
        // rest red, so red begins at 0.12 + 33/50*0.8 ≈ 0.648.
        for (int i = 0; i < 50; i++)
            dc.DrawLine(i < 33 ? penInk : penRed, Pt(0.12 + i / 50.0 * 0.8, rL), Pt(0.12 + (i + 1) / 50.0 * 0.8, rL));
        string[] dbs = { "5", "6", "7", "9" };
        double[] xDb = { 0.12, 0.26, 0.40, 0.54 };
        for (int i = 0; i < dbs.Length; i++)
        {
            // These ticks point inward from the lower arc, and the labels sit further inside.
            dc.DrawLine(penInk, Pt(xDb[i], rL), Pt(xDb[i], rL - r * 0.06));
            var lab = Pt(xDb[i], rL - r * 0.15);
            Gfx.Text(dc, this, dbs[i], lab.X, lab.Y - r * 0.06, r * 0.22 / 2, ink, italic: true);
        }
        var t40 = Pt(0.80, rL - r * 0.14);
        Gfx.Text(dc, this, "+40", t40.X, t40.Y - r * 0.06, r * 0.20 / 2, red, italic: true);
        var tdb = Pt(0.93, rL - r * 0.13);
        Gfx.Text(dc, this, "dB", tdb.X, tdb.Y - r * 0.05, r * 0.16 / 2, red, italic: true);

        // "SIGNAL" sits in the belly of the dial, above the brand name.
        Gfx.Text(dc, this, "SIGNAL", center.X, center.Y + r * 0.24, r * 0.18 / 2, grey, italic: true);

        double frac = Math.Clamp(_level, 0, 1);
        // The needle is 0.74 r long, reaching past the outer arc at 0.68 r.
        var tip = Pt(frac, r * 0.74);
        dc.DrawLine(new Pen(Gfx.Br("#50000000"), 2.4),
            new Point(pv.X + 1.5, pv.Y + 1.5), new Point(tip.X + 1.5, tip.Y + 1.5));
        dc.DrawLine(new Pen(Gfx.Br("#E5271C"), 1.8) { EndLineCap = PenLineCap.Round }, pv, tip);
        // The grey lower cap is drawn after the needle so it covers the needle's root. Its top
        // edge lies at centre + 0.38 r, just above the pivot.
        dc.DrawEllipse(Gfx.Vert("#8A8A8A", "#4A4A4A"), new Pen(Gfx.Br("#E8E8E8"), 1.5),
            new Point(center.X, center.Y + r * 1.02), r * 0.92, r * 0.64);
        // The hub disc goes on top of the cap and needle base, centred on the pivot.
        dc.DrawEllipse(Gfx.Vert("#5A5A5A", "#2E2E2E"), null, pv, r * 0.08, r * 0.08);
        Gfx.Text(dc, this, "MAGNUM", center.X, center.Y + r * 0.40, r * 0.25, Gfx.Br("#FFFFFF"), italic: true);
        Gfx.Text(dc, this, "S-980", center.X, center.Y + r * 0.66, r * 0.23, Gfx.Br("#FFFFFF"), italic: true);
        // The clip ends here, so the glare ellipse below is not limited to the card circle.
        dc.Pop();
        dc.DrawEllipse(Gfx.Vert("#34FFFFFF", "#00FFFFFF"), null,
            new Point(center.X - r * 0.05, center.Y - r * 0.45), r * 0.62, r * 0.36);
    }

    private void RenderHam(DrawingContext dc, double w, double h)
    {
        static SolidColorBrush Hc(string hex, byte alpha)
        {
            var c = Gfx.C(hex);
            return new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        dc.DrawRoundedRectangle(Gfx.Br("#0A0A0A"), new Pen(Gfx.Br("#4A4A4C"), 1.5), new Rect(0, 0, w, h), 4, 4);
        // Unlit, the scope is a flat dark brown instead of the amber gradient. The ink alpha below
        // drops to 130 as well.
        Brush scope = _lit
            ? new RadialGradientBrush(Gfx.C("#FFC561"), Gfx.C("#C9650A"))
            {
                GradientOrigin = new Point(0.5, 0.5), RadiusX = 0.75, RadiusY = 0.9
            }
            : Gfx.Br("#4A3010");
        dc.DrawRoundedRectangle(scope, null, new Rect(3, 3, w - 6, h - 6), 3, 3);

        byte a = (byte)(_lit ? 255 : 130);
        var ink = Hc("#3A1400", a);
        var red = Hc("#C41808", a);
        double fs = h * 0.15;
        double left = w * 0.08, right = w * 0.92;
        Gfx.Text(dc, this, "SIGNAL", w / 2, h * 0.07, fs * 0.9, ink, italic: true);

        string[] sIt = { "1", "3", "5", "7", "9" };
        for (int i = 0; i < sIt.Length; i++)
        {
            // Labels are evenly spaced at 0.08 + i*0.19 of the span, so the last one, "9", lands
            // at 0.84 and is drawn in red.
            double x = left + (0.08 + i * 0.19) * (right - left);
            Gfx.Text(dc, this, sIt[i], x, h * 0.26, fs, i == 4 ? red : ink, italic: true);
            dc.DrawLine(new Pen(ink, 1), new Point(x, h * 0.48), new Point(x, h * 0.54));
        }
        dc.DrawLine(new Pen(ink, 1), new Point(left, h * 0.51), new Point(right, h * 0.51));
        string[] dbs = { "0", "2", "4", "6", "8", "10" };
        for (int i = 0; i < dbs.Length; i++)
            Gfx.Text(dc, this, dbs[i], left + (0.04 + i * 0.185) * (right - left), h * 0.56, fs, i >= 4 ? red : ink, italic: true);
        Gfx.Text(dc, this, "POWER", w / 2, h * 0.76, fs * 0.9, red, italic: true);

        // The pointer is a vertical line with no pivot geometry, moving linearly across the span.
        double pxe = left + Math.Clamp(_level, 0, 1) * (right - left);
        dc.DrawLine(new Pen(Gfx.Br("#60000000"), 2.6), new Point(pxe + 1, h * 0.14), new Point(pxe + 1, h * 0.80));
        dc.DrawLine(new Pen(Gfx.Br("#2A0A00"), 1.6), new Point(pxe, h * 0.14), new Point(pxe, h * 0.80));
        dc.DrawRoundedRectangle(Gfx.Vert("#30FFFFFF", "#00FFFFFF"), null, new Rect(3, 3, w - 6, h * 0.4), 3, 3);
    }

    /// <summary>
    /// Blends each RGB channel by t, and the result is fully opaque. With t=0.5, a channel going
    /// from 30 to 242 gives 30 + 212*0.5 = 136. The byte cast truncates any fraction. The only
    /// caller passes glow, which stays within 0..1.
    /// </summary>
    private static Color Lerp(Color a, Color b, double t) => Color.FromRgb(
        (byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t));

    private void RenderGalaxy(DrawingContext dc, double w, double h)
    {
        static SolidColorBrush Gc(string hex, byte alpha)
        {
            var c = Gfx.C(hex);
            return new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        // Unlit, glow falls to 0.05 rather than 0, so the panel and text keep a faint tint instead
        // of going black.
        double glow = _lit ? Math.Clamp(_bl, 0, 1) : 0.05;
        // Text alpha runs from 80 to 255 with glow. Unlit it is 80 + 175*0.05 = 88.75, truncated
        // to 88.
        byte a = (byte)(80 + 175 * glow);
        dc.DrawRoundedRectangle(Gfx.Lin(new Point(0, 0), new Point(1, 1), new (double, string)[]
        {
            (0, "#F6D08A"), (0.5, "#B57A2E"), (1, "#5E3410")
        }), new Pen(Gfx.Br("#2A1606"), 1.5), new Rect(0, 0, w, h), 5, 5);

        var rect = new Rect(5, 5, w - 10, h - 10);
        // Both gradient stops move from near black toward orange as glow rises, so Backlight
        // smoothly dims the panel.
        var panel = new RadialGradientBrush(Lerp(Gfx.C("#1E0804"), Gfx.C("#F2872E"), glow), Lerp(Gfx.C("#1A0804"), Gfx.C("#5A1A08"), glow))
        {
            GradientOrigin = new Point(0.45, 0.5), RadiusX = 0.85, RadiusY = 0.95
        };
        dc.DrawRoundedRectangle(panel, new Pen(Gfx.Br("#150604"), 1), rect, 3, 3);

        double left = w * 0.08, right = w * 0.95;
        double fs = h * 0.15;
        var green = Gc("#35D64F", a);
        var orange = Gc("#FF3524", a);
        var ink = Gc("#F3EBDD", a);

        Gfx.Text(dc, this, "SWR", w * 0.17, h * 0.07, fs, green, italic: true);
        Gfx.Text(dc, this, "2", w * 0.40, h * 0.07, fs, green, italic: true);
        Gfx.Text(dc, this, "3", w * 0.58, h * 0.07, fs, green, italic: true);
        Gfx.Text(dc, this, "CAL▼", w * 0.80, h * 0.07, fs, orange, italic: true);
        // The two segment bars are fixed decoration. Level does not change them, and only the
        // needle moves.
        int cells = 30;
        double cx = left + w * 0.06, cw = (right - cx) / cells;
        for (int i = 0; i < cells; i++)
        {
            // Cells with i below 30*0.62 = 18.6 are green, which gives 19 green cells (0 to 18)
            // and 11 orange ones.
            var seg = i < cells * 0.62 ? green : orange;
            dc.DrawRectangle(seg, null, new Rect(cx + i * cw, h * 0.29, cw * 0.7, h * 0.08));
            dc.DrawRectangle(seg, null, new Rect(cx + i * cw, h * 0.57, cw * 0.7, h * 0.11));
        }

        Gfx.Text(dc, this, "RF", w * 0.17, h * 0.41, fs, green, italic: true);
        string[] dbs = { "G", "1", "3", "5", "7", "9" };
        double[] xs = { 0.10, 0.22, 0.36, 0.50, 0.63, 0.75 };
        for (int i = 0; i < dbs.Length; i++)
            Gfx.Text(dc, this, dbs[i], w * xs[i], h * 0.73, fs, i == 0 ? ink : green, italic: true);
        Gfx.Text(dc, this, "+30dB", w * 0.89, h * 0.73, fs, orange, italic: true);

        // The pointer uses the same far-below pivot as RenderAlan, clipped to the inner panel so
        // it cannot cross the bezel.
        dc.PushClip(new RectangleGeometry(rect));
        double x = left + Math.Clamp(_level, 0, 1) * (right - left);
        double px = w * 0.5, py = h * 3.0;
        double X(double y) => px + (x - px) * ((y - py) / (0 - py));
        // Shadow first, offset 1.5 px to the right, then the light needle over it.
        dc.DrawLine(new Pen(Gfx.Br("#80000000"), 2.4), new Point(X(h) + 1.5, h), new Point(X(0) + 1.5, 0));
        dc.DrawLine(new Pen(Gfx.Br("#F8F3E8"), 1.7), new Point(X(h), h), new Point(X(0), 0));
        dc.Pop();
        dc.DrawRoundedRectangle(Gfx.Vert("#40FFFFFF", "#00FFFFFF"), null, new Rect(5, 5, w - 10, h * 0.42), 3, 3);
    }

    private void RenderColt(DrawingContext dc, double w, double h, bool swr)
    {
        static SolidColorBrush Cc(string hex, byte alpha)
        {
            var c = Gfx.C(hex);
            return new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        // The Colt scope glows from its top edge, where the pivot is, so its gradient origin and
        // centre are at the top middle.
        dc.DrawRoundedRectangle(Gfx.Vert("#3E3E3E", "#141414"), new Pen(Gfx.Br("#0A0A0A"), 1), new Rect(0, 0, w, h), 3, 3);
        var rect = new Rect(3, 3, w - 6, h - 6);
        var scope = new RadialGradientBrush
        {
            GradientOrigin = new Point(0.5, 0), Center = new Point(0.5, 0),
            RadiusX = 0.95, RadiusY = 1.15
        };
        scope.GradientStops.Add(new GradientStop(Gfx.C(_lit ? "#A55A18" : "#2A2018"), 0));
        scope.GradientStops.Add(new GradientStop(Gfx.C(_lit ? "#35200E" : "#16120E"), 0.55));
        scope.GradientStops.Add(new GradientStop(Gfx.C("#0C0908"), 1));
        dc.DrawRoundedRectangle(scope, null, rect, 2, 2);
        // The small top glow is painted only when lit. Its outer stop has zero alpha, so it fades
        // into the scope.
        if (_lit)
            dc.DrawEllipse(Gfx.Rad(new (double, string)[] { (0, "#FFE0A8"), (0.55, "#FFA040"), (1, "#00FF9A3A") }),
                null, new Point(w / 2, 4), w * 0.13, h * 0.11);

        byte a = (byte)(_lit ? 255 : 110);
        var ink = Cc("#FFB866", a);
        var red = Cc("#FF4A2A", a);
        var mark = Cc("#F4E8D0", a);
        double fs = h * 0.115;
        // The pivot sits above the top of the control, so the arcs below hang down like a smile.
        var pivot = new Point(w / 2, -h * 0.10);
        dc.PushClip(new RectangleGeometry(rect));
        // bot is the radius of the main scale arc measured from the pivot, not a y coordinate.
        double bot = h * 0.88;

        // Angles are in degrees from straight down. Positive angles go right (sine) and all points
        // lie below the pivot (plus cosine).
        Point Pt(double deg, double radius)
        {
            double rad = deg * Math.PI / 180.0;
            return new Point(pivot.X + radius * Math.Sin(rad), pivot.Y + radius * Math.Cos(rad));
        }
        // Draws the arc of radius r from angle ac to angle t. Its geometry is frozen before it is
        // drawn.
        void Arc(double r, double ac, double t, Brush b, double th)
        {
            var geo = new StreamGeometry();
            using (var gc = geo.Open())
            {
                gc.BeginFigure(Pt(ac, r), false, false);
                gc.ArcTo(Pt(t, r), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true, false);
            }
            geo.Freeze();
            dc.DrawGeometry(null, new Pen(b, th), geo);
        }
        // Ticks are radial, reaching 2.5 px inside and outside the arc.
        void Tick(double r, double ac, Brush b) => dc.DrawLine(new Pen(b, 0.9), Pt(ac, r - 2.5), Pt(ac, r + 2.5));

        if (!swr)
        {
            // The signal scale runs from -44 to +44 degrees, matching the needle range below. The
            // last 20 degrees are drawn as a thicker red arc.
            Arc(bot, -44, 24, mark, 1.1);
            Arc(bot, 24, 44, red, 2.2);
            string[] s = { "1", "3", "4", "5", "7", "9" };
            double[] a1 = { -40, -27, -15, -3, 9, 21 };
            for (int i = 0; i < s.Length; i++)
            {
                Tick(bot, a1[i], mark);
                // Labels sit 7 px outside the arc and are raised by 0.6 of the font size to
                // roughly centre them on that point.
                var lp = Pt(a1[i], bot + 7);
                Gfx.Text(dc, this, s[i], lp.X, lp.Y - fs * 0.6, fs, mark, italic: true);
            }
            // Three unlabelled red ticks mark the red zone, and "+30dB" is placed between them at
            // 35 degrees.
            foreach (double am in new[] { 28.0, 34.0, 40.0 }) Tick(bot, am, red);
            var l30 = Pt(35, bot + 7);
            Gfx.Text(dc, this, "+30dB", l30.X + 1, l30.Y - fs * 0.6, fs * 0.8, red, italic: true);
            Gfx.Text(dc, this, "SIGNAL", w / 2, h * 0.80, fs * 1.05, ink, italic: true);
        }
        else
        {
            // Two scales: AM 1 2 3 5 up top, 1 2 3 4 5 and SET down below.
            double bot2 = bot - h * 0.20;
            // In SWR mode the outer arc keeps the ±44 degree span. A second arc 0.20 h closer to
            // the pivot spans only ±40 degrees.
            Arc(bot, -44, 22, mark, 1.0);
            Arc(bot, 22, 44, red, 2.0);
            Arc(bot2, -40, 18, ink, 1.0);
            Arc(bot2, 18, 40, red, 1.8);
            string[] hi = { "AM", "1", "2", "3", "5" };
            double[] ah = { -40, -26, -12, 2, 16 };
            for (int i = 0; i < hi.Length; i++)
            {
                Tick(bot, ah[i], mark);
                var lp = Pt(ah[i], bot + 7);
                Gfx.Text(dc, this, hi[i], lp.X, lp.Y - fs * 0.6, fs * 0.85, mark, italic: true);
            }
            string[] lo = { "1", "2", "3", "4", "5" };
            double[] al = { -36, -23, -10, 3, 15 };
            for (int i = 0; i < lo.Length; i++)
            {
                Tick(bot2, al[i], ink);
                var lp = Pt(al[i], bot2 + 6);
                Gfx.Text(dc, this, lo[i], lp.X, lp.Y - fs * 0.6, fs * 0.85, ink, italic: true);
            }
            var lset = Pt(30, bot2 + 6);
            Gfx.Text(dc, this, "SET", lset.X, lset.Y - fs * 0.6, fs * 0.8, red, italic: true);
            Gfx.Text(dc, this, "RF", w / 2, h * 0.12, fs, mark, italic: true);
            Gfx.Text(dc, this, "SWR", w / 2, h * 0.80, fs * 1.05, ink, italic: true);
        }

        // The needle angle is linear in Level, from -44 to +44 degrees. For example, Level=0.25
        // gives -22. In both modes the needle uses the outer arc's range.
        double deg = -44.0 + Math.Clamp(_level, 0, 1) * 88.0;
        // The needle runs from the pivot, radius 0, to just past the outer arc. The pivot is
        // outside the clip, so only the part inside the scope is visible.
        dc.DrawLine(new Pen(Gfx.Br("#90000000"), 2.2), new Point(Pt(deg, 0).X + 1.2, Pt(deg, 0).Y), new Point(Pt(deg, bot + 2).X + 1.2, Pt(deg, bot + 2).Y));
        dc.DrawLine(new Pen(Gfx.Br("#FFF0D8"), 1.4), Pt(deg, 0), Pt(deg, bot + 2));
        // The clip is popped before the glare, which covers the top 35% of the scope.
        dc.Pop();
        dc.DrawRoundedRectangle(Gfx.Vert("#30FFFFFF", "#00FFFFFF"), null, new Rect(3, 3, w - 6, h * 0.35), 2, 2);
    }

    private void RenderZodiac(DrawingContext dc, double w, double h)
    {
        // This style paints no background, so the light text and dark cells rely on whatever lies
        // behind the control.
        var panel = Gfx.Br("#E9E9E9");
        double fnt = h * 0.13;
        // These headings pass 0 and true by position, unlike the named italic argument used for
        // the scale labels below.
        Gfx.Text(dc, this, "ELECTRONIC   METER", 4, 0, fnt, panel, 0, true);
        Gfx.Text(dc, this, "RECEIVE", 4, h * 0.17, fnt, panel, 0, true);
        Gfx.Text(dc, this, "SIGNAL", w * 0.4, h * 0.17, fnt, panel, 0, true);
        // Scale labels above the upper ladder.
        string[] sTop = { "1", "5", "9", "+30" };
        double[] fx = { 0.03, 0.30, 0.55, 0.88 };
        for (int i = 0; i < sTop.Length; i++)
            Gfx.Text(dc, this, sTop[i], w * fx[i], h * 0.33, fnt, panel, italic: true);

        int cells = 20;
        // Twenty equal cells across the width minus a 4 px margin on each side. Each cell is inset
        // 1 px on both sides to leave a gap.
        double lp = 4, cw = (w - 2 * lp) / cells;
        string pink = "#FF3D7F", dark = "#2C101C";
        // The upper ladder shows Level only while lit and receiving, and the lower ladder shows
        // Mod only while lit and transmitting. At most one ladder lights, and neither lights when
        // unlit.
        int litS = (_lit && !_tx) ? (int)Math.Round(Math.Clamp(_level, 0, 1) * cells) : 0;
        // The count is rounded to the nearest cell. Level 0.43 gives 8.6, which lights 9 cells,
        // and midpoint ties such as 10.5 round to even, giving 10.
        int litM = (_lit && _tx) ? (int)Math.Round(Math.Clamp(_mod, 0, 1) * cells) : 0;
        for (int i = 0; i < cells; i++)
        {
            // Cells below the lit count are pink and the rest dark, so each ladder fills from the
            // left.
            dc.DrawRectangle(Gfx.Br(i < litS ? pink : dark), null, new Rect(lp + i * cw + 1, h * 0.50, cw - 2, h * 0.09));
            dc.DrawRectangle(Gfx.Br(i < litM ? pink : dark), null, new Rect(lp + i * cw + 1, h * 0.62, cw - 2, h * 0.09));
        }
        string[] dbs = { "20", "50", "70", "90" };
        double[] px = { 0.15, 0.40, 0.62, 0.85 };
        for (int i = 0; i < dbs.Length; i++)
            Gfx.Text(dc, this, dbs[i], w * px[i], h * 0.73, fnt, panel, italic: true);
        Gfx.Text(dc, this, "TRANSMIT", 4, h * 0.87, fnt, panel, 0, true);
        Gfx.Text(dc, this, "MOD %", w * 0.45, h * 0.87, fnt, panel, 0, true);
    }
}
