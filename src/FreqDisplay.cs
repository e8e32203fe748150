using System;
using System.Windows;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>
/// Frequency counter: one seven-segment digit per digit of Text ("26.9650"), with the decimal
/// point lit after the digit before the dot.
/// </summary>
public class FreqDisplay : FrameworkElement
{
    private string _text = "";
    public string Text { get => _text; set { value ??= ""; if (value != _text) { _text = value; InvalidateVisual(); } } }
    public string SegColor { get; set; } = "#33FF44";
    /// <summary>Ghost-segment color; defaults to the lit color at low opacity.</summary>
    public string? GhostColor { get; set; }

    private bool _on = true;
    /// <summary>false = display OFF (only the ghosts remain).</summary>
    public bool On { get => _on; set { if (value != _on) { _on = value; InvalidateVisual(); } } }

    private double _dim = 1;
    /// <summary>Brightness 0..1 — scales the lit segments.</summary>
    public double Dim { get => _dim; set { if (Math.Abs(value - _dim) > 1e-9) { _dim = value; InvalidateVisual(); } } }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        int n = 0;
        foreach (char ch in _text) if (ch != '.') n++;
        if (w <= 0 || h <= 0 || n == 0) return;
        var col = Gfx.C(SegColor);
        var lit = new SolidColorBrush(Color.FromArgb((byte)(255 * Math.Clamp(_dim, 0, 1)), col.R, col.G, col.B));
        var gc = GhostColor != null ? Gfx.C(GhostColor) : col;
        var ghost = new SolidColorBrush(Color.FromArgb(GhostColor != null ? (byte)46 : (byte)28, gc.R, gc.G, gc.B));
        // The same proportions as SevenSegDisplay, with n digits across the width.
        double mar = w * 0.02, cell = (w - 2 * mar) / n, gap = cell * 0.18, dW = cell - gap, t = dW * 0.2,
               yT = h * 0.07, yB = h * 0.93, yM = (yT + yB) / 2;
        int d = 0;
        for (int i = 0; i < _text.Length; i++)
        {
            if (_text[i] == '.') continue;
            double left = mar + d * cell, right = left + dW, mx = (left + right) / 2;
            double yTop = yT + t / 2, yBot = yB - t / 2, yUp = yM - yTop - 0.15 * t, len = dW - 0.4 * t, x1 = left + t / 2, x2 = right - t / 2;
            int m = _on && char.IsDigit(_text[i]) ? SevenSegDisplay.Masks[_text[i] - '0'] : 0;
            Brush P(int bit) => (m & bit) != 0 ? lit : ghost;
            SevenSegDisplay.Seg(dc, P(1), mx, yTop, len, t, true);
            SevenSegDisplay.Seg(dc, P(2), x2, (yTop + yM) / 2, yUp, t, false);
            SevenSegDisplay.Seg(dc, P(4), x2, (yM + yBot) / 2, yUp, t, false);
            SevenSegDisplay.Seg(dc, P(8), mx, yBot, len, t, true);
            SevenSegDisplay.Seg(dc, P(16), x1, (yM + yBot) / 2, yUp, t, false);
            SevenSegDisplay.Seg(dc, P(32), x1, (yTop + yM) / 2, yUp, t, false);
            SevenSegDisplay.Seg(dc, P(64), mx, yM, len, t, true);
            // The point sits in the gap after this digit.
            if (i + 1 < _text.Length && _text[i + 1] == '.')
                dc.DrawEllipse(_on ? lit : ghost, null, new Point(right + gap / 2, yBot), t * 0.6, t * 0.6);
            d++;
        }
    }
}
