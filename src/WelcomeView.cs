/*
 * Draws a fixed 1200×570 welcome screen and scales it to fit the panel, centred with blank margins
 * on the long side. Most of the screen is painted in OnPaintBackground under a translate-and-scale
 * transform. The button, the contact labels and the website link are real child controls that
 * Arrange places with the same scale and offsets. Arrange runs on every resize and sets scale,
 * left and top, which painting reads, so paint and layout stay aligned.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Privovik.Pos {
    internal sealed class WelcomeView : Panel {
        /// <summary>
        /// Design canvas size; every coordinate below is in this space.
        /// </summary>
        private const int W = 1200, H = 570;
        private float scale; private int left; private int top;
        static readonly Image Counter = Image.FromFile(Path.Combine(Brand.Assets,"login-retail.jpg"));
        static readonly Color Amber = Color.FromArgb(210, 151, 49);
        internal readonly Button Continue;
        private readonly Label phone, email;
        private readonly LinkLabel website;
        public WelcomeView(Action next) {
            DoubleBuffered=true; ResizeRedraw=true; Dock=DockStyle.Fill; BackColor=Color.White;
            AccessibleName="Welcome to Privovik Biashara POS Systems. Sell easily, manage stock and keep receipts.";
            // AutoSize is turned off so the bounds set in Position are not overridden by the text
            // size.
            Continue=Brand.Button("Continue to AldaRo",next,true);
            Continue.AutoSize=false; Continue.FlatAppearance.BorderSize=0; Continue.Padding=Padding.Empty;
            phone=Contact("+254 700 000 111"); email=Contact("contact@shop-studio.example");
            website=new LinkLabel {Text="www.shop-studio.example",AutoSize=false,TextAlign=System.Drawing.ContentAlignment.MiddleLeft,BackColor=Color.White,LinkColor=Brand.Teal,AccessibleName="Privovik Biashara website"};
            website.LinkClicked+=delegate {
                // UseShellExecute lets the shell open the URL in the default browser; if no
                // handler exists, the Win32Exception shows the address instead.
                try { Process.Start(new ProcessStartInfo("https://www.shop-studio.example") {UseShellExecute=true}); }
                catch(System.ComponentModel.Win32Exception) { MessageBox.Show(this,"Open www.shop-studio.example in your browser.","Website"); }
            };
            Controls.AddRange(new Control[] {Continue,phone,email,website});
            // Arrange runs once here so the controls are placed before the first resize event.
            Resize+=delegate {Arrange();}; Arrange();
        }
        private static Label Contact(string text){
            return new Label {Text=text,TextAlign=ContentAlignment.MiddleLeft,BackColor=Color.White,ForeColor=Brand.Navy};
        }
        /// <summary>
        /// Maps a design rectangle to pixels; the height is rounded up so scaled text is not
        /// clipped.
        /// </summary>
        private void Position(Control c,int x,int y,int w,int h,int fontSize) {
            c.SetBounds(left+(int)(x*scale), top+(int)(y*scale), (int)(w*scale), (int)Math.Ceiling(h*scale));
            // A design size in pixels becomes points at 0.75, with an 8-point floor: 21 at scale 1
            // gives 15.75.
            float size=Math.Max(8f, fontSize*scale*0.75f);
            // The 0.1 tolerance stops a new font being made on each tiny resize.
            if(Math.Abs(c.Font.Size-size)>0.1) {
                // Tag marks that the current font was made here, so the control's first font is
                // left alone and only later replacements are disposed.
                Font f=c.Font; c.Font=Brand.Type(size,true); if(c.Tag!=null) f.Dispose(); c.Tag=true;
            }
        }
        private void Arrange() {
            // The smaller ratio keeps the whole canvas visible: an 1800×570 client gives min(1.5,
            // 1) = 1, then left = 300 and top = 0.
            scale=Math.Min(ClientSize.Width/(float)W, ClientSize.Height/(float)H);
            // A zero-width or zero-height client gives scale 0; layout is skipped and painting
            // stops after clearing.
            if(scale<=0) return;
            left=(int)((ClientSize.Width-W*scale)/2); top=(int)((ClientSize.Height-H*scale)/2);
            Position(Continue,404,506,392,49,21);
            Position(phone,58,433,153,26,15); Position(email,218,433,150,26,15); Position(website,373,433,190,26,15);
        }
        /// <summary>
        /// Pixel units make the size a design value, so the graphics transform scales the text with
        /// the canvas.
        /// </summary>
        private static void Type(Graphics g,string value,int x,int y,int w,int h,int size,Color color,bool bold=true,bool center=true) {
            using(var f=new Font("Plus Jakarta Sans",size,bold?FontStyle.Bold:FontStyle.Regular,GraphicsUnit.Pixel))
                using(var b=new SolidBrush(color)) using(var sf=new StringFormat {Alignment=center?StringAlignment.Center:StringAlignment.Near,LineAlignment=StringAlignment.Center}) g.DrawString(value,f,b,new RectangleF(x,y,w,h),sf);
        }
        private static void Box(Graphics g,int x,int y,int w,int h,int r,Color fill,Color edge) {
            using(var p=Brand.RoundedRect(new Rectangle(x,y,w,h),r)) {
                using(var b=new SolidBrush(fill)) g.FillPath(b,p); using(var pen=new Pen(edge)) g.DrawPath(pen,p);
            }
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            // The graphics state is saved and restored in finally so the transform and quality
            // settings do not outlast this paint.
            var g=e.Graphics; g.Clear(Color.White); if(scale<=0) return; var st=g.Save();
            try {
                g.TranslateTransform(left,top); g.ScaleTransform(scale,scale); g.SmoothingMode=SmoothingMode.AntiAlias; g.InterpolationMode=InterpolationMode.HighQualityBicubic;
                // Crops a 555-pixel-tall band, starting 285 pixels down the photo, into the top
                // 345 design units.
                g.DrawImage(Counter,new Rectangle(0,0,W,345),new Rectangle(0,285,Counter.Width,555),GraphicsUnit.Pixel);
                Type(g,"Welcome to",36,10,690,39,29,Brand.Navy);
                g.DrawImage(Brand.Logo,Brand.Fit(Brand.Logo,new Rectangle(109,54,548,112)));
                Box(g,277,173,210,34,16,Brand.Teal,Brand.Teal); Type(g,"AldaRo",277,173,210,34,20,Color.White);
                Type(g,"Sales, stock and receipts in one till",36,209,690,37,27,Brand.Navy);
                Type(g,"A simple, reliable POS for small businesses.",36,246,690,28,19,Brand.Navy,false);
                string[] ic={"sales","stock","receipt"}, lab={"Sell easily","Manage stock","Keep receipts"};
                // Icon centres fall at 156, 352 and 548; the 46-wide box and the 178-wide label
                // are centred on each.
                for(int i=0;i<3;i++) { int x=156+196*i;
                    Box(g,x-23,279,46,32,9,Brand.Ice,Brand.Line); LoginView.Icon(g,ic[i],Brand.Teal,x-12,282,25);
                    Type(g,lab[i],x-89,311,178,26,16,Brand.Navy);
                }
                using(var mound=new GraphicsPath()) {
                    // The curve starts and ends 5 units outside the canvas, and the fill runs down
                    // to 600, past the 570 height, so no edge gap shows.
                    mound.AddBezier(-5,495,305,626,917,626,1205,495); mound.AddLine(1205,495,1205,600); mound.AddLine(1205,600,-5,600); mound.CloseFigure();
                    using(var b=new SolidBrush(Brand.Teal)) g.FillPath(b,mound);
                    using(var pen=new Pen(Amber,7)) g.DrawBezier(pen,-5,495,305,626,917,626,1205,495);
                }
                Box(g,36,353,536,126,17,Color.White,Brand.Line); Box(g,59,344,157,34,12,Brand.Teal,Brand.Teal);
                Type(g,"Contact us",59,344,157,34,19,Color.White);
                Type(g,"Privovik Biashara POS & Software Studio",58,382,450,23,16,Brand.Navy,true,false);
                // These headings share x positions with the phone, email and website controls that
                // Arrange places 22 units lower.
                Type(g,"Call / WhatsApp",58,411,154,24,15,Brand.Teal,false,false); Type(g,"Email",218,411,145,24,15,Brand.Teal,false,false); Type(g,"Website",373,411,183,24,15,Brand.Teal,false,false);
                Box(g,592,353,572,126,17,Color.FromArgb(255,250,241),Color.Wheat);
                Type(g,"Upgrade your PRIVOVIK",614,360,525,32,24,Brand.Navy,true,false);
                Type(g,"Start with Mwanzo and grow as your business grows.",614,393,526,24,16,Brand.Navy,false,false);
                string[] plan={"Mwanzo","Duka Bora","Biashara Pro"};
                // Cards sit at 615, 795 and 975; only the first is filled teal, and chevrons go
                // only between cards.
                for(int i=0;i<3;i++) { int x=615+180*i; Box(g,x,427,148,35,11,i==0?Brand.Teal:Color.White,i==0?Brand.Teal:Color.Wheat);
                    Type(g,plan[i],x,427,148,35,17,i==0?Color.White:Brand.Navy); if(i<2) Type(g,"›",x+149,426,30,35,25,Brand.Teal); }
            } finally { g.Restore(st); }
        }
    }
}
