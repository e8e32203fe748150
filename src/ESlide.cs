/*
 * Draws a vertical slide switch with several positions and moves it one notch per left click,
 * toward the side of the lever that was clicked. The lever's vertical centre for each position
 * comes from LeverY, which both the click test and the drawing use. Code that sets Position is
 * clamped and triggers a repaint but raises no event. A click changes _pos directly, repaints and
 * raises PositionChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CbSimulator
{
    // Vertical slide switch with a configurable number of positions (default three, e.g. LO/MED/HI).
    public class ESlide : FrameworkElement
    {
        private int _pos;
        const double LeverH = 38;

        public int Positions { get; set; } = 3;
        public int Position
        {
            get => _pos;
            // Values are clamped to 0..Positions-1, so -5 becomes 0. PositionChanged is not
            // raised, which lets a caller update the switch from its model without the change
            // coming back as user input.
            set { value = Math.Clamp(value, 0, Positions - 1); if (value == _pos) return; _pos = value; InvalidateVisual(); }
        }
        public event Action<int>? PositionChanged;

        public ESlide() => Cursor = Cursors.Hand;

        private double LeverY(int p, double h)
        {
            // The end positions stay half a lever plus 3 px inside the track.
            double top = LeverH / 2 + 3;
            // Positions are evenly spaced. With 3 positions and h = 100, top = 22, so positions 0,
            // 1 and 2 sit at 22, 50 and 78. With one position or fewer the lever sits in the
            // middle.
            return Positions <= 1 ? h / 2 : top + p * (h - 2 * top) / (Positions - 1);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            double y = e.GetPosition(this).Y;
            // A click above the lever's centre moves one step toward 0 and any other click moves
            // one step toward the end. At either end the clamp keeps the same position, so no
            // event fires.
            int np = Math.Clamp(_pos + (y < LeverY(_pos, ActualHeight) ? -1 : 1), 0, Positions - 1);
            if (np != _pos) { _pos = np; InvalidateVisual(); PositionChanged?.Invoke(_pos); }
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            // Nothing is drawn until layout has given the control a size.
            if (w <= 0 || h <= 0) return;
            dc.DrawRoundedRectangle(Gfx.Vert("#020202", "#161618"), new Pen(Gfx.Br("#2E2E30"), 1.2), new Rect(0, 0, w, h), 3, 3);

            double cy = LeverY(_pos, h);
            var rr = new Rect(5, cy - LeverH / 2, w - 10, LeverH);
            dc.DrawRoundedRectangle(Gfx.Br("#80000000"), null, new Rect(rr.X + 2, rr.Y + 3, rr.Width, rr.Height), 3, 3);
            dc.DrawRoundedRectangle(Gfx.Vert("#34343A", "#0A0A0C"), new Pen(Gfx.Br("#66666C"), 1.2), rr, 3, 3);
            dc.DrawLine(new Pen(Gfx.Br("#7A7A80"), 1), new Point(rr.X + 3, rr.Y + 2), new Point(rr.Right - 3, rr.Y + 2));
            // The short white bar is drawn at the lever's centre height.
            dc.DrawLine(new Pen(Gfx.Br("#F2F2F2"), 3) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round },
                        new Point(rr.X + 6, cy), new Point(rr.X + 22, cy));
        }
    }
}
