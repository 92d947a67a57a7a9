/*
 * Checks that SalesSummary counts only the sales inside its period, splits their totals into cash
 * and mobile money, ranks the items and writes a CSV export. Sales are made through checkout, then
 * their sold time is rewritten to a chosen day so the period edges can be tested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Privovik.Pos {
    public class SalesSummaryTests {
        /// <summary>
        /// Sells one unit of product id on the given day.
        /// </summary>
        static void Sell(Shop shop, long id, string method, DateTime day) {
            long sale = shop.Checkout(Guid.NewGuid().ToString("N"), new SortedDictionary<long, int> { { id, 1 } }, method);
            // The sold time is stamped at 10:00 with a +03:00 offset on the ISO date from
            // SalesSummary.Iso.
            shop.Db.Run("UPDATE sale SET sold=? WHERE id=?", SalesSummary.Iso(day) + "T10:00:00.0000000+03:00", sale);
        }

        [Fact]
        public void PeriodTakesOnlyItsDaysAndSplitsPayments() {
            using (var scratch = new Scratch()) using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                shop.Setup("Duka", "1111", "2222");
                shop.AddProduct("Tea, \"Kericho\" 250 g", "Goods", 12000, 10);
                shop.AddProduct("Sugar 1 kg", "Goods", 16000, 10);
                shop.Start(0);
                var today = new DateTime(2026, 12, 15);
                Sell(shop, 1, "Cash", today); Sell(shop, 2, "M-Pesa", today);
                // Six days back falls inside a 7-day period ending today; seven days back falls
                // only inside the 30-day one.
                Sell(shop, 2, "Cash", today.AddDays(-6)); Sell(shop, 1, "Cash", today.AddDays(-7));
                var daily = new SalesSummary(shop, 1, today, today);
                // Daily: 12000 cash plus 16000 mobile gives 28000 over 2 receipts.
                Assert.Equal(new[] { 28000L, 12000, 16000, 2 }, new[] { daily.Total, daily.Cash, daily.Mobile, daily.Receipts });
                var weekly = new SalesSummary(shop, 7, today, today);
                // A 7-day period ending on the 15th starts on the 9th, counting both ends.
                Assert.Equal(today.AddDays(-6), weekly.Start); Assert.Equal(today, weekly.End);
                // The week adds the 16000 cash sale from six days back: 44000 in total, with cash
                // of 12000 + 16000 = 28000.
                Assert.Equal(new[] { 44000L, 28000, 16000, 3 }, new[] { weekly.Total, weekly.Cash, weekly.Mobile, weekly.Receipts });
                // Sugar ranks first with 2 sold for 32000.
                Assert.Equal(new[] { "Sugar 1 kg", "2", "32000" }, weekly.Items[0]);
                Assert.Equal(56000, new SalesSummary(shop, 30, today, today).Total);
                Assert.Throws<InvalidOperationException>(() => new SalesSummary(shop, 1, today.AddDays(-30), today));
                weekly.Save(scratch.File("sales.csv"));
                // The name with a comma and quotes is wrapped in quotes with its inner quotes
                // doubled, and amounts are written in whole units with two decimals.
                Assert.Equal(new[] { "Item,Quantity sold,Sales (KSh)", "Sugar 1 kg,2,320.00", "\"Tea, \"\"Kericho\"\" 250 g\",1,120.00", "",
                    "Period,2026-12-09,2026-12-15", "Receipts,3", "Sales (KSh),440.00", "Cash (KSh),280.00", "M-Pesa (KSh),160.00" },
                    File.ReadAllLines(scratch.File("sales.csv")));
            }
        }
    }
}
