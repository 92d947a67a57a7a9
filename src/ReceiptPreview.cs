/*
 * Shows a receipt as a fixed-width white slip, painted by ReceiptLayout.Draw and centred in a
 * scrolling panel. The slip's height is measured up front by running the same Draw call on a
 * throwaway 1×1 bitmap and taking its return value as the content's bottom edge.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Privovik.Pos {
    /// <summary>
    /// The receipt as it prints, on a white slip that scrolls when the dialog is shorter.
    /// </summary>
    internal sealed class ReceiptPreview : Panel {
        private const int SlipWidth=420;
        public ReceiptPreview(SaleReceipt receipt) {
            AutoScroll=true; BackColor=Brand.Ice; TabStop=true; AccessibleName="Receipt "+receipt.Reference;
            var logo=Till.MerchantMark(receipt.Logo);
            var slip=new Panel {BackColor=Color.White,Width=SlipWidth,Top=16};
            slip.Paint+=delegate(object sender,PaintEventArgs e) { ReceiptLayout.Draw(e.Graphics,receipt,logo,20,20,SlipWidth-40,0,int.MaxValue); };
            // The extra 24 leaves room under the drawn content.
            using(var canvas=new Bitmap(1,1)) using(var g=Graphics.FromImage(canvas)) slip.Height=(int)ReceiptLayout.Draw(g,receipt,logo,20,20,SlipWidth-40,0,int.MaxValue)+24;
            Controls.Add(slip);
            Resize+=delegate { slip.Left=System.Math.Max(16,(ClientSize.Width-SlipWidth)/2); };
            // The logo is kept for the panel's whole life because every repaint draws it.
            Disposed+=delegate { if(logo!=null) logo.Dispose(); };
        }
    }
}
