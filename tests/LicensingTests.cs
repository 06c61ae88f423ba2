/*
 * Tests Licensing against the machine's registry and network adapters, and tests activation end to
 * end by running Example.exe and LicensingServer.exe under mono. xUnit builds a new instance for
 * each test, so the constructor saves the current licence details and Dispose restores them around
 * every test. If nothing was saved, Dispose deletes the licensing key instead, so each test may
 * overwrite the details freely.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using evlaTix.DVBLib.Common;
using Microsoft.Win32;
using Xunit;

namespace evlaTix.DVBLib.Tests
{
    public class LicensingTests : IDisposable
    {
        private readonly string[] saved = new string[3];

        public LicensingTests()
        {
            Licensing.GetDetails(out saved[0], out saved[1], out saved[2]);
        }

        public void Dispose()
        {
            // A null activation from GetDetails is taken to mean nothing was stored.
            // DeleteSubKeyTree with false does not throw when the key is absent.
            if (saved[0] == null)
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\ExampleVendor\\Licensing", false);
            else
                Licensing.SaveDetails(saved[0], saved[1], saved[2]);
        }

        [Fact]
        public void GetDetailsGivesBackWhatSaveDetailsStored()
        {
            Licensing.SaveDetails("c2lnbmF0dXJl", "buyer@example.com", "KEY-1");
            string activation, paypalId, productKey;
            Licensing.GetDetails(out activation, out paypalId, out productKey);
            Assert.Equal(new[] { "c2lnbmF0dXJl", "buyer@example.com", "KEY-1" }, new[] { activation, paypalId, productKey });
        }

        [Fact]
        public void IsLicensedIsFalseForASignatureThatDoesNotVerify()
        {
            // 256 zero bytes are well-formed Base64 but no valid signature, so isLicensed must
            // return false.
            Licensing.SaveDetails(Convert.ToBase64String(new byte[256]), "buyer@example.com", "KEY-1");
            Assert.False(Licensing.isLicensed());
        }

        [Fact]
        public void GetUniqueIDJoinsPaypalIdProductKeyAndAdapterHash()
        {
            var id = Licensing.GetUniqueID("buyer@example.com", "KEY-1");
            // The ID starts with the Base64 of the ASCII PayPal ID, then that of the product key.
            // The rest must decode to exactly 20 bytes, and a second call must give the same ID.
            var prefix = Convert.ToBase64String(Encoding.ASCII.GetBytes("buyer@example.com")) + Convert.ToBase64String(Encoding.ASCII.GetBytes("KEY-1"));
            Assert.StartsWith(prefix, id);
            Assert.Equal(20, Convert.FromBase64String(id.Substring(prefix.Length)).Length);
            Assert.Equal(id, Licensing.GetUniqueID("buyer@example.com", "KEY-1"));
        }

        private static Process StartMono(string program, string arguments, string httpProxy = null)
        {
            // Runs the named assembly from the test output directory under mono, and redirects its
            // output so the test can read what it prints.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Given a proxy address, the child's licensing request goes through the local server.
            if (httpProxy != null)
                info.EnvironmentVariables["http_proxy"] = httpProxy;
            return Process.Start(info);
        }

        [Theory]
        [InlineData("", "Activate: False")]
        [InlineData("500 Revoked", "Activate refused: Revoked")]
        public void ActivateReportsTheRefusalOfTheLicensingService(string refusal, string expected)
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // An empty refusal keeps the server's defaults, response code 200 and "Product key not
            // valid". "500 Revoked" splits into response code 500 and message Revoked.
            using (var server = StartMono("LicensingServer.exe", port + " " + refusal))
            {
                try
                {
                    // Waiting for the Listening line ensures the port is bound before Example.exe
                    // connects.
                    Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
                    using (var example = StartMono("Example.exe", "--activate buyer@example.com KEY-1", "http://127.0.0.1:" + port))
                    {
                        Assert.Equal(expected, example.StandardOutput.ReadToEnd().Trim());
                        example.WaitForExit();
                    }
                }
                finally
                {
                    // The server loops forever, so it is killed here even when an assertion
                    // failed.
                    if (!server.HasExited)
                        server.Kill();
                    server.WaitForExit();
                }
            }
        }
    }
}
