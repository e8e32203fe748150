/*
 * Builds a fixed echo-unit face on a 420×156 panel from shapes and labels. Almost all of them have
 * hit testing turned off, so only the EAR knob and the ON switch take input. The knob writes
 * C.EchoLevel and the two-position switch writes C.EchoOn. Refresh copies those controller values
 * back into the controls. Tick lights three LEVEL lamps from the engine's transmit level, but only
 * while echo is on and the radio is transmitting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CbSimulator
{
    // Echo chamber EC-980 (retro): metal disc on the left, LEVEL lights and EAR knob (outer
    // scale 0..8) in the middle; on the right the brand "SADELTA®" in green, the ON switch and
    // the ECHO CHAMBER badge in script.
    public sealed class EchoPanel : CbPanel
    {
        private KnobControl knob;
        private RockerSwitch swOn;
        private readonly Rectangle[] seg = new Rectangle[3];
        /// <summary>
        /// Starts at -1, which Tick never computes, so the first Tick always paints the lamps.
        /// </summary>
        private int lastLit = -1;

        /// <summary>
        /// These pair with OffCol by index, so lamp i uses OnCol[i] when lit and OffCol[i] when
        /// dark. The third lamp lights red.
        /// </summary>
        private static readonly string[] OnCol  = { "#3CFF5E", "#2BD14F", "#FF4A3A" };
        private static readonly string[] OffCol = { "#143B1D", "#123118", "#3A1410" };

        /// <summary>
        /// Build must run before Refresh, because Refresh reads knob and swOn, which Build assigns.
        /// </summary>
        public EchoPanel(CbController c) : base(c, 420, 156) { Build(); Refresh(); }

        // Phillips screw with a crosshair groove (decoration).
        private void Screw(double cx, double cy, double d)
        {
            var halo = new Ellipse
            {
                Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#8A8A8A"), (.5, "#3A3A3A"), (1, "#151515")),
                Stroke = Gfx.Br("#0A0A0A"), StrokeThickness = 1, IsHitTestVisible = false
            };
            Add(halo, cx - d / 2, cy - d / 2, d, d);
            // Each arm reaches 32% of the diameter from the centre, so d = 24 gives a = 7.68 and a
            // cross about 15.4 px wide.
            double a = d * .32;
            var h = new Line { X1 = -a, Y1 = 0, X2 = a, Y2 = 0, Stroke = Gfx.Br("#C8C8C8"), StrokeThickness = 2, IsHitTestVisible = false };
            // Both lines are defined around their own origin, so they are added at the screw
            // centre.
            Add(h, cx, cy);
            var v = new Line { X1 = 0, Y1 = -a, X2 = 0, Y2 = a, Stroke = Gfx.Br("#C8C8C8"), StrokeThickness = 2, IsHitTestVisible = false };
            Add(v, cx, cy);
        }

        private void Build()
        {
            // Body: slightly trapezoidal + keying bottom face (3D metal look).
            var body = new Polygon
            {
                Points = new PointCollection { new Point(30, 4), new Point(390, 4), new Point(420, 36), new Point(0, 36) },
                Fill = Gfx.Vert("#2B2B2B", "#161616"),
                Stroke = Gfx.Br("#3A3A3A"), StrokeThickness = 1, IsHitTestVisible = false
            };
            // The top face runs from y 4 to 36, and the front face below starts where it ends.
            Add(body, 0, 0);
            Add(new Border
            {
                Background = Gfx.Vert("#141414", "#050505"),
                CornerRadius = new CornerRadius(0, 0, 7, 7),
                BorderBrush = Gfx.Br("#3E3E3E"), BorderThickness = new Thickness(1.5),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 16, ShadowDepth = 6, Opacity = .8 },
                IsHitTestVisible = false
            }, 0, 36, 420, 112);
            // A thin highlight sits exactly on the seam between the top and the front.
            var hl = new Rectangle { Fill = Gfx.Horiz("#40FFFFFF", "#D8D8D8"), IsHitTestVisible = false };
            Add(hl, 0, 36, 420, 1.5);

            // Screws – decoration.
            Screw(22, 66, 24);
            Screw(396, 112, 24);

            Label("EC-980", 40, 44, 110, 22, "#33B35A", true, TextAlignment.Left);

            // Left side: metal disc.
            var disc = new Ellipse
            {
                Fill = Gfx.Lin(new Point(0, 0), new Point(1, 1), (0, "#F2F2F2"), (.5, "#8C9296"), (1, "#3A3E40")),
                Stroke = Gfx.Br("#111111"), StrokeThickness = 1.5, IsHitTestVisible = false
            };
            Add(disc, 36, 78, 70, 70);

            // Small indicator scale around the disc (marking).
            for (int i = 0; i < 36; i++)
            {
                // There are 36 ticks, one every 10°, running from radius 28 to 34 around (71,
                // 113). That point is the disc's centre: 36 + 35 and 78 + 35.
                double a = i * 10 * Math.PI / 180;
                var t = new Line
                {
                    X1 = 71 + 28 * Math.Sin(a), Y1 = 113 - 28 * Math.Cos(a),
                    X2 = 71 + 34 * Math.Sin(a), Y2 = 113 - 34 * Math.Cos(a),
                    Stroke = Gfx.Br("#555555"), StrokeThickness = 1, IsHitTestVisible = false
                };
                Add(t, 0, 0);
            }

            // Knob on the disc and its center.
            var b = new Ellipse
            {
                Fill = Gfx.Rad((0, "#C8CCCF"), (1, "#5A6064")),
                Stroke = Gfx.Br("#222222"), IsHitTestVisible = false
            };
            // The knob (52 + 19, 94 + 19) and its dot (62 + 9, 104 + 9) are also centred on (71,
            // 113).
            Add(b, 52, 94, 38, 38);
            var dot = new Ellipse
            {
                Fill = Gfx.Rad((0, "#2A2A2A"), (1, "#050505")),
                IsHitTestVisible = false
            };
            Add(dot, 62, 104, 18, 18);

            // Transmit lights.
            for (int i = 0; i < 3; i++)
            {
                // Lamps are 26 px wide on a 28 px pitch, at x = 126, 154 and 182, with 2 px gaps
                // between them.
                seg[i] = Add(new Rectangle { Fill = Gfx.Br(OffCol[i]), IsHitTestVisible = false }, 126 + i * 28, 56, 26, 13);
            }
            Label("—  LEVEL  —", 120, 70, 92, 11, "#EDEDED", true, TextAlignment.Center);

            // LEVEL meter: black dial + steel knob.
            var pill = new Ellipse
            {
                Fill = Gfx.Br("#050505"), Stroke = Gfx.Br("#3A3A3A"), StrokeThickness = 2, IsHitTestVisible = false
            };
            // The dial, steel knob and core are concentric around (148, 112): 128 + 20, 136 + 12
            // and 142 + 6 on x.
            Add(pill, 128, 92, 40, 40);
            var pillKnob = new Ellipse
            {
                Fill = Gfx.Rad((0, "#E6E6E6"), (1, "#6C7276")), IsHitTestVisible = false
            };
            Add(pillKnob, 136, 100, 24, 24);
            var pillCore = new Ellipse
            {
                Fill = Gfx.Rad((0, "#1A1A1A"), (1, "#000000")), IsHitTestVisible = false
            };
            Add(pillCore, 142, 106, 12, 12);

            var rx = new Ellipse
            {
                Fill = Gfx.Br("#2A2A2A"), IsHitTestVisible = false
            };
            Add(rx, 116, 90, 7, 7);

            // EAR knob: large knob with numbers 0..8 in a circle (33.75° per number).
            Label("EAR", 118, 126, 40, 11, "#EDEDED", true, TextAlignment.Left);

            // Brand and script badges near the EAR knob.
            Label("ECHO CHAMBER", 178, 122, 160, 17, "#EDEDED", false, TextAlignment.Left, true, "Segoe Script");
            // The numerals below are laid out around (262, 100), the same point passed here.
            knob = Knob(KnobKind.Ribbed, 262, 100, 60, v => C.EchoLevel = v);

            for (int n = 0; n <= 8; n++)
            {
                // The angle runs from -135° to +135° (8 × 33.75 = 270°) and is measured clockwise
                // from straight up, since x uses sin and y subtracts cos. For example, n = 4 gives
                // 0°, which places the 4 at (262, 56).
                double a = (-135 + n * 33.75) * Math.PI / 180;
                double r = 44, cx = 262 + r * Math.Sin(a), cy = 100 - r * Math.Cos(a);
                Label(n.ToString(), cx - 8, cy - 8, 16, 12, "#EDEDED", true, TextAlignment.Center);
            }

            // Brand on the right, above the ON switch.
            Label("SADELTA", 312, 48, 100, 17, "#33B35A", true, TextAlignment.Left, true, "Segoe UI");
            Label("®", 396, 44, 16, 9, "#33B35A", true, TextAlignment.Center);

            // Right side: ON switch (vertical lever, knurled thumb knob, 2 positions).
            swOn = Add(new RockerSwitch { Kind = SwitchKind.Zodiac, Positions = 2 }, 360, 74, 28, 56);
            // Position 1 means on and 0 means off, the same mapping Refresh uses.
            swOn.PositionChanged += p => C.EchoOn = p == 1;
            Label("ON", 326, 120, 30, 11, "#EDEDED", true, TextAlignment.Right, true);
        }

        protected override void Refresh()
        {
            knob.Value = C.EchoLevel;
            swOn.Position = C.EchoOn ? 1 : 0;
        }

        public override void Tick()
        {
            // The level counts as 0 unless echo is on and the radio is transmitting.
            double s = C.EchoOn && C.Tx ? C.Engine.TxLevel : 0;
            // The thresholds are strict. For example, 0.5 lights two lamps, 0.08 lights none and
            // 0.71 lights all three.
            int lit = s > 0.7 ? 3 : s > 0.35 ? 2 : s > 0.08 ? 1 : 0;
            // The brushes are only reassigned when the number of lit lamps changes.
            if (lit == lastLit) return;
            lastLit = lit;
            // Lamps light from left to right, so lamp i is lit when i < lit.
            for (int i = 0; i < 3; i++) seg[i].Fill = Gfx.Br(i < lit ? OnCol[i] : OffCol[i]);
        }
    }
}
