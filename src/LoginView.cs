/*
 * Builds the till's lock screen: a centred white card with a logo, an account list, a masked PIN
 * box and an Unlock button, filling its parent. Pressing Unlock runs SignIn. SignIn reads the
 * chosen account and the PIN, asks the shop to check them, and on success reports through the
 * signedIn callback whether the owner signed in. A failure comes back as an exception that carries
 * the message to show. The class also holds a static painter, independent of the view's state,
 * that draws small line icons by name, scaled into any square.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Privovik.Pos {
    internal sealed class LoginView : Panel {
        /// <summary>
        /// The button whose press runs SignIn; it is internal so code outside the view can reach
        /// it.
        /// </summary>
        internal readonly Button Unlock;
        private readonly Shop shop;
        /// <summary>
        /// Called once per successful sign-in, with true for the owner account and false for the
        /// cashier, as the tests check.
        /// </summary>
        private readonly Action<bool> signedIn;
        private readonly ComboBox account;
        private readonly TextBox pin;
        /// <summary>
        /// The accounts come from the shop, Cashier first, and the first is chosen.
        /// </summary>
        public LoginView(Shop shop,Action<bool> signedIn) {
            this.shop=shop; this.signedIn=signedIn;
            Dock=DockStyle.Fill; BackColor=Brand.Ice;
            var card=new FlowLayoutPanel {FlowDirection=FlowDirection.TopDown,WrapContents=false,AutoSize=true,
                Padding=new Padding(Brand.S(28)),BackColor=Color.White,Anchor=AnchorStyles.None};
            card.Controls.Add(Brand.Mark(Brand.Logo,Brand.S(260),Brand.S(70)));
            card.Controls.Add(Caption("Unlock till",18,true,Brand.Ink));
            card.Controls.Add(Caption(shop.Name,11,false,Brand.Muted));
            // DropDownList keeps the choice to the listed accounts, so SelectedItem is always one
            // of them; the AccessibleName is what the tests search by.
            account=new ComboBox {DropDownStyle=ComboBoxStyle.DropDownList,Width=Brand.S(270),Font=Brand.Type(11),AccessibleName="Account",Margin=new Padding(4,2,4,10)};
            // Selecting index 0 needs the shop to return at least one account; an empty list makes
            // this assignment throw.
            account.Items.AddRange(shop.LoginAccounts().ToArray()); account.SelectedIndex=0;
            // MaxLength 8 caps the length shown in the caption; whether the text is digits, and
            // the lower bound of 4, are not checked in this view.
            pin=new TextBox {UseSystemPasswordChar=true,MaxLength=8,Font=Brand.Type(14),AccessibleName="PIN"};
            Unlock=Brand.Button("Unlock till",SignIn,true);
            Unlock.Margin=new Padding(4,14,4,4);
            card.Controls.Add(Caption("Account",10,true,Brand.Navy)); card.Controls.Add(account);
            // The PIN box is added as wrapped by Brand.InputShell, not on its own.
            card.Controls.Add(Caption("PIN · 4–8 digits",10,true,Brand.Navy)); card.Controls.Add(Brand.InputShell(pin,270));
            card.Controls.Add(Unlock);
            // A one-cell table with a 100% column and a 100% row holds the card, which is anchored
            // to no side, in the middle of the view; AutoScroll adds scroll bars when the view is
            // smaller than the card.
            var center=new TableLayoutPanel {Dock=DockStyle.Fill,ColumnCount=1,RowCount=1,AutoScroll=true,BackColor=Color.Transparent};
            center.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100)); center.RowStyles.Add(new RowStyle(SizeType.Percent,100));
            center.Controls.Add(card); Controls.Add(center);
        }
        private static Label Caption(string text,float size,bool bold,Color color) {
            return new Label {Text=text,AutoSize=true,Font=Brand.Type(size,bold),ForeColor=color,Margin=new Padding(4,4,8,4)};
        }
        /// <summary>
        /// Lets the host put the caret in the PIN box, for example after the view is shown.
        /// </summary>
        internal void FocusPin() { pin.Focus(); }
        /// <summary>
        /// A wrong or empty PIN clears the box, puts the caret back and throws the message that
        /// Unlock shows; signedIn is called only for the right PIN.
        /// </summary>
        internal void SignIn() {
            // The cast holds because the list is filled only with Shop.Account items.
            var chosen=(Shop.Account)account.SelectedItem; string entered=pin.Text;
            // The empty check comes first, so a blank PIN never reaches shop.Login; on success the
            // method returns before the box is cleared.
            if(entered!="" && shop.Login(chosen.IsOwner,entered)) { signedIn(chosen.IsOwner); return; }
            pin.Clear(); pin.Focus();
            // chosen becomes text through its ToString, which the tests show gives Cashier or
            // Owner.
            throw new InvalidOperationException(entered=="" ? "Enter your PIN." : "That PIN does not open the "+chosen+" account.");
        }

        /// <summary>
        /// Line glyphs in the size × size square at (x, y); a name not listed draws nothing.
        /// </summary>
        internal static void Icon(Graphics g,string name,Color color,int x,int y,int size) {
            // at and box map fractions of the square to pixels: with x=10, y=20 and size=40,
            // at(.5f,.25f) is (30,30).
            Func<float,float,PointF> at=(fx,fy) => new PointF(x+fx*size,y+fy*size);
            Func<float,float,float,float,RectangleF> box=(fx,fy,fw,fh) => new RectangleF(x+fx*size,y+fy*size,fw*size,fh*size);
            // The caller's smoothing mode is saved and restored at the end, so drawing an icon
            // leaves the Graphics as it was.
            var smoothing=g.SmoothingMode; g.SmoothingMode=SmoothingMode.AntiAlias;
            // The stroke grows with the icon but never drops below 1.5: size 22 gives 2, and size
            // 11 gives 1.5.
            using(var pen=new Pen(color,Math.Max(1.5f,size/11f)) {LineJoin=LineJoin.Round,StartCap=LineCap.Round,EndCap=LineCap.Round})
            using(var fill=new SolidBrush(color)) {
                switch(name) {
                case "sales": // a shopping cart
                    g.DrawLines(pen,new[] {at(.05f,.15f),at(.2f,.15f),at(.32f,.65f),at(.82f,.65f),at(.92f,.3f),at(.25f,.3f)});
                    g.FillEllipse(fill,box(.3f,.75f,.14f,.14f)); g.FillEllipse(fill,box(.7f,.75f,.14f,.14f)); break;
                case "stock": // a parcel
                    g.DrawRectangle(pen,x+.12f*size,y+.3f*size,.76f*size,.58f*size);
                    g.DrawLines(pen,new[] {at(.12f,.3f),at(.25f,.1f),at(.75f,.1f),at(.88f,.3f)}); g.DrawLine(pen,at(.5f,.1f),at(.5f,.45f)); break;
                case "receipt": // a slip with a torn foot
                    g.DrawLines(pen,new[] {at(.2f,.9f),at(.2f,.08f),at(.8f,.08f),at(.8f,.9f),at(.7f,.82f),at(.6f,.9f),at(.5f,.82f),at(.4f,.9f),at(.3f,.82f),at(.2f,.9f)});
                    // Three text lines, .17 of the size apart, at heights .28, .45 and .62.
                    for(int i=0;i<3;i++) g.DrawLine(pen,at(.32f,.28f+.17f*i),at(.68f,.28f+.17f*i)); break;
                case "reports": // a bar chart
                    g.DrawLine(pen,at(.1f,.9f),at(.9f,.9f));
                    g.DrawLine(pen,at(.25f,.9f),at(.25f,.55f)); g.DrawLine(pen,at(.5f,.9f),at(.5f,.2f)); g.DrawLine(pen,at(.75f,.9f),at(.75f,.4f)); break;
                case "gear": // a cog
                    // Eight spokes, one every 45 degrees, run from radius .3 to .44 around the
                    // centre and form the teeth.
                    for(int i=0;i<8;i++) { double a=i*Math.PI/4; g.DrawLine(pen,at(.5f+.3f*(float)Math.Cos(a),.5f+.3f*(float)Math.Sin(a)),at(.5f+.44f*(float)Math.Cos(a),.5f+.44f*(float)Math.Sin(a))); }
                    g.DrawEllipse(pen,box(.22f,.22f,.56f,.56f)); g.DrawEllipse(pen,box(.4f,.4f,.2f,.2f)); break;
                case "help": // a question mark in a ring
                    // The arc starts at 180 degrees and sweeps 270 clockwise, making the hook
                    // above the stem.
                    g.DrawEllipse(pen,box(.06f,.06f,.88f,.88f)); g.DrawArc(pen,box(.36f,.24f,.28f,.26f),180,270);
                    g.DrawLine(pen,at(.5f,.5f),at(.5f,.6f)); g.FillEllipse(fill,box(.45f,.68f,.1f,.1f)); break;
                case "lock": // a padlock
                    g.DrawRectangle(pen,x+.18f*size,y+.45f*size,.64f*size,.47f*size); g.DrawArc(pen,box(.3f,.08f,.4f,.5f),180,180);
                    g.DrawLine(pen,at(.3f,.33f),at(.3f,.45f)); g.DrawLine(pen,at(.7f,.33f),at(.7f,.45f)); break;
                case "contact": // a handset
                    g.DrawLines(pen,new[] {at(.2f,.1f),at(.38f,.1f),at(.45f,.32f),at(.34f,.42f),at(.58f,.66f),at(.68f,.55f),at(.9f,.62f),at(.9f,.8f),at(.75f,.92f)});
                    g.DrawBezier(pen,at(.75f,.92f),at(.4f,.9f),at(.1f,.6f),at(.08f,.25f)); g.DrawLine(pen,at(.08f,.25f),at(.2f,.1f)); break;
                }
            }
            g.SmoothingMode=smoothing;
        }
    }
}
