/*
 * Covers the Shop life cycle on scratch database files: schema creation, setup and PIN login,
 * product and stock rules, cart and checkout, closing a shift, backup and restore, schema upgrade
 * and edition upgrade. Most tests start from Ready, which creates a file and sets it up with owner
 * PIN 1111 and cashier PIN 2222. Money is given in hundredths of a shilling throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Privovik.Pos {
    public class ShopTests {
        /// <summary>
        /// The file name may include a subfolder, which must already exist, as the restore test
        /// shows by creating it first.
        /// </summary>
        static Shop Ready(Scratch scratch, string file = "shop.sqlite") {
            var shop = new Shop(scratch.File(file));
            shop.Setup("Duka la Mama", "1111", "2222");
            return shop;
        }
        /// <summary>
        /// Db.One returns text, so the id is parsed; a name with no row gives an empty string, and
        /// Parse then throws.
        /// </summary>
        static long Product(Shop shop, string name) { return long.Parse(shop.Db.One("SELECT id FROM product WHERE name=?", name)); }

        [Fact]
        public void NewFileGetsTheCurrentSchema() {
            using (var scratch = new Scratch()) using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                // A new file is created at schema version 4, stamped with the shop's application
                // id, in the starting edition, and not yet set up.
                Assert.Equal("4", shop.Db.One("PRAGMA user_version"));
                Assert.Equal(Shop.AppId.ToString(), shop.Db.One("PRAGMA application_id"));
                Assert.Equal("Mwanzo", shop.Db.One("SELECT name FROM edition"));
                Assert.False(shop.Configured);
            }
        }

        [Fact]
        public void SetupThenLoginTakesOnlyTheRightPin() {
            using (var scratch = new Scratch()) using (var shop = Ready(scratch)) {
                Assert.True(shop.Configured);
                Assert.True(shop.Login(true, "1111"));
                Assert.True(shop.Login(false, "2222"));
                Assert.False(shop.Login(true, "2222"));
                // Accounts are listed Cashier first, then Owner.
                Assert.Equal(new[] { "Cashier", "Owner" }, new List<Shop.Account>(shop.LoginAccounts()).ConvertAll(a => a.ToString()));
            }
        }

        [Fact]
        public void SetupRefusesBadNamesAndPins() {
            using (var scratch = new Scratch()) using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                // A blank name is refused even when the PINs are valid.
                Assert.Equal("Enter a shop name of 1–80 characters.", Assert.Throws<InvalidOperationException>(() => shop.Setup(" ", "1111", "2222")).Message);
                Assert.Equal("Choose two different PINs of 4–8 digits.", Assert.Throws<InvalidOperationException>(() => shop.Setup("Duka", "1111", "1111")).Message);
                Assert.Throws<InvalidOperationException>(() => shop.Setup("Duka", "12a4", "2222"));
                shop.Setup("Duka", "1111", "2222");
                // Setup works only once per file; a second call throws.
                Assert.Throws<InvalidOperationException>(() => shop.Setup("Duka", "3333", "4444"));
            }
        }

        [Fact]
        public void AddProductAndReceiveKeepStockAndTheLimit() {
            using (var scratch = new Scratch()) using (var shop = Ready(scratch)) {
                shop.AddProduct("Sugar 1 kg", "Goods", 16000, 5);
                shop.AddProduct("Photocopy", "Service", 1000, 9);
                shop.Receive(Product(shop, "Sugar 1 kg"), 3);
                Assert.Equal("8", shop.Db.One("SELECT stock FROM product WHERE name='Sugar 1 kg'"));
                // A service keeps stock 0 whatever count it is added with, and receiving stock
                // into it is refused.
                Assert.Equal("0", shop.Db.One("SELECT stock FROM product WHERE name='Photocopy'"));
                Assert.Equal("Select a stock item.", Assert.Throws<InvalidOperationException>(() => shop.Receive(Product(shop, "Photocopy"), 1)).Message);
                // A price of 0 is refused.
                Assert.Throws<InvalidOperationException>(() => shop.AddProduct("Free", "Goods", 0, 1));
                // New item saves the item and its barcode together: a barcode already in use keeps the item out too.
                shop.SaveBarcode(Product(shop, "Sugar 1 kg"), "6001234");
                Assert.Equal("That barcode is already assigned to another item.", Assert.Throws<InvalidOperationException>(() => shop.Db.Atomic(() => {
                    shop.AddProduct("Tea 100 g", "Goods", 6000, 5); shop.SaveBarcode(Product(shop, "Tea 100 g"), "6001234"); })).Message);
                // A query that finds no row returns an empty string.
                Assert.Equal("", shop.Db.One("SELECT id FROM product WHERE name='Tea 100 g'"));
                // A recursive query adds 998 items, which with the two above makes 1,000, so the
                // next add goes over the limit.
                shop.Db.Run("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<998) INSERT INTO product(name,kind,price,stock) SELECT 'Item '||i,'Goods',100,0 FROM n");
                Assert.Equal("Mwanzo supports up to 1,000 products and services.",
                    Assert.Throws<InvalidOperationException>(() => shop.AddProduct("One more", "Goods", 100, 0)).Message);
            }
        }

        [Fact]
        public void CheckoutTakesCashOrMpesaWithinStock() {
            using (var scratch = new Scratch()) using (var shop = Ready(scratch)) {
                shop.AddProduct("Green grams 500 g", "Goods", 9500, 2);
                long id = Product(shop, "Green grams 500 g");
                // Changing the cart needs an open shift.
                Assert.Equal("Open a shift before adding items.", Assert.Throws<InvalidOperationException>(() => shop.ChangeCart(id, 1)).Message);
                // The amount passed to Start comes back as the first shift total, as the close
                // test shows.
                shop.Start(50000);
                Assert.Equal("The quantity exceeds available stock.", Assert.Throws<InvalidOperationException>(() => shop.ChangeCart(id, 3)).Message);
                shop.ChangeCart(id, 1);
                // Cash given of 5000 against a total of 9500 is refused.
                Assert.Equal("Cash given is less than the sale total.",
                    Assert.Throws<InvalidOperationException>(() => shop.Checkout(shop.Setting("draftAttempt"), shop.Cart(), "Cash", 5000)).Message);
                long cash = shop.Checkout(shop.Setting("draftAttempt"), shop.Cart(), "Cash", 20000);
                // Cash given is stored for a cash sale and left empty for M-Pesa.
                Assert.Equal("20000", shop.Db.One("SELECT cash_given FROM receipt_details WHERE sale_id=?", cash));
                shop.ChangeCart(id, 1);
                long mpesa = shop.Checkout(shop.Setting("draftAttempt"), shop.Cart(), "M-Pesa");
                Assert.Equal("", shop.Db.One("SELECT cash_given FROM receipt_details WHERE sale_id=?", mpesa));
                // Two single-unit sales used up the stock of 2, and each checkout empties the
                // cart.
                Assert.Equal("0", shop.Db.One("SELECT stock FROM product WHERE id=?", id));
                Assert.Empty(shop.Cart());
            }
        }

        [Fact]
        public void RepeatedCheckoutKeyReturnsTheSameReceipt() {
            using (var scratch = new Scratch()) using (var shop = Ready(scratch)) {
                shop.AddProduct("Soda 500 ml", "Goods", 7000, 5);
                shop.Start(0); shop.ChangeCart(Product(shop, "Soda 500 ml"), 2);
                string key = shop.Setting("draftAttempt"); var cart = shop.Cart();
                long first = shop.Checkout(key, cart, "Cash");
                // The same key returns the first sale id without selling again: stock drops once,
                // from 5 to 3, and there is one sale.
                Assert.Equal(first, shop.Checkout(key, cart, "Cash"));
                Assert.Equal("3", shop.Db.One("SELECT stock FROM product"));
                Assert.Equal("1", shop.Db.One("SELECT COUNT(*) FROM sale"));
            }
        }

        [Fact]
        public void CloseRefusesAPendingBasketThenRecordsTheCount() {
            using (var scratch = new Scratch()) using (var shop = Ready(scratch)) {
                shop.AddProduct("Bread", "Goods", 6500, 5);
                shop.Start(100000); string shift = shop.OpenShift;
                shop.ChangeCart(Product(shop, "Bread"), 2);
                // Close is refused while the cart holds items.
                Assert.Equal("Finish or clear the current sale before closing the shift.", Assert.Throws<InvalidOperationException>(() => shop.Close(0)).Message);
                shop.Checkout(shop.Setting("draftAttempt"), shop.Cart(), "Cash");
                shop.Close(112000);
                var totals = shop.Totals(shift);
                // totals[0] is the 100000 passed to Start, totals[1] the 2 × 6500 = 13000 sold,
                // and totals[3] the 112000 passed to Close; totals[4] is filled once the shift is
                // closed.
                Assert.Equal(new[] { "100000", "13000", "0", "112000" }, new[] { totals[0], totals[1], totals[2], totals[3] });
                Assert.NotEqual("", totals[4]);
                Assert.Equal("", shop.OpenShift);
            }
        }

        [Fact]
        public void RestoreTakesOnlyThisShopsBackupAndSavesTheCurrentDataFirst() {
            using (var scratch = new Scratch()) {
                Directory.CreateDirectory(scratch.File("till"));
                // A backup from a different shop file, used to show that restore refuses it.
                using (var other = Ready(scratch, "other.sqlite")) other.Backup(scratch.File("other.privovik"));
                using (var shop = Ready(scratch, "till/shop.sqlite")) {
                    shop.AddProduct("Rice 1 kg", "Goods", 17000, 4);
                    shop.Backup(scratch.File("mine.privovik"));
                    // Backup will not overwrite an existing file.
                    Assert.Throws<InvalidOperationException>(() => shop.Backup(scratch.File("mine.privovik")));
                    shop.AddProduct("Salt", "Goods", 3000, 1);
                    Assert.Equal("Choose a backup for this merchant.", Assert.Throws<InvalidOperationException>(() => shop.Restore(scratch.File("other.privovik"))).Message);
                    // Restore brings back the one-product state, after first saving the current
                    // two-product data as a pre-restore copy beside the shop file.
                    shop.Restore(scratch.File("mine.privovik"));
                    Assert.Equal("1", shop.Db.One("SELECT COUNT(*) FROM product"));
                    var saved = Assert.Single(Directory.GetFiles(scratch.File("till"), "pre-restore-*.privovik"));
                    using (var copy = new Database(saved, true)) Assert.Equal("2", copy.One("SELECT COUNT(*) FROM product"));
                }
            }
        }

        [Fact]
        public void VersionOneFileIsUpgradedAfterASafetyCopy() {
            using (var scratch = new Scratch()) {
                using (var shop = Ready(scratch)) {
                    // Dropping these tables and setting the version to 1 gives the file a
                    // version-one layout.
                    foreach (var table in new[] { "edition", "edition_history", "draft", "preferences", "receipt_details" }) shop.Db.Run("DROP TABLE " + table);
                    shop.Db.Run("PRAGMA user_version=1");
                }
                // Reopening upgrades the file to version 4 and keeps the PINs, leaving a
                // pre-upgrade copy that stays at version 1.
                using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                    Assert.Equal("4", shop.Db.One("PRAGMA user_version"));
                    Assert.Equal("Mwanzo", shop.Db.One("SELECT name FROM edition"));
                    Assert.True(shop.Login(true, "1111"));
                }
                var copy = Assert.Single(Directory.GetFiles(scratch.Folder, "pre-upgrade-*.privovik"));
                using (var old = new Database(copy, true)) Assert.Equal("1", old.One("PRAGMA user_version"));
            }
        }

        [Fact]
        public void EditionUpgradeMakesTheFileRefusedHere() {
            using (var scratch = new Scratch()) {
                using (var shop = Ready(scratch)) {
                    // An upgrade that names an edition other than the current one is refused.
                    Assert.Equal("Edition changed. Reopen the shop.", Assert.Throws<InvalidOperationException>(
                        () => shop.ApplyEditionUpgrade("Duka Bora", "Biashara Pro", db => { })).Message);
                    // The upgrade step runs against the database, and the previous edition is
                    // recorded in edition_history.
                    shop.ApplyEditionUpgrade("Mwanzo", "Duka Bora", db => db.Run("CREATE TABLE loyalty(id INTEGER PRIMARY KEY)"));
                    Assert.Equal("Mwanzo", shop.Db.One("SELECT previous FROM edition_history"));
                }
                // Once the edition has moved on, this build refuses to open the file.
                Assert.Equal("Open this shop with its upgraded Privovik edition.",
                    Assert.Throws<InvalidOperationException>(() => new Shop(scratch.File("shop.sqlite"))).Message);
            }
        }
    }
}
