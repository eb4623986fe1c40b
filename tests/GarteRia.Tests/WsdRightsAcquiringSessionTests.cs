/*
 * Runs a WsdRightsAcquiringSession against RightsIssuerServer on a free loopback port: the
 * issuer's 302 yields LicenseUrl, IsLicenseUrl accepts any content on that path, RequestNext
 * refuses other URLs, the licence server's 403 comes back as a status, and a port with no listener
 * makes RequestFirst throw Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using GarteRia.Drm.Pub;
using GarteRia.Stubs.RightsIssuer;
using Xunit;

namespace GarteRia.Tests
{
    public class WsdRightsAcquiringSessionTests
    {
        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port; it is read back and the socket stopped so the
            // server can bind it, though another process may take it first.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public void IssuerRedirectsAndLicenceServerRefuses()
        {
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            var listener = RightsIssuerServer.Start(prefix);
            try
            {
                var session = new WsdRightsAcquiringSession();
                var first = session.RequestFirst(prefix + "rights?content=c1");
                Assert.Equal(302, first.HttpStatusCode);
                Assert.Contains("license_url=", first.HttpLocation);
                Assert.False(first.IsHttpStatusCodeOk);
                // LicenseUrl is the unescaped license_url parameter of the redirect Location.
                Assert.Equal(prefix + "license?content=c1", session.LicenseUrl);

                Assert.True(session.IsLicenseUrl(prefix + "license?content=c2"));
                Assert.False(session.IsLicenseUrl(prefix + "rights?content=c1"));
                Assert.Throws<ArgumentException>(() => session.RequestNext(prefix + "rights?content=c1"));

                var next = session.RequestNext(session.LicenseUrl);
                Assert.Equal(403, next.HttpStatusCode);
                Assert.False(next.IsHttpStatusCodeOk);
            }
            finally
            {
                listener.Close();
            }

            Assert.Throws<Win32Exception>(() => new WsdRightsAcquiringSession().RequestFirst($"http://127.0.0.1:{FreePort()}/rights?content=c1"));
        }
    }
}
