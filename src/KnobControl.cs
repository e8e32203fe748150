/*
 * Draws a rotary knob in one of many visual styles and turns mouse drags and wheel turns into knob
 * input. The knob has three modes. With Steps above zero it snaps between discrete positions. With
 * Endless set it emits relative Step ticks. Otherwise it moves a continuous Value between 0 and 1.
 * Input handlers keep the drag state in _last and _acc, and the interaction paths repaint via
 * InvalidateVisual. OnRender then works out one rotation angle from the current mode and applies
 * it to whichever parts of the chosen style should turn.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>Draggable rotary knob.</summary>
public class KnobControl : FrameworkElement
{
    /// <summary>
    /// _value is the normalized position in [0, 1] used by the stepped and continuous modes. _angle
    /// is only read when drawing an endless knob.
    /// </summary>
    private double _value = 0.5, _angle;
    /// <summary>
    /// _last is the pointer's previous angle in degrees during a drag. _acc holds drag degrees not
    /// yet converted into whole steps or ticks, and its sign gives the direction.
    /// </summary>
    private double _last, _acc;
    public KnobKind Kind { get; set; }
    public bool Endless { get; set; }
    public bool ShowDots { get; set; }
    /// <summary>
    /// ValueChanged fires only from user input (Bump and UserSet), never from the Value setter.
    /// Step fires +1 or -1 per tick in endless mode.
    /// </summary>
    public event Action<double>? ValueChanged;
    public event Action<int>? Step;
    public event Action? RightClick;
    /// <summary>
    /// Number of detent positions. Any value above zero switches the knob into stepped mode, and
    /// position i maps to Value i/(Steps-1).
    /// </summary>
    public int Steps { get; set; }
    public double Value
    {
        get => _value;
        // Programmatic set: clamps to [0, 1] and repaints only on a real change, without raising
        // ValueChanged, so a host can sync the knob without feedback loops.
        set { value = Math.Clamp(value, 0, 1); if (Math.Abs(value - _value) > 1e-9) { _value = value; InvalidateVisual(); } }
    }
    public double Angle
    {
        get => _angle;
        // Endless knobs are turned visually by the host through this property, since drag input
        // only emits Step events and never changes _angle.
        set { if (Math.Abs(value - _angle) > 1e-9) { _angle = value; InvalidateVisual(); } }
    }
    /// <summary>
    /// Sweep in degrees for continuous mode, clockwise from twelve o'clock. The defaults give a
    /// 270-degree travel from -135 to +135.
    /// </summary>
    public double AngMin { get; set; } = -135;
    public double AngMax { get; set; } = 135;
    /// <summary>
    /// Stepped mode draws position i at StepStart + i*StepDeg. For example, with Steps = 4 the
    /// positions sit at -75, -25, 25 and 75 degrees. StepDeg is also the drag distance needed per
    /// detent.
    /// </summary>
    public double StepStart { get; set; } = -75;
    public double StepDeg { get; set; } = 50;

    public KnobControl() { Cursor = System.Windows.Input.Cursors.Hand; }

    /// <summary>
    /// Chrome gradient shared by the MagRing, MagKnob and ChannelMag styles.
    /// </summary>
    private static Brush MagChrome() => Gfx.Lin(new Point(0, 0), new Point(1, 1),
        (0.0, "#FFFFFF"), (0.2, "#9EA4A8"), (0.45, "#F4F6F7"), (0.7, "#6C7276"), (1.0, "#D9DDDF"));

    /// <summary>
    /// The Metal knob's chrome, shared with CbPanel's metal frame.
    /// </summary>
    internal static Brush MetalChrome() => Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#FFFFFF"), (0.3, "#9BA3A8"), (0.55, "#EDEFF0"), (0.8, "#59616A"), (1, "#C9CFD2"));

    /// <summary>
    /// Pointer angle around the control's center in degrees, in (-180, 180]. Because screen Y
    /// points down, the angle grows clockwise.
    /// </summary>
    private double Ang(Point p) => Math.Atan2(p.Y - ActualHeight / 2, p.X - ActualWidth / 2) * 180 / Math.PI;
    /// <summary>
    /// Capturing the mouse keeps OnMouseMove firing when the drag leaves the knob. Resetting _acc
    /// drops any partial step left over from a previous drag.
    /// </summary>
    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) { CaptureMouse(); _last = Ang(e.GetPosition(this)); _acc = 0; e.Handled = true; }
    protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) { ReleaseMouseCapture(); }
    /// <summary>
    /// The right click is marked handled only when someone subscribes, so without a subscriber it
    /// still reaches parent elements.
    /// </summary>
    protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e) { if (RightClick != null) { RightClick(); e.Handled = true; } }
    /// <summary>
    /// Handles the matching button-up under the same condition, so the up event is consumed
    /// together with the down event.
    /// </summary>
    protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e) { if (RightClick != null) e.Handled = true; }
    /// <summary>
    /// Moves k detents from the nearest current detent, clamped to the ends. For example, with
    /// Steps = 5 and _value 0.5 the index is 2, and Bump(1) gives index 3, which is Value 0.75. At
    /// an end the value does not change, so nothing is raised.
    /// </summary>
    private void Bump(int k) { int c = Math.Clamp((int)Math.Round(_value * (Steps - 1)) + k, 0, Steps - 1); double v2 = c / (double)(Steps - 1); if (Math.Abs(v2 - _value) < 1e-9) return; _value = v2; InvalidateVisual(); ValueChanged?.Invoke(v2); }
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        // Moves only count during a drag started by OnMouseLeftButtonDown, which is what captures
        // the mouse.
        if (!IsMouseCaptured) return;
        double a = Ang(e.GetPosition(this));
        // Wraps the delta into [-180, 180] so crossing the Atan2 seam is not read as a near-full
        // turn. For example, going from 170 to -170 gives -340, which wraps to +20.
        double d = a - _last; if (d > 180) d -= 360; if (d < -180) d += 360; _last = a;
        // Stepped mode converts every StepDeg of accumulated drag into one Bump, and the while
        // loops handle fast drags that span several detents. Endless mode does the same with a
        // fixed 9 degrees per Step tick. Continuous mode scales the delta by the sweep: with the
        // 270-degree default, a 27-degree drag changes Value by 0.1. The floor of 30 keeps tiny
        // sweeps from making the knob hypersensitive.
        if (Steps > 0) { _acc += d; while (_acc >= StepDeg) { _acc -= StepDeg; Bump(1); } while (_acc <= -StepDeg) { _acc += StepDeg; Bump(-1); } }
        else if (Endless) { _acc += d; while (_acc >= 9) { _acc -= 9; Step?.Invoke(1); } while (_acc <= -9) { _acc += 9; Step?.Invoke(-1); } }
        else UserSet(_value + d / Math.Max(30, AngMax - AngMin));
    }
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Each wheel event counts as exactly one notch in the sign's direction, whatever the size
        // of Delta.
        int d = e.Delta > 0 ? 1 : -1;
        // A notch is one detent, one Step tick, or 0.04 of continuous travel, so 25 notches cover
        // the full range.
        if (Steps > 0) Bump(d); else if (Endless) Step?.Invoke(d); else UserSet(_value + d * 0.04);
        e.Handled = true;
    }
    /// <summary>
    /// Shared by drag and wheel in continuous mode. It clamps the value, ignores changes under 1e-9
    /// so no event repeats, repaints, and then notifies.
    /// </summary>
    private void UserSet(double v) { v = Math.Clamp(v, 0, 1); if (Math.Abs(v - _value) < 1e-9) return; _value = v; InvalidateVisual(); ValueChanged?.Invoke(v); }

    protected override void OnRender(DrawingContext dc)
    {
        double W = ActualWidth, H = ActualHeight;
        // Skips drawing before layout has given the control a size. r is the largest radius that
        // fits the smaller dimension.
        if (W <= 0 || H <= 0) return; var c = new Point(W / 2, H / 2); double r = Math.Min(W, H) / 2;
        // The stepped angle rounds to the nearest detent, so it matches what Bump considers the
        // current index. For example, continuous mode with the defaults and Value 0.5 gives 0
        // degrees, pointing straight up.
        double rotation = Steps > 0 ? StepStart + Math.Round(_value * (Steps - 1)) * StepDeg :
            Endless ? _angle : AngMin + _value * (AngMax - AngMin);
        var rot = new RotateTransform(rotation, c.X, c.Y);
        // Eleven fixed scale dots at 27-degree spacing span -135 to +135 on a ring at 0.93r. They
        // are drawn outside the rotation, so they stay still.
        if (ShowDots) for (int k = 0; k <= 10; k++)
        {
            dc.DrawEllipse(Gfx.Br("#EDEDED"), null, Co(c, -135 + 27 * k, r * 0.93), r * 0.04, r * 0.04);
        }
        // When the dots are shown, the body shrinks to 0.76r to leave room for them. The Metal,
        // Ribbed and ChannelZodiac styles size from dr.
        double dr = ShowDots ? r * 0.76 : r;
        // Each style draws with its own geometry. A kind not listed here draws nothing beyond the
        // dots.
        switch (Kind)
        {
            case KnobKind.Metal:
                // The drop shadow is offset down and right and drawn unrotated, so the light
                // direction stays fixed while the knob turns.
                dc.DrawEllipse(Gfx.Br("#66000000"), null, new Point(c.X + 1.5, c.Y + 4), dr, dr);
                dc.DrawEllipse(MetalChrome(), new Pen(Gfx.Br("#15191B"), 1.2), c, dr, dr);
                // Only the 60 grip lines, one every 6 degrees, rotate with the knob's outer
                // chrome. The chrome gradient itself stays fixed so its highlight doesn't spin.
                dc.PushTransform(rot);
                var grip = new Pen(Gfx.Br("#3C444A"), 0.8);
                for (int i = 0; i < 60; i++) dc.DrawLine(grip, Co(c, i * 6, dr * 0.88), Co(c, i * 6, dr * 0.97));
                dc.Pop();
                // Inner cap layers stay unrotated. Only the indicator line pushed next turns.
                dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#8A969D"), (0.5, "#3A444A"), (1, "#151B1F")), new Pen(Gfx.Br("#0D1113"), 1.0), c, dr * 0.78, dr * 0.78);
                dc.DrawEllipse(Gfx.Rad((0, "#59656C"), (1, "#1C2328")), null, c, dr * 0.66, dr * 0.66);
                dc.PushTransform(rot);
                dc.DrawLine(new Pen(Gfx.Br("#EEF2F4"), Math.Max(1.6, dr * 0.08)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, c.Y - dr * 0.2), new Point(c.X, c.Y - dr * 0.62));
                dc.Pop();
                // A translucent gloss is drawn last over the top of the cap and stays fixed.
                dc.DrawEllipse(Gfx.Vert("#40FFFFFF", "#00FFFFFF"), null, new Point(c.X, c.Y - dr * 0.34), dr * 0.5, dr * 0.3);
                break;
            case KnobKind.Ribbed:
            case KnobKind.ChannelZodiac:
                dc.DrawEllipse(Gfx.Br("#60000000"), null, new Point(c.X + 2, c.Y + 4), dr, dr);
                // For these styles the whole body, ribs and pointer rotate together. Only the
                // shadow and the gloss stay fixed.
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#4A4A4A"), (1, "#0B0B0B")), new Pen(Gfx.Br("#000000"), 1), c, dr, dr);
                var rib = new Pen(Gfx.Br("#5E5E5E"), Math.Max(1.2, dr * 0.045));
                for (int i = 0; i < 36; i++) dc.DrawLine(rib, Co(c, i * 10, dr * 0.8), Co(c, i * 10, dr * 0.97));
                dc.DrawEllipse(Gfx.Rad((0, "#2B2B2B"), (1, "#060606")), new Pen(Gfx.Br("#3A3A3A"), 1), c, dr * 0.72, dr * 0.72);
                // ChannelZodiac adds an off-center dark disc that rotates with the body.
                if (Kind == KnobKind.ChannelZodiac)
                    dc.DrawEllipse(Gfx.Rad((0, "#050505"), (1, "#1D1D1D")), null, new Point(c.X + dr * 0.12, c.Y - dr * 0.12), dr * 0.34, dr * 0.34);
                dc.DrawLine(new Pen(Gfx.Br("#D5D5D5"), Math.Max(1.5, dr * 0.06)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, c.Y - dr * 0.5), new Point(c.X, c.Y - dr * 0.68));
                dc.Pop();
                dc.DrawEllipse(Gfx.Vert("#30FFFFFF", "#00FFFFFF"), null, new Point(c.X - dr * 0.1, c.Y - dr * 0.38), dr * 0.5, dr * 0.28);
                break;
            case KnobKind.HyRing:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#E6E2D2"), (0.5, "#A39F90"), (1, "#6A675C")), new Pen(Gfx.Br("#1A1A1A"), 1.2), c, r, r);
                var hry = new Pen(Gfx.Br("#7A766A"), Math.Max(0.8, r * 0.025));
                for (int i = 0; i < 40; i++) dc.DrawLine(hry, Co(c, i * 9, r * 0.84), Co(c, i * 9, r * 0.98));
                dc.DrawEllipse(Gfx.Rad((0, "#8E8A7C"), (1, "#3E3C34")), new Pen(Gfx.Br("#2A2A26"), 1), c, r * 0.8, r * 0.8);
                // Co with 0 degrees points the indicator straight up before rotation, so its final
                // direction equals the computed rotation.
                dc.DrawLine(new Pen(Gfx.Br("#101010"), Math.Max(2, r * 0.045)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Co(c, 0, r * 0.7), Co(c, 0, r * 0.98));
                dc.Pop();
                break;
            case KnobKind.HyLever:
            case KnobKind.HyLeverSkirt:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                double cl = r;
                // The skirt variant draws a ribbed outer ring at full r and shrinks the center
                // lever to 0.74r, so the ring shows around it.
                if (Kind == KnobKind.HyLeverSkirt)
                {
                    dc.PushTransform(rot);
                    dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#C9C5B6"), (0.5, "#8C887C"), (1, "#4E4C44")), new Pen(Gfx.Br("#1A1A1A"), 1.2), c, r, r);
                    var skRib = new Pen(Gfx.Br("#6E6A5E"), Math.Max(0.8, r * 0.025));
                    for (int i = 0; i < 36; i++) dc.DrawLine(skRib, Co(c, i * 10, r * 0.86), Co(c, i * 10, r * 0.98));
                    dc.Pop();
                    cl = r * 0.74;
                }
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#F6F2DF"), (1, "#B3AD98")), new Pen(Gfx.Br("#5A564A"), 1), c, cl * 0.92, cl * 0.92);
                double w = cl * 0.62;
                // The lever bar starts near the top of the cap disc and extends 1.45 cl downward,
                // past the center, so it reads as a grip across the knob.
                var slot = new Rect(c.X - w / 2, c.Y - cl * 0.98, w, cl * 1.45);
                dc.DrawRoundedRectangle(Gfx.Br("#50000000"), null, new Rect(slot.X + 1.5, slot.Y + 2.5, slot.Width, slot.Height), w * 0.3, w * 0.3);
                dc.DrawRoundedRectangle(Gfx.Horiz("#F2EEDB", "#B5AF9A"), new Pen(Gfx.Br("#6A6658"), 1), slot, w * 0.3, w * 0.3);
                dc.DrawLine(new Pen(Gfx.Br("#141414"), Math.Max(1.6, cl * 0.05)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, c.Y - cl * 0.9), new Point(c.X, c.Y - cl * 0.18));
                dc.Pop();
                break;
            case KnobKind.ChannelHy:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 3, c.Y + 6), r * 0.84, r * 0.84);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#FAF6E6"), (1, "#B8B29C")), new Pen(Gfx.Br("#4A463A"), 1.2), c, r * 0.82, r * 0.82);
                // The cap rectangle is 0.78r wide and runs from near the top to 0.32r below the
                // center.
                double cw = r * 0.78; var cap = new Rect(c.X - cw / 2, c.Y - r * 0.96, cw, r * 1.28);
                dc.DrawRoundedRectangle(Gfx.Br("#55000000"), null, new Rect(cap.X + 3, cap.Y + 5, cap.Width, cap.Height), cw * 0.35, cw * 0.35);
                dc.DrawRoundedRectangle(Gfx.Horiz("#FBF7E6", "#B9B39C"), new Pen(Gfx.Br("#5A5648"), 1.2), cap, cw * 0.35, cw * 0.35);
                var sil = new Pen(Gfx.Br("#A39D86"), 1);
                for (int i = 0; i < 6; i++) dc.DrawLine(sil, new Point(c.X - cw * 0.3, c.Y - r * 0.55 + i * r * 0.10), new Point(c.X + cw * 0.3, c.Y - r * 0.55 + i * r * 0.10));
                dc.Pop();
                break;
            case KnobKind.HamRing:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#3E3E42"), (1, "#050506")), new Pen(Gfx.Br("#000000"), 1.2), c, r, r);
                var hamR = new Pen(Gfx.Br("#5A5C62"), Math.Max(0.8, r * 0.03));
                for (int i = 0; i < 36; i++) dc.DrawLine(hamR, Co(c, i * 10, r * 0.86), Co(c, i * 10, r * 0.98));
                dc.DrawEllipse(Gfx.Rad((0, "#2C2C30"), (1, "#0A0A0C")), new Pen(Gfx.Br("#000000"), 1), c, r * 0.82, r * 0.82);
                dc.DrawLine(new Pen(Gfx.Br("#E8E8E8"), Math.Max(2, r * 0.05)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Co(c, 0, r * 0.56), Co(c, 0, r * 0.8));
                dc.Pop();
                break;
            case KnobKind.HamKnob:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#44444A"), (1, "#040405")), new Pen(Gfx.Br("#000000"), 1.2), c, r, r);
                dc.DrawEllipse(Gfx.Rad((0, "#2E2E32"), (1, "#0A0A0C")), new Pen(Gfx.Br("#1A1A1C"), 1), c, r * 0.78, r * 0.78);
                // The long pointer runs from close to the center out to 0.74r.
                dc.DrawLine(new Pen(Gfx.Br("#EDEDED"), Math.Max(2, r * 0.07)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Co(c, 0, r * 0.12), Co(c, 0, r * 0.74));
                dc.Pop();
                dc.DrawEllipse(Gfx.Vert("#22FFFFFF", "#00FFFFFF"), null, new Point(c.X - r * 0.1, c.Y - r * 0.4), r * 0.5, r * 0.26);
                break;
            case KnobKind.ChannelHam:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 3, c.Y + 6), r * 0.92, r * 0.92);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#3A3A3E"), (1, "#050506")), new Pen(Gfx.Br("#000000"), 1.2), c, r * 0.92, r * 0.92);
                double hw = r * 0.8; var hcap = new Rect(c.X - hw / 2, c.Y - r * 0.92, hw, r * 1.45);
                dc.DrawRoundedRectangle(Gfx.Br("#55000000"), null, new Rect(hcap.X + 3, hcap.Y + 5, hcap.Width, hcap.Height), hw * 0.3, hw * 0.3);
                dc.DrawRoundedRectangle(Gfx.Horiz("#18181A", "#46464B"), new Pen(Gfx.Br("#6A6A70"), 1.4), hcap, hw * 0.3, hw * 0.3);
                // A short cross line near the top of the cap, with the pointer below it.
                dc.DrawLine(new Pen(Gfx.Br("#7A7A80"), 1.2), new Point(c.X - hw * 0.3, hcap.Y + r * 0.1), new Point(c.X + hw * 0.3, hcap.Y + r * 0.1));
                dc.DrawLine(new Pen(Gfx.Br("#E8E8E8"), Math.Max(2, r * 0.04)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, hcap.Y + r * 0.2), new Point(c.X, hcap.Y + r * 0.42));
                dc.Pop();
                break;
            case KnobKind.MagRing:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(MagChrome(), new Pen(Gfx.Br("#101010"), 1.2), c, r, r);
                var magT = new Pen(Gfx.Br("#5A5F63"), Math.Max(0.8, r * 0.025));
                // 48 ticks at 7.5 degrees close the full circle. The red marker sits in the tick
                // band rather than on the center disc.
                for (int i = 0; i < 48; i++) dc.DrawLine(magT, Co(c, i * 7.5, r * 0.82), Co(c, i * 7.5, r * 0.97));
                dc.DrawEllipse(Gfx.Rad((0, "#EDEFF0"), (1, "#7B8084")), new Pen(Gfx.Br("#2A2A2A"), 1), c, r * 0.78, r * 0.78);
                dc.DrawLine(new Pen(Gfx.Br("#E5271C"), Math.Max(2, r * 0.05)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Co(c, 0, r * 0.8), Co(c, 0, r * 0.97));
                dc.Pop();
                break;
            case KnobKind.MagKnob:
            case KnobKind.ChannelMag:
                bool chMag = Kind == KnobKind.ChannelMag;
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 3, c.Y + 5), r * 0.94, r * 0.94);
                dc.PushTransform(rot);
                dc.DrawEllipse(MagChrome(), new Pen(Gfx.Br("#101010"), 1.2), c, r * 0.94, r * 0.94);
                if (chMag)
                {
                    var mgr = new Pen(Gfx.Br("#5A5F63"), Math.Max(0.8, r * 0.02));
                    for (int i = 0; i < 48; i++) dc.DrawLine(mgr, Co(c, i * 7.5, r * 0.8), Co(c, i * 7.5, r * 0.93));
                }
                // ChannelMag uses a wider cap and adds the tick ring drawn just above. MagKnob has
                // neither.
                double mcap = r * (chMag ? 0.78 : 0.72); var magCap = new Rect(c.X - mcap / 2, c.Y - r * 0.9, mcap, r * 1.4);
                dc.DrawRoundedRectangle(Gfx.Br("#55000000"), null, new Rect(magCap.X + 2.5, magCap.Y + 4, magCap.Width, magCap.Height), mcap * 0.3, mcap * 0.3);
                dc.DrawRoundedRectangle(MagChrome(), new Pen(Gfx.Br("#2A2A2A"), 1), magCap, mcap * 0.3, mcap * 0.3);
                // The recess is inset 16% on each side of the cap and leaves 0.1r above and 0.12r
                // below.
                var recess = new Rect(magCap.X + mcap * 0.16, magCap.Y + r * 0.10, mcap * 0.68, magCap.Height - r * 0.22);
                dc.DrawRoundedRectangle(Gfx.Vert("#050505", "#2C3034"), new Pen(Gfx.Br("#000000"), 1), recess, mcap * 0.22, mcap * 0.22);
                dc.DrawLine(new Pen(Gfx.Br("#E5271C"), Math.Max(2, r * 0.05)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, magCap.Y + r * 0.02), new Point(c.X, magCap.Y + r * 0.20));
                dc.Pop();
                break;
            case KnobKind.ColtKnob:
            case KnobKind.ChannelColt:
                bool chCol = Kind == KnobKind.ChannelColt;
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#DADADA"), (0.5, "#6E6E6E"), (1, "#3A3A3A")), new Pen(Gfx.Br("#222222"), 1), c, r, r);
                var colRib = new Pen(Gfx.Br("#3E3E3E"), Math.Max(0.8, r * 0.03));
                // Rib spacing comes from 360/ribs, so both counts tile the full circle evenly.
                int ribs = chCol ? 36 : 24;
                for (int i = 0; i < ribs; i++) dc.DrawLine(colRib, Co(c, i * 360.0 / ribs, r * 0.8), Co(c, i * 360.0 / ribs, r * 0.99));
                dc.Pop();
                // The brushed inner face and its rings are drawn after Pop, so they do not rotate.
                double ir = r * 0.8;
                dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#FAFAFA"), (0.25, "#BDBDBD"), (0.5, "#F2F2F2"), (0.75, "#8E8E8E"), (1, "#D6D6D6")), new Pen(Gfx.Br("#5A5A5A"), 0.8), c, ir, ir);
                var gr = new Pen(Gfx.Br("#30000000"), 0.6);
                // Six concentric rings at 1/7 to 6/7 of the face radius.
                for (int i = 1; i <= 6; i++) dc.DrawEllipse(null, gr, c, ir * i / 7, ir * i / 7);
                // Only ColtKnob gets a rotating dot marker. For ChannelColt the rotation shows
                // only through the ribs.
                if (!chCol)
                {
                    dc.PushTransform(rot);
                    dc.DrawEllipse(Gfx.Br("#1E1E1E"), null, new Point(c.X, c.Y - ir * 0.68), Math.Max(1.4, r * 0.07), Math.Max(1.4, r * 0.07));
                    dc.Pop();
                }
                break;
            case KnobKind.GalaxyRing:
                dc.DrawEllipse(Gfx.Br("#66000000"), null, new Point(c.X + 1.5, c.Y + 3.5), r, r);
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#3C3C3C"), (0.7, "#101010"), (1, "#030303")), new Pen(Gfx.Br("#000000"), 1), c, r, r);
                var galT = new Pen(Gfx.Br("#4A4436"), Math.Max(1.5, r * 0.05));
                // 30 gold ticks at 12-degree spacing, plus an inner pointer.
                for (int i = 0; i < 30; i++) dc.DrawLine(galT, Co(c, i * 12, r * 0.86), Co(c, i * 12, r * 0.97));
                dc.DrawLine(new Pen(Gfx.Br("#E2D5B0"), Math.Max(1.5, r * 0.04)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Co(c, 0, r * 0.62), Co(c, 0, r * 0.80));
                dc.Pop();
                break;
            case KnobKind.GalaxyBar:
                dc.DrawEllipse(Gfx.Br("#66000000"), null, new Point(c.X + 1.5, c.Y + 3.5), r, r);
                // The round body is drawn outside the transform. Only the bar and its edge stripe
                // rotate.
                dc.DrawEllipse(Gfx.Rad((0, "#3A3A3A"), (1, "#060606")), new Pen(Gfx.Br("#000000"), 1), c, r, r);
                dc.PushTransform(rot);
                double bw = r * 0.46;
                dc.DrawRoundedRectangle(Gfx.Horiz("#050505", "#2E2E2E"), new Pen(Gfx.Br("#000000"), 1), new Rect(c.X - bw / 2, c.Y - r * 0.92, bw, r * 1.12), bw * 0.2, bw * 0.2);
                dc.DrawLine(new Pen(Gfx.Br("#CDBE96"), Math.Max(1, r * 0.035)), new Point(c.X - bw / 2 + 1.5, c.Y - r * 0.86), new Point(c.X - bw / 2 + 1.5, c.Y + r * 0.10));
                dc.Pop();
                break;
            case KnobKind.ChannelGalaxy:
                dc.DrawEllipse(Gfx.Br("#70000000"), null, new Point(c.X + 2, c.Y + 5), r * 0.86, r * 0.86);
                // The disc stays fixed. Its inner ring of 36 grooves rotates with the bar cap
                // drawn on top.
                dc.DrawEllipse(Gfx.Rad((0, "#4A4A4A"), (0.7, "#161616"), (1, "#040404")), new Pen(Gfx.Br("#000000"), 1.2), c, r * 0.86, r * 0.86);
                dc.PushTransform(rot);
                var gcgr = new Pen(Gfx.Br("#3E3E3E"), Math.Max(1.5, r * 0.03));
                for (int i = 0; i < 36; i++) dc.DrawLine(gcgr, Co(c, i * 10, r * 0.7), Co(c, i * 10, r * 0.84));
                double cw2 = r * 0.36;
                dc.DrawRoundedRectangle(Gfx.Br("#50000000"), null, new Rect(c.X - cw2 / 2 + 2, c.Y - r + 3, cw2, r * 1.25), cw2 * 0.18, cw2 * 0.18);
                dc.DrawRoundedRectangle(Gfx.Horiz("#070707", "#363636"), new Pen(Gfx.Br("#000000"), 1), new Rect(c.X - cw2 / 2, c.Y - r, cw2, r * 1.25), cw2 * 0.18, cw2 * 0.18);
                dc.DrawLine(new Pen(Gfx.Br("#D8CBA4"), Math.Max(1.2, r * 0.03)), new Point(c.X - cw2 / 2 + 2, c.Y - r * 0.95), new Point(c.X - cw2 / 2 + 2, c.Y + r * 0.18));
                for (int i = 0; i < 6; i++) dc.DrawLine(new Pen(Gfx.Br("#1C1C1C"), 1), new Point(c.X - cw2 / 2 + 4, c.Y - r * 0.8 + i * r * 0.12), new Point(c.X + cw2 / 2 - 3, c.Y - r * 0.8 + i * r * 0.12));
                dc.Pop();
                break;
            case KnobKind.ChannelAlan:
                dc.DrawEllipse(Gfx.Br("#50000000"), null, new Point(c.X + 2, c.Y + 4), r, r);
                // Outer disc, scale ticks and numbers are drawn unrotated, so they work as a fixed
                // dial under the rotating center knob.
                dc.DrawEllipse(Gfx.Rad((0, "#6E8892"), (1, "#33454C")), new Pen(Gfx.Br("#141D21"), 1.5), c, r, r);
                var alT = new Pen(Gfx.Br("#F2F6F8"), 1);
                for (int i = 0; i < 40; i++)
                {
                    // 40 ticks at 9-degree spacing. Every tenth one, which lands every 90 degrees,
                    // is drawn longer.
                    double big = (i % 10 == 0) ? 0.13 : 0.06;
                    dc.DrawLine(alT, Co(c, i * 9, r * 0.97), Co(c, i * 9, r * 0.97 - big * r));
                }
                // Labels at tick*9 degrees: 10 at the right, 20 at the bottom, 30 at the left, 40
                // at the top. Each is nudged up by 0.08r.
                foreach (int tick in new[] { 10, 20, 30, 40 })
                {
                    var lp = Co(c, tick * 9, r * 0.76);
                    Gfx.Text(dc, this, tick.ToString(), lp.X, lp.Y - r * 0.08, r * 0.16, Gfx.Br("#F2F6F8"), 1, true, false, "Segoe UI");
                }
                double ir2 = r * 0.6;
                dc.PushTransform(rot);
                dc.DrawEllipse(Gfx.Rad((0, "#7C8B92"), (0.7, "#2F383D"), (1, "#151A1D")), new Pen(Gfx.Br("#0E1214"), 1), c, ir2, ir2);
                var alK = new Pen(Gfx.Br("#8FA0A8"), 1.2);
                for (int i = 0; i < 24; i++) dc.DrawLine(alK, Co(c, i * 15, ir2 * 0.84), Co(c, i * 15, ir2 * 0.97));
                dc.DrawLine(new Pen(Gfx.Br("#FFFFFF"), Math.Max(2, r * 0.045)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(c.X, c.Y - ir2 * 0.3), new Point(c.X, c.Y - ir2 * 0.8));
                dc.Pop();
                break;
        }
    }

    /// <summary>
    /// Point at distance r and angle deg measured clockwise from twelve o'clock. Sine gives X and
    /// negative cosine gives Y, because screen Y points down. For example, 90 degrees gives (c.X +
    /// r, c.Y).
    /// </summary>
    private static Point Co(Point c, double deg, double r)
    {
        double a = deg * Math.PI / 180;
        return new Point(c.X + r * Math.Sin(a), c.Y - r * Math.Cos(a));
    }
}
