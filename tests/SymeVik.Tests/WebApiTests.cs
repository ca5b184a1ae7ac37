/*
 * Starts VendorServer on a free loopback port and calls WebApiHelper against it. The tests check
 * that an update check returns the served version, that activation fails with the server's refusal
 * text, and that a closed port yields the program's own connection message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SymeVik.Helper;
using SymeVik.Model;
using VendorService;
using Xunit;

namespace SymeVik.Tests
{
    /// <summary>WebApiHelper against the vendor service stand-in on loopback.</summary>
    public class WebApiTests
    {
        /// <summary>
        /// Binds port 0 to learn a free port, then releases it so the server can bind it or a
        /// connection to it can be refused.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task UpdateCheckGivesTheVersionAndActivationIsRefused()
        {
            var port = FreePort();
            // The returned handle stops the server when the using block ends; 3.1 is the version
            // it reports.
            using (VendorServer.Start(port, 3.1))
            {
                var url = "http://127.0.0.1:" + port + "/";
                // As MainWindow asks, with App.ProductCode and no licence key yet.
                var product = await WebApiHelper.GetUpdateCheck(url, "OTREW", null);
                Assert.Equal(3.1, product.LatestVersion);

                var refused = await Assert.ThrowsAsync<Exception>(() => WebApiHelper.GetActivate(url, new ActivateModel { ProductCode = "OTREW", RegisteredName = "Ann" }));
                Assert.Equal(VendorServer.ActivationRefused, refused.Message);
            }
        }

        [Fact]
        public async Task AnUnreachableServiceGivesTheProgramsMessage()
        {
            // Nothing listens on the freed port, so the connection fails and the helper throws a
            // plain Exception carrying its fixed message.
            var unreachable = await Assert.ThrowsAsync<Exception>(() => WebApiHelper.GetUpdateCheck("http://127.0.0.1:" + FreePort() + "/", "OTREW"));
            Assert.Equal("The device can not connecting to the Internet.", unreachable.Message);
        }
    }
}
