/*
 * Rings up a cash sale and a mobile-payment sale in a new shop and checks each text receipt.
 * Amounts are stored in hundredths: price 9500 prints as 95.00. The cash sale with 20000 given
 * shows change of 105.00, which is 200.00 minus 95.00.
 */
using System.Collections.Generic;
using Xunit;

namespace Privovik.Pos {
    public class ReceiptTests {
        [Fact]
        public void ReceiptShowsLinesTotalAndPayment() {
            using (var scratch = new Scratch()) using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                shop.Setup("Baraka", "1111", "2222"); shop.SaveShopDetails("0700 000 222", "Nakuru");
                shop.AddProduct("Green grams 500 g", "Goods", 9500, 5);
                shop.Start(0);
                var cart = new SortedDictionary<long, int> { { 1, 1 } };
                long cash = shop.Checkout("cash", cart, "Cash", 20000);
                // No cash amount is passed for M-Pesa, so its receipt has no cash-given or change
                // lines.
                long mpesa = shop.Checkout("mpesa", new SortedDictionary<long, int> { { 1, 2 } }, "M-Pesa");
                string text = shop.Receipt(cash);
                Assert.Contains("Tel 0700 000 222", text);
                // References count up with each sale: the first is MW-000001, the second
                // MW-000002.
                Assert.Contains("Receipt MW-000001", text);
                Assert.Contains("Green grams 500 g\n", text.Replace("\r", ""));
                Assert.Matches(@"  1 x 95\.00 +95\.00", text);
                Assert.Matches(@"TOTAL +KSh 95\.00", text);
                Assert.Matches(@"Paid by +Cash", text);
                Assert.Matches(@"Cash given +200\.00", text);
                Assert.Matches(@"Change +105\.00", text);
                string mobile = shop.Receipt(mpesa);
                Assert.Equal("MW-000002", shop.ReadReceipt(mpesa).Reference);
                Assert.Matches(@"  2 x 95\.00 +190\.00", mobile);
                Assert.Matches(@"Paid by +M-Pesa", mobile);
                Assert.DoesNotContain("Cash given", mobile);
                Assert.DoesNotContain("Change", mobile);
            }
        }
    }
}
