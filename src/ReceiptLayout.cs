using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Privovik.Pos {
    /// <summary>
    /// The one layout that the preview and the printout share: the shop's current logo on top,
    /// then the receipt text in a fixed-width font.
    /// </summary>
    internal static class ReceiptLayout {
        internal const int LogoHeight=90;
        internal static Font TextFont() { return new Font("Courier New",9.5f); }

        /// <summary>
        /// Draws lines first to last of the receipt text from top; the logo only goes above the
        /// first line. Returns the y below what was drawn.
        /// </summary>
        internal static float Draw(Graphics g,SaleReceipt receipt,Image logo,float left,float top,float width,int first,int last) {
            string[] lines=receipt.PlainText().Split('\n');
            float y=top;
            if(logo!=null && first==0) { g.DrawImage(logo,Brand.Fit(logo,new Rectangle((int)left,(int)y,(int)width,LogoHeight))); y+=LogoHeight+8; }
            using(var font=TextFont()) {
                float text=g.MeasureString(new string('0',SaleReceipt.Width),font).Width, x=left+Math.Max(0,(width-text)/2);
                for(int i=first;i<=last && i<lines.Length;i++) { g.DrawString(lines[i].TrimEnd('\r'),font,Brushes.Black,x,y); y+=font.GetHeight(g); }
            }
            return y;
        }
        /// <summary>
        /// Each page takes as many lines as fit inside its margins; the rest go on the next.
        /// </summary>
        internal static PrintDocument Document(SaleReceipt receipt) {
            var document=new PrintDocument {DocumentName="Receipt "+receipt.Reference};
            int next=0; Image logo=null;
            document.BeginPrint+=delegate { next=0; logo=Till.MerchantMark(receipt.Logo); };
            document.EndPrint+=delegate { if(logo!=null) logo.Dispose(); };
            document.PrintPage+=delegate(object sender,PrintPageEventArgs e) {
                var m=e.MarginBounds; int count=receipt.PlainText().Split('\n').Length;
                float room=m.Height-(next==0 && logo!=null ? LogoHeight+8 : 0);
                int fit; using(var font=TextFont()) fit=Math.Max(1,(int)(room/font.GetHeight(e.Graphics)));
                Draw(e.Graphics,receipt,logo,m.Left,m.Top,m.Width,next,next+fit-1);
                next+=fit; e.HasMorePages=next<count;
            };
            return document;
        }
    }
}
