using System;
using System.Windows;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>
/// Colt panel switch: the same vertical switch as ESlide, drawn as a lever in a slot
/// (SlideKind.Slide) or as a round pull knob (SlideKind.PanelPull). Position 0 is the top.
/// </summary>
public sealed class SlideSwitch : ESlide
{
    public SlideKind Kind { get; set; } = SlideKind.Slide;
    /// <summary>Raised on a user click only, like PositionChanged.</summary>
    public event Action<int>? Changed;

    public SlideSwitch()
    {
        Positions = 2;
        PositionChanged += p => Changed?.Invoke(p);
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        if (w <= 0 || h <= 0) return;
        // The knob moves between a quarter and three quarters of the height.
        double cy = h * (Positions <= 1 ? 0.5 : 0.25 + 0.5 * Position / (Positions - 1)), cx = w / 2;
        if (Kind == SlideKind.PanelPull)
        {
            dc.DrawEllipse(Gfx.Vert("#020202", "#3A4147"), new Pen(Gfx.Br("#8D8E90"), 1), new Point(cx, h / 2), w * 0.46, h * 0.46);
            double r = w * 0.34;
            dc.DrawEllipse(Gfx.Br("#80000000"), null, new Point(cx + 1.5, cy + 2.5), r, r);
            dc.DrawEllipse(Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#FFFFFF"), (0.35, "#9EA4A8"), (0.6, "#F0F2F3"), (1, "#5E6468")),
                           new Pen(Gfx.Br("#1A1A1A"), 1), new Point(cx, cy), r, r);
            dc.DrawEllipse(Gfx.Rad((0, "#3A3A3C"), (1, "#050505")), null, new Point(cx, cy), r * 0.45, r * 0.45);
            return;
        }
        // slot + lever
        dc.DrawRoundedRectangle(Gfx.Vert("#020202", "#161618"), new Pen(Gfx.Br("#8D8E90"), 1), new Rect(cx - w * 0.14, 2, w * 0.28, h - 4), 3, 3);
        var lever = new Rect(cx - w * 0.3, cy - h * 0.12, w * 0.6, h * 0.24);
        dc.DrawRoundedRectangle(Gfx.Br("#80000000"), null, new Rect(lever.X + 1.5, lever.Y + 2.5, lever.Width, lever.Height), 2, 2);
        dc.DrawRoundedRectangle(Gfx.Vert("#34343A", "#0A0A0C"), new Pen(Gfx.Br("#66666C"), 1), lever, 2, 2);
        dc.DrawLine(new Pen(Gfx.Br("#F2F2F2"), 1.5), new Point(lever.X + 3, cy), new Point(lever.Right - 3, cy));
    }
}
