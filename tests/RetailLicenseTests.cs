/*
 * Exercises the licence code in a scratch folder. Activation rejects text that is not a lease and
 * any lease not signed with the expected key. A saved order reads back until it is cleared. Portal
 * failures come back as readable messages. The portal test points the portal address at a free
 * local port, first with nothing listening and then with a Python script from the stubs folder,
 * and puts the address back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Privovik.Pos {
    public class RetailLicenseTests {
        /// <summary>
        /// A lease in the till's form, signed with a key made here, which is not Privovik's.
        /// </summary>
        static string Lease(string terms) {
            // A new 2048-bit key is made on every call, so no lease built here carries the
            // expected signature.
            using (var key = new RSACryptoServiceProvider(2048)) {
                byte[] body = Encoding.UTF8.GetBytes(terms);
                // The lease is the Base64 of the UTF-8 body, a dot, then the Base64 of its SHA-256
                // RSA signature.
                return Convert.ToBase64String(body) + "." + Convert.ToBase64String(key.SignData(body, "SHA256"));
            }
        }

        [Fact]
        public void OnlyAPrivovikLeaseForThisDeviceActivates() {
            using (new Scratch()) {
                Assert.False(RetailLicense.Active());
                Assert.Equal("This is not a Privovik licence.", Assert.Throws<InvalidOperationException>(() => RetailLicense.Activate("made up")).Message);
                string own = Lease("{\"device\":\"" + RetailLicense.DeviceId + "\",\"plan\":\"oneoff\"}");
                // Puts a changed body in front of the signature taken from own, so the signature
                // no longer matches its body.
                string altered = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"device\":\"" + RetailLicense.DeviceId + "\",\"plan\":\"oneoff\",\"x\":1}")) + own.Substring(own.IndexOf('.'));
                // This device's lease, the altered one and another device's lease all fail with
                // the same unsigned-licence message.
                foreach (var lease in new[] { own, altered, Lease("{\"device\":\"ANOTHER\",\"plan\":\"oneoff\"}") })
                    Assert.Equal("This licence is not signed by Privovik. Ask Privovik support for a new licence file.",
                        Assert.Throws<InvalidOperationException>(() => RetailLicense.Activate(lease)).Message);
                bool permanent; DateTime? due;
                // After these failed activations there is still no licence, and no renewal
                // reminder is due.
                Assert.False(RetailLicense.Status(out permanent, out due));
                Assert.Null(RetailLicense.CheckRenewalReminder(DateTime.Today));
            }
        }

        [Fact]
        public void OrderIsKeptUntilCleared() {
            using (new Scratch()) {
                Assert.Null(RetailLicense.LoadOrder());
                RetailLicense.SaveOrder(new Dictionary<string, object> { { "id", "ORD-7" }, { "state", "open" }, { "ksh", 1500 }, { "secret", "abc" } });
                var order = RetailLicense.LoadOrder();
                Assert.Equal("ORD-7", RetailLicense.StrVal(order, "id"));
                Assert.Equal("1500", RetailLicense.StrVal(order, "ksh"));
                // A missing key reads as an empty string, not null.
                Assert.Equal("", RetailLicense.StrVal(order, "voucher"));
                RetailLicense.ClearOrder();
                Assert.Null(RetailLicense.LoadOrder());
            }
        }

        [Fact]
        public void PortalRefusalOrSilenceBecomesTheMessageShown() {
            // Binding to port 0 lets the system pick a free port, which is then released for the
            // test to use.
            int port; var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            string before = RetailLicense.Portal;
            RetailLicense.Portal = "http://127.0.0.1:" + port + "/";
            var request = new Dictionary<string, object> { { "action", "create" }, { "device", RetailLicense.DeviceId } };
            try {
                Assert.StartsWith("The Privovik licence portal cannot be reached.",
                    Assert.Throws<InvalidOperationException>(() => RetailLicense.CallPortal("secret", request)).Message);
                using (var portal = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(folder, "stubs", "licence_portal.py") + "\" " + port) { UseShellExecute = false })) {
                    try {
                        // Waits up to about five seconds, 50 tries 100 ms apart, for the script to
                        // accept connections.
                        for (int i = 0; i < 50; i++) { try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { System.Threading.Thread.Sleep(100); } }
                        Assert.Equal("The licence portal stand-in on this computer refused the 'create' request: it creates no invoices and issues no licences.",
                            Assert.Throws<InvalidOperationException>(() => RetailLicense.CallPortal("secret", request)).Message);
                    } finally { portal.Kill(); }
                }
            } finally { RetailLicense.Portal = before; }
        }
    }
}
