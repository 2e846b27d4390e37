using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmTipopBD;
using Xunit;

namespace KNmTipopBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server on a free loopback port and reaches it
    /// through KNmTipop, as the desktop client does.
    /// </summary>
    public class KNmTipopTests : System.IDisposable
    {
        private readonly string port;
        private ServiceHost host;
        private readonly KNmTipop client = new KNmTipop();

        public KNmTipopTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            OpenServer();
            client.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            host.Abort();
        }

        private void OpenServer()
        {
            host = AppServer.StandIn.Open(int.Parse(port), new Dictionary<string, string> { { "ana", "secreto" } });
        }

        private void Login()
        {
            Assert.Equal(-1, client.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        }

        [Fact]
        public void ProgramLoginAcceptsTheRightPasswordAndRefusesAWrongOne()
        {
            Assert.Equal(-1, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "mal" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Usuario o clave no válidos", error);
        }
    }
}
