/*
 * An abstract WPF Canvas base that builds a receiver panel from absolutely positioned children and
 * keeps it in step with a shared controller. Subclasses lay out their faces through the placement,
 * primitive and texture helpers. Knob, channel-knob and rocker events are routed straight into the
 * controller. The controller's Changed event calls the subclass Refresh only while the panel is
 * loaded. Tick is left abstract for the caller to drive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

/// <summary>Base for the 3D-shaded receiver panels (knobs, glossy rocker switches, LEDs, glass lenses,
/// brushed-aluminium and perforated textures, cable sheaths).</summary>
public abstract class CbPanel : Canvas
{
    /// <summary>
    /// The controller that every control helper forwards input to and whose Changed event drives
    /// Refresh; it is set once in the constructor.
    /// </summary>
    protected readonly CbController C;

    protected CbPanel(CbController c, double w, double h)
    {
        C = c; Width = w; Height = h;
        // Removing the handler before adding it keeps a single subscription if the panel is loaded
        // more than once. The immediate Refresh shows the current state without waiting for a
        // change.
        Loaded += (_, _) => { C.Changed -= OnChanged; C.Changed += OnChanged; Refresh(); };
        // Unsubscribing on Unload stops the controller's event list from holding on to a detached
        // panel.
        Unloaded += (_, _) => C.Changed -= OnChanged;
    }
    /// <summary>
    /// A named method rather than a lambda, so the -= in the Loaded and Unloaded handlers removes
    /// the same delegate that += added.
    /// </summary>
    private void OnChanged() => Refresh();
    protected abstract void Refresh();
    public abstract void Tick();

    /// <summary>
    /// NaN marks a size to leave unset so the element measures itself. Label, for example, passes
    /// only a width, so the text height comes from the font.
    /// </summary>
    protected T Add<T>(T el, double x, double y, double w = double.NaN, double h = double.NaN) where T : FrameworkElement
    {
        if (!double.IsNaN(w)) el.Width = w;
        if (!double.IsNaN(h)) el.Height = h;
        SetLeft(el, x); SetTop(el, y); Children.Add(el);
        return el;
    }

    // ---------- primitives ----------

    protected static Border Box(Canvas p, double x, double y, double w, double h, Brush bg,
                                double r = 0, Brush bd = null, double bt = 0)
    {
        // Unlike Add, this helper is static and adds to the canvas it is given, so it also works
        // on nested canvases.
        var b = new Border { Width = w, Height = h, Background = bg, CornerRadius = new CornerRadius(r),
                             BorderBrush = bd, BorderThickness = new Thickness(bt) };
        SetLeft(b, x); SetTop(b, y); p.Children.Add(b); return b;
    }

    protected TextBlock Label(string t, double x, double y, double w, double size, string color = "#E8EEF2",
                              bool bold = true, TextAlignment al = TextAlignment.Center, bool italic = false, string font = "Segoe UI")
    {
        // Hit testing is off so labels never take mouse input from the controls beneath them.
        var tb = new TextBlock { Text = t, FontSize = size, Foreground = Gfx.Br(color), TextAlignment = al,
                                 IsHitTestVisible = false,
                                 FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                                 FontStyle = italic ? FontStyles.Italic : FontStyles.Normal,
                                 FontFamily = new FontFamily(font) };
        return Add(tb, x, y, w);
    }

    protected Ellipse Led(double cx, double cy, double d = 12)
    {
        var e = new Ellipse { Stroke = Gfx.Br("#101010"), StrokeThickness = 1.5, Fill = Gfx.Br("#3A0A0A") };
        // The LED is placed by its centre: with d = 12, a centre of (50, 30) puts the top-left
        // corner at (44, 24).
        return Add(e, cx - d / 2, cy - d / 2, d, d);
    }

    protected static void SetLed(Ellipse e, bool on, string onCol = "#FF3B30")
    {
        // Tag caches the last state, and off has its own key. Repeated calls in the same state
        // therefore skip rebuilding the gradient and the glow, which matters when callers set LEDs
        // on every refresh.
        var key = on ? onCol : "";
        if (e.Tag is string s && s == key) return;
        e.Tag = key;
        e.Fill = on
            ? Gfx.Rad((0.00, "#FFFFFF"), (0.40, onCol), (1.00, onCol))
            : Gfx.Br("#3A0A0A");
        // ShadowDepth 0 centres the blur around the lens, so it reads as a glow rather than a
        // shadow.
        e.Effect = on ? new DropShadowEffect { Color = Gfx.C(onCol), BlurRadius = 12, ShadowDepth = 0 } : null;
    }

    /// <summary>Recessed darker circle behind a knob/rocker.</summary>
    protected void Recess(double cx, double cy, double d)
    {
        var e = new Ellipse { Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#020202"), (1, "#3A4147")),
                              IsHitTestVisible = false };
        Add(e, cx - d / 2, cy - d / 2, d, d);
    }

    /// <summary>Glass gel lens overlay.</summary>
    protected Border Glass(double x, double y, double w, double h, double r = 3)
    {
        var b = new Border { CornerRadius = new CornerRadius(r), IsHitTestVisible = false,
            Background = Gfx.Lin(new Point(0, 0), new Point(1, 1),
                (0.00, "#44FFFFFF"), (0.42, "#14FFFFFF"), (0.43, "#00FFFFFF"), (1.00, "#0AFFFFFF")) };
        return Add(b, x, y, w, h);
    }

    protected KnobControl Knob(KnobKind kind, double cx, double cy, double size, Action<double> onVal,
                               bool dots = false, bool recess = false, bool metalFrame = false)
    {
        // The recess is 10 larger than the knob, which leaves a 5-unit rim on each side. It is
        // added first because later children draw on top.
        if (recess) Recess(cx, cy, size + 10);
        // The chrome frame sits behind the knob the same way, in the Metal knob's gradient.
        if (metalFrame)
            Add(new Ellipse { Fill = KnobControl.MetalChrome(),
                              Stroke = Gfx.Br("#15191B"), StrokeThickness = 1.2, IsHitTestVisible = false },
                cx - size / 2 - 5, cy - size / 2 - 5, size + 10, size + 10);
        var k = new KnobControl { Kind = kind, ShowDots = dots };
        Add(k, cx - size / 2, cy - size / 2, size, size);
        if (onVal != null) k.ValueChanged += onVal;
        return k;
    }

    protected KnobControl ChannelKnob(KnobKind kind, double cx, double cy, double size, bool recess = false)
    {
        if (recess) Recess(cx, cy, size + 10);
        // Endless knobs report relative Step deltas, which go to StepChannel instead of setting an
        // absolute value.
        var k = new KnobControl { Kind = kind, Endless = true };
        Add(k, cx - size / 2, cy - size / 2, size, size);
        k.Step += d => C.StepChannel(d);
        return k;
    }

    protected RockerSwitch Rocker(SwitchKind kind, int positions, int idx, double x, double y, double w, double h)
    {
        var r = new RockerSwitch { Kind = kind, Positions = positions };
        Add(r, x, y, w, h);
        // idx selects which controller switch this rocker drives; only the new position is passed.
        r.PositionChanged += p => C.SetSw(idx, p);
        return r;
    }

    /// <summary>Row of angled rubber rings.</summary>
    protected void Coil(double x1, double y1, double x2, double y2, int n, double w, double h, double angle)
    {
        for (int i = 0; i < n; i++)
        {
            // t spreads the rings evenly from the first point to the second: n = 3 gives t = 0,
            // 0.5, 1. With n = 1 the ring sits at the start and no division by zero occurs.
            double t = n == 1 ? 0 : i / (double)(n - 1);
            double cx = x1 + (x2 - x1) * t, cy = y1 + (y2 - y1) * t;
            var outer = new Ellipse { Stroke = Gfx.Br("#0B0B0B"), StrokeThickness = 9, IsHitTestVisible = false,
                                      RenderTransform = new RotateTransform(angle, w / 2, h / 2) };
            Add(outer, cx - w / 2, cy - h / 2, w, h);
            var inner = new Ellipse { Stroke = Gfx.Br("#4A4A4A"), StrokeThickness = 1.5, IsHitTestVisible = false,
                                      RenderTransform = new RotateTransform(angle, (w - 4) / 2, (h - 4) / 2) };
            Add(inner, cx - w / 2 + 2, cy - h / 2 + 2, w - 4, h - 4);
        }
    }

    /// <summary>Heavy poly sheath drawn along a path.</summary>
    protected void Cable(string pathData, double thickness)
    {
        // The path data uses WPF path markup in panel coordinates, because the shape is added at
        // (0, 0). Round caps soften the cable ends.
        var p = new System.Windows.Shapes.Path { Data = System.Windows.Media.Geometry.Parse(pathData),
                                                 Stroke = Gfx.Br("#0A0A0A"), StrokeThickness = thickness,
                                                 StrokeStartLineCap = PenLineCap.Round,
                                                 StrokeEndLineCap = PenLineCap.Round, IsHitTestVisible = false };
        Add(p, 0, 0);
    }

    // ---------- textures ----------

    protected static Brush BrushedBrush()
    {
        var dg = new DrawingGroup();
        // The transparent rectangle spans the whole 6×3 tile. The dark and light stripes at y =
        // 0.4 and y = 1.7 repeat every 3 units to give the brushed grain.
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#00FFFFFF"), null, new RectangleGeometry(new Rect(0, 0, 6, 3))));
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#18000000"), null, new RectangleGeometry(new Rect(0, 0.4, 6, 0.5))));
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#20FFFFFF"), null, new RectangleGeometry(new Rect(0, 1.7, 6, 0.5))));
        // Viewbox equals Viewport in absolute units, so the tile maps 1:1 and the texture scale
        // does not change with the element size.
        return new DrawingBrush(dg) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 6, 3), ViewportUnits = BrushMappingMode.Absolute,
                                      Viewbox = new Rect(0, 0, 6, 3), ViewboxUnits = BrushMappingMode.Absolute };
    }

    protected static Brush DotsBrush()
    {
        var dg = new DrawingGroup();
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#060606"), null, new RectangleGeometry(new Rect(0, 0, 10, 10))));
        // Each 10×10 tile has one dot of diameter 5, which gives a perforated grille with holes on
        // a 10-unit pitch.
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#3E3E3E"), null, new EllipseGeometry(new Point(5, 5), 2.5, 2.5)));
        return new DrawingBrush(dg) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 10, 10), ViewportUnits = BrushMappingMode.Absolute,
                                      Viewbox = new Rect(0, 0, 10, 10), ViewboxUnits = BrushMappingMode.Absolute };
    }

    protected static Brush SlotsBrush()
    {
        var dg = new DrawingGroup();
        dg.Children.Add(new GeometryDrawing(Gfx.Br("#0A0A0A"), null, new RectangleGeometry(new Rect(0, 0, 18, 10))));
        // Each 18×10 tile has a 10-wide shaded slot at x = 3, which leaves 8 units of dark gap
        // between neighbouring slots.
        dg.Children.Add(new GeometryDrawing(Gfx.Horiz("#2A2A2A", "#6A6A6A"), null, new RectangleGeometry(new Rect(3, 0, 10, 10))));
        return new DrawingBrush(dg) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 18, 10), ViewportUnits = BrushMappingMode.Absolute,
                                      Viewbox = new Rect(0, 0, 18, 10), ViewboxUnits = BrushMappingMode.Absolute };
    }
}
