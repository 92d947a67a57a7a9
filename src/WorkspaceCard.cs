/*
 * Paints a panel's background as a rounded card with a faint drop shadow. The radius, fill and
 * edge colours are fields read on every paint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Privovik.Pos {
    internal sealed class WorkspaceCard : Panel {
        internal int Radius=14;
        internal Color FillColor=Color.White;
        internal Color EdgeColor=Brand.Line;
        internal WorkspaceCard() {
            Dock=DockStyle.Fill; DoubleBuffered=true; ResizeRedraw=true; BackColor=Color.White;
            Padding=new Padding(16); Margin=new Padding(6);
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            // Below 12 pixels there is no room for the radius and inset, so nothing is drawn.
            if(Width<12 || Height<12) return;
            var g=e.Graphics; g.SmoothingMode=SmoothingMode.AntiAlias;
            // Corners outside the card take the parent's colour so they blend in, or the ice
            // colour if the parent is transparent or missing.
            Color back=Parent!=null && Parent.BackColor!=Color.Transparent ? Parent.BackColor : Brand.Ice;
            g.Clear(back);
            // The inset leaves room on the right and bottom for the shadow, which is offset by 1
            // and 2 pixels.
            var r=new Rectangle(1,1,Width-4,Height-5);
            using(var shadow=Brand.RoundedRect(new Rectangle(r.X+1,r.Y+2,r.Width,r.Height),Radius))
                using(var b=new SolidBrush(Color.FromArgb(14,15,23,42))) g.FillPath(b,shadow);
            using(var p=Brand.RoundedRect(r,Radius)) {
                using(var b=new SolidBrush(FillColor)) g.FillPath(b,p);
                using(var pen=new Pen(EdgeColor,1)) g.DrawPath(pen,p);
            }
        }
    }
}
