/*
 * Lays out a chrome-bodied radio face on a full-size design grid scaled by 0.8. Each knob and
 * slider writes its setting to the controller C, and Refresh copies controller state back into
 * those controls. Build creates every control once and Refresh only writes values into them. Each
 * Tick eases the S-meter needle toward a level chosen from power, transmit state and the engine's
 * receive or transmit level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator;

public sealed class MagnumPanel : CbPanel
{
    /// <summary>
    /// Layout numbers are full-size and multiplied by K, so 500 lands at 400; Ticks hard-codes the
    /// same 0.8 in its stroke width.
    /// </summary>
    private const double K = 0.8;
    private static double X(double x) => x * K;
    private static double Y(double y) => y * K;

    KnobControl kVol=null!,kSql=null!,kMic=null!,kRf=null!,kPwr=null!,kAmt=null!,kEv=null!,kEd=null!,kFine=null!,kCor=null!,kBand=null!,kMode=null!,kCh=null!;
    HSlide sNb=null!,sRb=null!,sTop=null!,sDim=null!,sPlus=null!;
    SMeterControl meter=null!;
    FreqDisplay freq=null!;
    SevenSegDisplay disp=null!;
    /// <summary>
    /// Smoothed meter level carried between Tick calls.
    /// </summary>
    double needle;

    /// <summary>
    /// Build must precede Refresh, because the control fields hold null placeholders until Build
    /// assigns them.
    /// </summary>
    public MagnumPanel(CbController c) : base(c, 1237, 380) { Build(); Refresh(); }

    T Pl<T>(T el,double x,double y,double w,double h) where T:FrameworkElement => Add(el, X(x),Y(y),w*K,h*K);
    /// <summary>
    /// Centers the label on cx: the left edge is the scaled center minus half the scaled width.
    /// </summary>
    TextBlock Txt(string t,double cx,double top,double w,double size,string col="#F2F4F6")
        => Label(t, X(cx)-w*K/2, Y(top), w*K, size*K, col, true, TextAlignment.Center, false, "Segoe UI");
    KnobControl KnobP(KnobKind kind, double cx, double cy, double size, Action<double> onVal) =>
        Knob(kind, X(cx), Y(cy), size*K, onVal, false, false);
    void Stripe(double x1,double y1,double x2,double y2,double th)
    {
        // The line's endpoints already carry the scaled position, so it is added at 0,0 with no
        // fixed size.
        Add(new Line { X1=X(x1),Y1=Y(y1),X2=X(x2),Y2=Y(y2), Stroke=Gfx.Br("#E4E6E8"), StrokeThickness=th*K, IsHitTestVisible=false }, 0, 0, double.NaN, double.NaN);
    }
    void Ticks(double cx,double cy,double r0,double r1)
    {
        for (int i=0;i<9;i++)
        {
            // Nine ticks from -80 to +80 degrees in 20-degree steps, 0 pointing straight up; x
            // uses sine and y subtracts cosine because screen y grows downward, so at i=4 the tick
            // runs up from cy-r0 to cy-r1.
            double ang=(-80+i*20)*Math.PI/180;
            Add(new Line
            {
                X1=X(cx+r0*Math.Sin(ang)),Y1=Y(cy-r0*Math.Cos(ang)),
                X2=X(cx+r1*Math.Sin(ang)),Y2=Y(cy-r1*Math.Cos(ang)),
                Stroke=Gfx.Br("#E8EAEC"), StrokeThickness=3*0.8,
                StrokeStartLineCap=PenLineCap.Round, StrokeEndLineCap=PenLineCap.Round,
                IsHitTestVisible=false
            }, 0, 0, double.NaN, double.NaN);
        }
    }
    /// <summary>
    /// Converts a center point to the top-left corner that Pl expects.
    /// </summary>
    HSlide Slide(double cx,double cy,double w,double h,int positions) =>
        Pl(new HSlide { Positions=positions }, cx-w/2, cy-h/2, w, h);

    void Build()
    {
        // Chrome body
        var body=new Border
        {
            Background=Gfx.Lin(new Point(0,0),new Point(0,1),(0,"#FAFBFB"),(0.5,"#8A9196"),(1,"#D5D9DB")),
            CornerRadius=new CornerRadius(7),
            BorderBrush=Gfx.Br("#1E2022"), BorderThickness=new Thickness(1.5),
            Effect=new DropShadowEffect{Color=Colors.Black,BlurRadius=18,ShadowDepth=6,Opacity=.7}
        };
        Pl(body,4,10,1538,462);
        // Face panel
        Pl(new Border{Background=Gfx.Vert("#0B0B0D","#050506"),CornerRadius=new CornerRadius(4),IsHitTestVisible=false},16,24,1514,436);
        Pl(new Rectangle{Fill=Gfx.Vert("#00000000","#2A2A2E"),IsHitTestVisible=false},16,372,1514,88);
        Pl(new Rectangle{Fill=Gfx.Vert("#30FFFFFF","#00FFFFFF"),IsHitTestVisible=false},16,24,1514,60);
        // racing stripes
        for (int i=0;i<3;i++)
        {
            Stripe(250+i*34,118,332+i*34,34,13);
            Stripe(26,366+i*30,112,292+i*30,11);
        }

        meter=Pl(new SMeterControl { Kind=MeterKind.Magnum },83,128,262,262);
        Txt("A",442,138,24,20); Txt("B",440,96,24,20); Txt("C",460,62,24,20); Txt("D",500,40,24,20);
        Txt("E",545,36,24,20); Txt("F",580,62,24,20); Txt("G",604,98,24,20); Txt("H",604,142,24,20);

        kBand=KnobP(KnobKind.MagKnob,505,118,118,null!);
        // Eight detents from -120 degrees in 34.3-degree steps reach about +120. A value v maps to
        // band round(v*7) and Refresh divides by 7, so 3/7 round-trips to 3.
        kBand.Steps=8; kBand.StepStart=-120; kBand.StepDeg=34.3;
        kBand.ValueChanged+=v=>C.MagBand=(int)Math.Round(v*7);
        Txt("PA",655,90,40,20); Txt("FM",685,52,40,20); Txt("AM",729,40,40,20); Txt("USB",786,52,50,20); Txt("LSB",818,90,50,20);

        kMode=KnobP(KnobKind.MagKnob,725,122,118,null!);
        // Five detents at -72, -36, 0, 36 and 72 degrees; the value maps to 0..4 the same way, and
        // Refresh divides by 4.
        kMode.Steps=5; kMode.StepStart=-72; kMode.StepDeg=36;
        kMode.ValueChanged+=v=>C.MagMode=(int)Math.Round(v*4);
        Txt("MAGNUMRADIO.com",1010,36,260,20,"#FFFFFF");

        // FM display panel
        Pl(new Border{Background=Gfx.Vert("#0B1230","#060A1E"),CornerRadius=new CornerRadius(3),BorderBrush=Gfx.Br("#1B2240"),BorderThickness=new Thickness(2),IsHitTestVisible=false},868,60,392,94);
        freq=Pl(new FreqDisplay { SegColor="#2F7BFF", GhostColor="#2F7BFF" },884,70,360,74);
        freq.Effect=new DropShadowEffect{Color=Gfx.C("#2F7BFF"),BlurRadius=10,ShadowDepth=0,Opacity=.8};
        Txt("MHz",1288,130,50,18);

        // LCD panel
        Pl(new Border{Background=Gfx.Vert("#17308C","#0F2266"),CornerRadius=new CornerRadius(3),BorderBrush=Gfx.Br("#1B2240"),BorderThickness=new Thickness(2),IsHitTestVisible=false},1368,60,106,94);
        disp=Pl(new SevenSegDisplay { SegColor="#6FA6FF", GhostColor="#2F7BFF", Skew=6 },1378,68,86,78);
        disp.Effect=new DropShadowEffect{Color=Gfx.C("#2F7BFF"),BlurRadius=10,ShadowDepth=0,Opacity=.8};
        Txt("FREQUENCY",1405,168,200,24);

        // side text
        var side=Label("ENGINEERED FOR THE AMERICAN ROAD",X(1522),Y(52),336,10.4,"#E8EAEC",true,TextAlignment.Left,false,"Segoe UI");
        // The rotation turns about the label's top-left corner, so the text runs downward near the
        // right edge.
        side.RenderTransform=new RotateTransform(90);

        // NB row
        Txt("NB",525,206,40,19);
        Txt("OFF",452,244,50,19); Txt("NB+",598,244,50,19);
        sNb=Slide(525,266,84,42,3);
        sNb.PositionChanged+=p=>C.SetMagNb(p);
        Txt("OFF",632,244,50,19); Txt("R.B.",760,244,50,19);
        sRb=Slide(693,266,84,42,2);
        sRb.PositionChanged+=p=>C.SetMagRoger(p==1);
        Txt("TOP GUN™",872,188,170,19); Txt("MODULATOR",872,208,200,19);
        Txt("OFF",820,244,50,19); Txt("ON",936,244,50,19);
        sTop=Slide(878,266,84,42,2);
        sTop.PositionChanged+=p=>C.SetMagTopGun(p==1);
        Txt("DIMMER",1050,190,120,19); Txt("MED",1050,212,60,19);
        Txt("LO",996,244,40,19); Txt("HI",1108,244,40,19);
        sDim=Slide(1050,262,84,42,3);
        // Slider stops 0..2 become dimmer levels 1..3; Refresh subtracts 1 going back.
        sDim.PositionChanged+=p=>C.SetMagDim(p+1);
        Txt("OFF",1160,240,50,19); Txt("+10kHz",1288,238,80,19);
        sPlus=Slide(1222,262,84,42,2);
        sPlus.PositionChanged+=p=>C.SetMagPlus10(p==1);

        double ky=402;
        Txt("VOL  ⊙  SQL",497,306,190,20);
        Txt("(OFF)",436,438,44,11,"#B8BEC2");
        Ticks(497,ky,66,76);
        // Ring and smaller knob share a center: the 112-wide ring outside, the 66-wide knob
        // inside.
        kVol=KnobP(KnobKind.MagRing,497,ky,112,v=>C.Volume=v);
        kSql=KnobP(KnobKind.MagKnob,497,ky,66,v=>C.Squelch=v);

        Txt("MIC-G  ⊙  RF-G",660,306,200,20);
        Ticks(660,ky,66,76);
        kMic=KnobP(KnobKind.MagRing,660,ky,112,v=>C.MicGain=v);
        kRf=KnobP(KnobKind.MagKnob,660,ky,66,v=>C.RfGain=v);

        Txt("PWR  ⊙  AMT",826,306,190,20);
        Ticks(826,ky,66,76);
        kPwr=KnobP(KnobKind.MagRing,826,ky,112,v=>C.MagPwr=v);
        kAmt=KnobP(KnobKind.MagKnob,826,ky,66,v=>C.MagAmt=v);

        Txt("VOL  ⊙  DEL",1006,306,190,20);
        Txt("(OFF)",940,436,44,11,"#B8BEC2");
        Ticks(1006,ky,66,76);
        kEv=KnobP(KnobKind.MagRing,1006,ky,112,v=>C.MagEchoVol=v);
        kEd=KnobP(KnobKind.MagKnob,1006,ky,66,v=>C.MagEchoDel=v);

        Txt("FINE  ⊙  COR",1186,300,190,20);
        Ticks(1186,ky-4,66,76);
        kFine=KnobP(KnobKind.MagRing,1186,ky-4,112,v=>C.MagFine=v);
        kCor=KnobP(KnobKind.MagKnob,1186,ky-4,66,v=>C.MagCor=v);

        // CH knob
        kCh=ChannelKnob(KnobKind.ChannelMag, X(1405), Y(310), 156.8, false);
    }

    protected override void Refresh()
    {
        var s=C.S;
        bool on=C.Power;
        // Level 3 gives full brightness, 2 gives 0.65, and anything else, level 1 included, gives
        // 0.35.
        double dim=s.MagDim switch { 3=>1.0, 2=>0.65, _=>0.35 };
        disp.On=on; disp.Dim=dim; disp.Number=C.EffChannel;
        freq.On=on; freq.Dim=dim; freq.Text=C.MagFreqText;
        meter.Lit=on;
        kVol.Value=C.Volume; kSql.Value=C.Squelch; kMic.Value=C.MicGain; kRf.Value=C.RfGain;
        kPwr.Value=s.MagPwr; kAmt.Value=s.MagAmt; kEv.Value=s.MagEchoVol; kEd.Value=s.MagEchoDel;
        kFine.Value=s.MagFine; kCor.Value=s.MagCor;
        kBand.Value=s.MagBand/7.0; kMode.Value=s.MagMode/4.0;
        // Nine degrees per channel, so channel 5 turns the knob 45 degrees.
        kCh.Angle=C.Channel*9;
        // Setting HSlide.Position raises no PositionChanged, so writing state back does not call
        // the controller again.
        sNb.Position=s.MagNb; sRb.Position=s.RogerBeep?1:0; sTop.Position=s.MagTopGun?1:0;
        sDim.Position=s.MagDim-1; sPlus.Position=s.MagPlus10?1:0;
    }

    public override void Tick()
    {
        var en=C.Engine;
        // Power off parks the needle at 0. On transmit, TxLevel 0 gives 0.55 and 1 gives 0.9; on
        // receive, RxLevel is used as is.
        double target = !C.Power ? 0 : (C.Tx ? 0.55+0.35*en.TxLevel : en.RxLevel);
        // Closes 35% of the gap each tick: from 0 toward 0.9 the needle reads 0.315, then about
        // 0.52.
        needle += (target-needle)*0.35;
        meter.Level=needle;
    }
}
