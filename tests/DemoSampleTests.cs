/*
 * Checks that the sample shop file shipped with the tests opens as a configured shop with its
 * expected products, sales and totals, and with no shift open. It works on a copy in a scratch
 * folder, so the shipped file never changes.
 */
using System;
using System.IO;
using Xunit;

namespace Privovik.Pos {
    public class DemoSampleTests {
        [Fact]
        public void ShippedSampleOpensAndTakesTheDemoPins() {
            using (var scratch = new Scratch()) {
                string copy = scratch.File("shop.sqlite");
                // The sample is read from the test output folder.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Baraka-Demo.privovik"), copy);
                using (var check = new Shop(copy, false)) {
                    Assert.True(check.Configured);
                    Assert.Equal("40", check.Db.One("SELECT COUNT(*) FROM product"));
                    Assert.Equal("10", check.Db.One("SELECT COUNT(*) FROM sale"));
                    Assert.Equal("422500", check.Db.One("SELECT SUM(total) FROM sale"));
                    Assert.Equal("9500", check.Db.One("SELECT price FROM product WHERE name='Green grams 500 g' AND stock>0"));
                    Assert.Equal("", check.OpenShift);
                }
                // Reopened with the second argument true, the copy accepts 1234 for both accounts
                // and refuses 4286 for the owner.
                using (var demo = new Shop(copy, true)) {
                    Assert.True(demo.Login(true, "1234"));
                    Assert.True(demo.Login(false, "1234"));
                    Assert.False(demo.Login(true, "4286"));
                }
            }
        }
    }
}
