/*
 * Drives LoginView directly, without showing a form, against a freshly set-up shop. It finds the
 * view's controls by accessible name and calls SignIn in place of a button press.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Privovik.Pos {
    public class LoginViewTests {
        /// <summary>
        /// A depth-first search through nested containers that returns the first control of type T
        /// with the given accessible name, or null.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control {
            foreach (Control child in parent.Controls) {
                if (child is T && child.AccessibleName == name) return (T)child;
                var found = Find<T>(child, name);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void SignsInTheChosenAccountOnlyWithItsPin() {
            using (var scratch = new Scratch()) using (var shop = new Shop(scratch.File("shop.sqlite"))) {
                shop.Setup("Duka", "1111", "2222");
                bool? role = null;
                // The callback records the role so the test can tell which account signed in; null
                // means no one yet.
                using (var view = new LoginView(shop, owner => role = owner)) {
                    var account = Find<ComboBox>(view, "Account"); var pin = Find<TextBox>(view, "PIN");
                    Assert.Equal("Cashier", account.Text);
                    pin.Text = "1111";
                    Assert.Equal("That PIN does not open the Cashier account.", Assert.Throws<InvalidOperationException>(() => view.SignIn()).Message);
                    Assert.Null(role); Assert.Equal("", pin.Text);
                    // The failed attempt above cleared the box, so this call sees an empty PIN.
                    Assert.Equal("Enter your PIN.", Assert.Throws<InvalidOperationException>(() => view.SignIn()).Message);
                    pin.Text = "2222"; view.SignIn();
                    Assert.False(role.Value);
                    account.SelectedIndex = 1; pin.Text = "1111"; view.SignIn();
                    Assert.True(role.Value);
                }
            }
        }
    }
}
