using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>Latching push button (Galaxy): each click toggles it; drawn sunk while pressed.</summary>
public sealed class PushLatch : FrameworkElement
{
    private bool _pressed;
    /// <summary>Setting it from code never raises Changed.</summary>
    public bool Pressed { get => _pressed; set { if (value != _pressed) { _pressed = value; InvalidateVisual(); } } }
    public event Action<bool>? Changed;

    public PushLatch() => Cursor = Cursors.Hand;

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        _pressed = !_pressed; InvalidateVisual(); Changed?.Invoke(_pressed);
        e.Handled = true;
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        if (w <= 0 || h <= 0) return;
        dc.DrawRoundedRectangle(Gfx.Br("#020202"), new Pen(Gfx.Br("#3A3A3A"), 1), new Rect(0, 0, w, h), 3, 3);
        // A pressed cap sits lower and darker, without its top highlight.
        double d = _pressed ? 4 : 2;
        var cap = new Rect(d, d, w - 2 * d, h - 2 * d);
        dc.DrawRoundedRectangle(_pressed ? Gfx.Vert("#1A1A1C", "#2E2E32") : Gfx.Vert("#5A5A60", "#1E1E22"),
                                new Pen(Gfx.Br(_pressed ? "#0A0A0A" : "#7A7A80"), 1), cap, 2, 2);
        if (!_pressed) dc.DrawLine(new Pen(Gfx.Br("#40FFFFFF"), 1), new Point(cap.X + 3, cap.Y + 1.5), new Point(cap.Right - 3, cap.Y + 1.5));
    }
}
