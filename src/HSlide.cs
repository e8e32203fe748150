/*
 * Draws a pill-shaped track with a round knob at one of Positions evenly spaced stops, and moves
 * the knob one stop per left click toward the side clicked. Setting Position from code only
 * redraws; a click stores the new stop, queues a redraw and then raises PositionChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CbSimulator;

/// <summary>Multi-position horizontal slider with a ball knob (NB OFF/NB+, R.B. OFF/ON …).</summary>
public class HSlide : FrameworkElement
{
    int _pos;
    public int Positions { get; set; } = 2;
    /// <summary>
    /// Clamps to 0..Positions-1 and redraws only on an actual change; Positions must be at least 1
    /// or the clamp bounds cross.
    /// </summary>
    public int Position { get => _pos; set { value = Math.Clamp(value,0,Positions-1); if (value!=_pos){_pos=value;InvalidateVisual();} } }
    public event Action<int>? PositionChanged;

    public HSlide() { Cursor = System.Windows.Input.Cursors.Hand; }

    double KnobX(int p,double w,double h)
    {
        // Stops spread evenly between two pads of half the height plus 2. With w 67.2, h 33.6 and
        // three positions, pad is 18.8 and the knob lands at 18.8, 33.6 or 48.4; a single position
        // is centered.
        double pad=h*0.5+2;
        return Positions<=1 ? w/2 : pad + p*(w-2*pad)/(Positions-1);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        double mx=e.GetPosition(this).X;
        double kx=KnobX(_pos,ActualWidth,ActualHeight);
        // One step per click however far away the click is, clamped at the ends, so clicking past
        // the last stop changes nothing.
        int np = Math.Clamp(_pos + (mx<kx ? -1 : 1), 0, Positions-1);
        if (np!=_pos){ _pos=np; InvalidateVisual(); PositionChanged?.Invoke(_pos); }
        e.Handled=true;
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w=ActualWidth, h=ActualHeight;
        if (w<=0 || h<=0) return;
        double rh=h; // pill fills the height
        // track
        dc.DrawRoundedRectangle(Gfx.Horiz("#050505","#1E1E20"), new Pen(Gfx.Br("#3A3A3C"),1),
            new Rect(0,0,w,h), rh*.42, rh*.42);
        dc.DrawRoundedRectangle(Gfx.Vert("#101012","#000000"), null,
            new Rect(3,3,w-6,h-6), rh*.36, rh*.36);
        // ball knob
        double kr=h*.43, kx=KnobX(_pos,w,h), cy=h/2;
        // Offset translucent disc drawn first as the ball's shadow.
        dc.DrawEllipse(Gfx.Br("#80000000"), null, new Point(kx+1.5,cy+2.5), kr, kr);
        dc.DrawEllipse(Gfx.Lin(new Point(0,0),new Point(1,1),
            (0,"#FFFFFF"),(.35,"#9EA4A8"),(.6,"#F0F2F3"),(1,"#5E6468")),
            new Pen(Gfx.Br("#1A1A1A"),1), new Point(kx,cy), kr, kr);
        dc.DrawEllipse(Gfx.Rad((0,"#3A3A3C"),(1,"#050505")), new Pen(Gfx.Br("#202020"),1), new Point(kx,cy), kr*.62, kr*.62);
    }
}
