/*
 * Runs the AuthRequest entry point by reflection and checks its return value together with the
 * GetRequest registry value it leaves under a per-product key, seeded with "stale" beforehand so
 * that a match shows a fresh write. The AUTHREQUEST_URL_PREFIX environment variable decides where
 * requests go: a background CodeMgmt listener or a closed port.
 */
using Microsoft.Win32;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AuthRequest.Tests
{
    public class ProgramTests
    {
        const string Key = @"HKEY_CURRENT_USER\Software\Computer Anwendungen Calvemex\";

        static int FreePort()
        {
            // Port 0 makes the OS pick a free loopback port, which is released again before
            // returning.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void PointAt(int port)
        {
            Environment.SetEnvironmentVariable("AUTHREQUEST_URL_PREFIX", "http://127.0.0.1:" + port + "/code_mgmt/");
        }

        static (int, object) Run(string product, params string[] args)
        {
            Registry.SetValue(Key + product, "GetRequest", "stale");
            var retval = (int)Assembly.Load("AuthRequest").EntryPoint.Invoke(null, new object[] { args });
            return (retval, Registry.GetValue(Key + product, "GetRequest", null));
        }

        [Fact]
        public void WrongArgumentCountStoresNoCall()
        {
            // Two arguments instead of three: return 0 and "NoCall" are expected, and the empty
            // product makes the base key itself the target.
            Assert.Equal((0, (object)"NoCall"), Run("", "Prod", "a=1"));
        }

        [Theory]
        [InlineData("a=1&b=2&c=3&d=4&e=5", "code_request_auto?")]
        [InlineData("a=1&b=2", "code_request_get?")]
        public void StandInRefusesTheRequest(string pars, string endpoint)
        {
            int port = FreePort();
            Task.Run(() => Assembly.Load("CodeMgmt").EntryPoint.Invoke(null, new object[] { new[] { port.ToString() } }));
            // Up to 51 connection attempts, 100 ms apart; the last failure escapes the filter and
            // fails the test.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
            PointAt(port);
            // The listener's refusal body is expected after Er:3.
            Assert.Equal((1, (object)("Er:3Refused: " + endpoint + pars)), Run("Prod", "Prod", pars, "token"));
        }

        [Fact]
        public void ClosedPortStoresEr0()
        {
            PointAt(FreePort());
            Assert.Equal((0, (object)"Er:0"), Run("Prod", "Prod", "a=1", "token"));
        }
    }
}
