/*
 * Draws a vertical lever switch with a knob in one of Positions equal bands and lets the user move
 * it by click or wheel. Setting Position from code only redraws, while clicks and wheel go through
 * UserSet, which also raises PositionChanged; both clamp into range and redraw only when the index
 * actually changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>Multi-position lever switch: a rounded housing (or a narrow slot) with a round
/// knob at the selected position. Click a position (or wheel) to select it;
/// <see cref="Position"/> = the position index, from the top.</summary>
public class RockerSwitch : FrameworkElement
{
    private int _pos;
    public SwitchKind Kind { get; set; }
    public int Positions { get; set; } = 2;
    public event Action<int>? PositionChanged;

    /// <summary>
    /// Clamped to 0..Positions-1 and raises no event.
    /// </summary>
    public int Position { get => _pos; set { value = Math.Clamp(value, 0, Positions - 1); if (value != _pos) { _pos = value; InvalidateVisual(); } } }

    public RockerSwitch() { Cursor = Cursors.Hand; }

    void UserSet(int p) { p = Math.Clamp(p, 0, Positions - 1); if (p == _pos) return; _pos = p; InvalidateVisual(); PositionChanged?.Invoke(p); }

    /// <summary>
    /// Height is split into Positions equal bands; with height 100 and 3 positions a click at Y=70
    /// gives 70/100*3 = 2.1, truncated to 2. Math.Max(1, …) keeps a zero height from dividing by
    /// zero.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    { UserSet((int)(e.GetPosition(this).Y / Math.Max(1, ActualHeight) * Positions)); e.Handled = true; }

    /// <summary>
    /// A positive delta (wheel up) lowers the index, moving the knob toward the top; clamping stops
    /// it at either end.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e) { UserSet(_pos + (e.Delta > 0 ? -1 : 1)); e.Handled = true; }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight; if (w <= 0 || h <= 0) return;
        // Knob centre is mid-band: position 1 of 3 on height 90 gives 90*1.5/3 = 45.
        double yb = h * (_pos + 0.5) / Positions;
        // Alan fills the full width with a ringed, dark-centred knob; the other kind draws a slot
        // over the middle 56% of the width.
        if (Kind == SwitchKind.Alan)
        {
            dc.DrawRoundedRectangle(Gfx.Vert("#2C2C2C", "#050505"), new Pen(Gfx.Br("#6A7378"), 1.5), new Rect(0, 0, w, h), w * 0.32, w * 0.32);
            double d = w * 0.38;
            dc.DrawEllipse(Gfx.Rad((0, "#8E989E"), (1, "#20262A")), new Pen(Gfx.Br("#D0D6DA"), 1.2), new Point(w / 2, yb), d, d);
            dc.DrawEllipse(Gfx.Br("#0B0D0E"), null, new Point(w / 2, yb), d * 0.5, d * 0.5);
        }
        else
        {
            dc.DrawRoundedRectangle(Gfx.Br("#050505"), new Pen(Gfx.Br("#555555"), 1.2), new Rect(w * 0.22, 0, w * 0.56, h), w * 0.2, w * 0.2);
            double d = w * 0.4;
            dc.DrawEllipse(Gfx.Rad((0, "#FFFFFF"), (0.6, "#C9C9C9"), (1, "#6A6A6A")), new Pen(Gfx.Br("#222222"), 1), new Point(w / 2, yb), d, d);
        }
    }
}
