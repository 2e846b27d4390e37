using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmTipopBD;
using Xunit;

namespace KNmTipopBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server on a free loopback port and reaches it
    /// through KNmTipop, as the desktop client does.
    /// </summary>
    public class KNmTipopTests : IDisposable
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

        private void RestartServer()
        {
            // Aborting drops every open session, so the next call lands in a new session with no
            // user set.
            host.Abort();
            OpenServer();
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

        [Fact]
        public void GenericAnswersWithUserCompanyAndItems()
        {
            Login();
            client.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out object dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "a", 7 }, (object[])dataOut);
            // DBNull.Value is expected to reach the server as a one-item array holding "", so the
            // count is 1 and the echo ends in "".
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            Login();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramExitAndPathsGoThrough()
        {
            Login();
            client.ActualizarSalidas("NM001");
            client.BuscarPathProgramaArreglo(new object[] { "nomina", "ctas" }, "/p", "A", "ana", out object paths);
            Assert.Equal(new object[] { "nomina.exe /p", "ctas.exe /p" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMTReturnsTheItemCount()
        {
            Login();
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLRunsAStatementAndReportsABlankOne()
        {
            Login();
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal(0, client.EjecutarSQL(new object[] { " " }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void ProviderDataIsAppliedReadAndExecuted()
        {
            Login();
            object owner = null;
            object[] delta = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clientes", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Contains("clientes", (object[])client.AS_GetProviderNames());
            object prms = DBNull.Value;
            // Count 1 takes only the first of the two stored rows. The DBNull params are expected
            // back as "", and AS_GetParams shows the server stored them as {""}.
            Assert.Single((object[])client.AS_GetRecords("clientes", 1, out int recsOut, 0, null, ref prms, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("", prms);
            Assert.Equal(new object[] { "" }, (object[])client.AS_GetParams("clientes", ref owner));
            // A negative count takes every row, here both rows in the order they were applied.
            Assert.Equal(delta, (object[])client.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref prms, ref owner));
            Assert.Equal(2, recsOut);
            // AS_RowRequest matches on a row's first item, so key 2 finds {2, "dos"}.
            Assert.Equal(new object[] { 2, "dos" }, (object[])client.AS_RowRequest("clientes", 2, 0, ref owner));
            Assert.Equal(2, client.AS_DataRequest("clientes", DBNull.Value));
            object keys = new object[] { 1 };
            // Every row whose first item is among the keys is removed, leaving 1 of the 2 rows.
            client.AS_Execute("clientes", "", ref keys, ref owner);
            Assert.Equal(1, client.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void GetRecordsApplyUpdatesAndEjecutarSQLLogInAgainAfterTheServerRestarts()
        {
            Login();
            object owner = null;
            RestartServer();
            // Login is not called again, yet the calls after each restart are expected to succeed,
            // so KNmTipop has to log in anew by itself. recsOut 1 shows that the row applied
            // before the second restart survived in the static store.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("reconexion", new object[] { new object[] { 1 } }, 0, out _, ref owner));
            RestartServer();
            object prms = DBNull.Value;
            client.AS_GetRecords("reconexion", -1, out int recsOut, 0, "", ref prms, ref owner);
            Assert.Equal(1, recsOut);
            RestartServer();
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
        }

        [Fact]
        public void ACallAfterDisposeThrowsCOMException()
        {
            Login();
            client.Dispose();
            // After Dispose the call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaultsReachTheCallerWithTheServersReason()
        {
            // Before login CheckLogin faults, and the fault's reason is expected as the
            // COMException message unchanged.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            Login();
            Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
            object owner = null;
            Assert.Equal("Proveedor desconocido: ninguno", Assert.Throws<COMException>(() => client.AS_GetParams("ninguno", ref owner)).Message);
        }

        [Fact]
        public void GenerarRMTReportsAValueThatIsNoArrayWithItsExceptionType()
        {
            Login();
            // "x" is not an array, so the message is expected to start with the exception type
            // name followed by two spaces.
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => client.GenerarRMT("x")).Message);
        }

        [Fact]
        public void ProgramLoginReturnsZeroWhenTheConnectionDropped()
        {
            Login();
            host.Abort();
            // With the host gone, ProgramLogin is expected to return 0, a boxed 0 as dataOut and
            // some error text, rather than throw or give the refusal code 1.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidorReportsADroppedConnectionAsInactivity()
        {
            Login();
            host.Abort();
            // Other calls on a dropped connection are expected to throw, with a message that pairs
            // the exception type with a fixed inactivity text.
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }
    }
}
