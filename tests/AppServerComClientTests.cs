/*
 * Exercises AppServerComClient the way a COM caller would, against an AppServerStandIn host opened
 * in this process, checking both the values the client returns and the lines the host appends to
 * AppServerStandIn.Calls. xUnit builds a new instance for each test, so the constructor picks a
 * port and opens the host, and Dispose aborts it. Connect points the client at the port and logs
 * in. LoseConnection replaces the host so that the client's channel goes stale, and it records how
 * many calls exist so that Received returns only the later ones. The reconnect tests then show
 * which calls are resent after an automatic re-login and which only reconnect.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServer;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each call of AppServerComClient, made as the COM client does, against the stand-in
    /// application server opened in this process on a free loopback port.
    /// </summary>
    public class AppServerComClientTests : IDisposable
    {
        /// <summary>
        /// Chosen once and reused by LoseConnection, so the address the client was given still
        /// reaches the replacement host.
        /// </summary>
        private readonly int port;
        private ServiceHost host;
        private readonly AppServerComClient client = new AppServerComClient();
        /// <summary>
        /// Number of entries in AppServerStandIn.Calls to skip in Received; it is read and written
        /// under the list's lock because the host's threads append to it.
        /// </summary>
        private int seen;

        public AppServerComClientTests()
        {
            // Port 0 lets the OS assign a free port; the listener is stopped at once so the host
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // These two names are the providers; AS_GetProviderNames later returns them joined as
            // "Customers,Orders".
            host = AppServerStandIn.Open(port, "Customers", "Orders");
        }

        public void Dispose()
        {
            // Mono may crash when a host is aborted while a connection is still being set up
            Thread.Sleep(300);
            host.Abort();
        }

        private void Connect()
        {
            client.Set_Appserver("localhost", port.ToString());
            Object dataOut;
            String error;
            // The login must succeed with code 0; these credentials are the ones the client
            // replays when it reconnects, as Received later shows.
            Assert.Equal(0, client.ProgramLogin(new Object[] { "ana", "secret" }, out dataOut, out error));
        }

        // Aborts the stand-in and opens a new one on the same port: the client's next call fails
        private void LoseConnection()
        {
            Thread.Sleep(300);
            host.Abort();
            // The new host has no session for the client, so the client's next call on its old
            // channel fails.
            host = AppServerStandIn.Open(port, "Customers", "Orders");
            // Counting after the new host opens leaves out every earlier call, this test's login
            // included.
            lock (AppServerStandIn.Calls)
                seen = AppServerStandIn.Calls.Count;
        }

        // The lines the stand-in received since the last LoseConnection
        private String[] Received()
        {
            // ToArray inside the lock takes a snapshot that host threads cannot change while it is
            // being read.
            lock (AppServerStandIn.Calls)
                return AppServerStandIn.Calls.Skip(seen).ToArray();
        }

        [Fact]
        public void LoginReturnsTheServersCodeAndData()
        {
            client.Set_Appserver("localhost", port.ToString());
            Object dataOut;
            String error;
            Assert.Equal(0, client.ProgramLogin(new Object[] { "ana", "secret" }, out dataOut, out error));
            // On success the user name comes back as dataOut.
            Assert.Equal(new Object[] { "ana" }, dataOut);
            // A refused login is not an exception: it returns code 1 and puts the server's message
            // in error.
            Assert.Equal(1, client.ProgramLogin(new Object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("The password is missing", error);
        }

        [Fact]
        public void LoginAfterLostConnectionReturnsZeroWithTheMessage()
        {
            client.Set_Appserver("localhost", port.ToString());
            Thread.Sleep(300);
            host.Abort();
            Object dataOut;
            String error;
            // With no host listening, the login still returns 0, the same code as success, so only
            // a non-empty error shows that it failed.
            Assert.Equal(0, client.ProgramLogin(new Object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(String.IsNullOrEmpty(error));
        }

        [Fact]
        public void ApplyUpdatesAndGetRecordsCarryTheDataPacket()
        {
            Connect();
            int errorCount;
            Object ownerData = null;
            var delta = Encoding.UTF8.GetBytes("row 1");
            // An accepted delta gives DBNull.Value and errorCount 0, and the same bytes come back
            // from the AS_GetRecords call that follows.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Customers", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            Object parameters = DBNull.Value;
            // The recorded line shows a null command text sent as "", DBNull parameters sent as
            // [""], and a null ownerData sent as null.
            Assert.Equal(delta, client.AS_GetRecords("Customers", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("AS_GetRecords(\"Customers\", -1, 0, \"\", [\"\"], null)", Received().Last());
            Assert.Equal(1, recsOut);

            // With one item ([""]) recsOut was 1; with these two items it is 2, and parameters
            // comes back as "".
            parameters = new Object[] { "a", "b" };
            client.AS_GetRecords("Customers", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void DataRequestSendsDBNullAsAnEmptyItemAndRefusesOtherValues()
        {
            Connect();
            // DBNull goes out as [""] and the reply is ""; an array comes back joined, and a bare
            // string raises COMException.
            Assert.Equal("", client.AS_DataRequest("Customers", DBNull.Value));
            Assert.Equal("AS_DataRequest(\"Customers\", [\"\"])", Received().Last());
            Assert.Equal("a,b", client.AS_DataRequest("Customers", new Object[] { "a", "b" }));
            Assert.Throws<COMException>(() => client.AS_DataRequest("Customers", "a"));
        }

        [Fact]
        public void ProviderCallsForward()
        {
            Connect();
            Assert.Equal("Customers,Orders", client.AS_GetProviderNames());
            Object ownerData = "mine";
            // The server returns the ownerData it received and replaces it with the provider name.
            Assert.Equal("mine", client.AS_GetParams("Orders", ref ownerData));
            Assert.Equal("Orders", ownerData);
            Assert.Equal("row 7", client.AS_RowRequest("Orders", "row 7", 2, ref ownerData));
            Object parameters = "p";
            client.AS_Execute("Orders", "delete", ref parameters, ref ownerData);
            // The recorded ownerData is "Orders" because AS_GetParams replaced it.
            Assert.Equal("AS_Execute(\"Orders\", \"delete\", \"p\", \"Orders\")", Received().Last());
        }

        [Fact]
        public void CustomCallsForward()
        {
            Connect();
            Object dataOut;
            // DBNull follows the same [""] rule here, so dataOut is [""] and the result is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new Object[] { "" }, dataOut);
            // The host runs in-process, so the server's time must fall within a minute of the
            // local clock.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("P01");
            Assert.Equal("ActualizarSalidas(\"P01\")", Received().Last());
            client.BuscarPathProgramaArreglo(new Object[] { "P01", "P02" }, "x", "A", "ana", out dataOut);
            Assert.Equal(new Object[] { "P01", "P02" }, dataOut);
            // Three items give 3.
            Assert.Equal(3, client.GenerarRMT(new Object[] { 1, 2, 3 }));
            client.AsignaEmpresa(new Object[] { "E9" });
            Assert.Equal("AsignaEmpresa(\"E9\")", Received().Last());

            String error;
            Assert.Equal(0, client.EjecutarSQL(new Object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new Object[] { "select 1" }, dataOut);
            // An empty statement returns 1 with the message in error, not an exception.
            Assert.Equal(1, client.EjecutarSQL(new Object[] { "" }, out dataOut, out error));
            Assert.Equal("The statement is empty", error);
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptionsWithTheirMessage()
        {
            client.Set_Appserver("localhost", port.ToString());
            // A call made before login fails with the operation name in front of the server's
            // message.
            var before = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("AS_GetProviderNames: the session has not logged in", before.Message);
            Connect();
            Object ownerData = null;
            var unknown = Assert.Throws<COMException>(() => client.AS_GetParams("Nobody", ref ownerData));
            Assert.Equal("Unknown provider: Nobody", unknown.Message);
        }

        [Fact]
        public void LostConnectionIsRetriedAfterLoggingInAgain()
        {
            Connect();
            int count;
            Object ownerData = null;
            LoseConnection();
            Object parameters = "";
            // The call is resent once after an automatic re-login; the new host holds no Orders
            // data, so the result is an empty array.
            Assert.Equal(new byte[0], client.AS_GetRecords("Orders", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal(new[] { "ProgramLogin(\"ana\", \"secret\")", "AS_GetRecords(\"Orders\", -1, 0, \"\", [\"\"], null)" }, Received());

            // A server that reads the client's first bytes and closes: the login inside the reconnect fails too
            Thread.Sleep(300);
            host.Abort();
            // Binds the freed port so the client's reconnect reaches a socket that reads and then
            // closes.
            var dropping = new TcpListener(IPAddress.Loopback, port);
            dropping.Start();
            dropping.BeginAcceptSocket(r =>
            {
                var socket = dropping.EndAcceptSocket(r);
                socket.Receive(new byte[100]);
                socket.Close();
            }, null);
            // The login made during the reconnect fails as well, and that failure reaches the
            // caller as a COMException.
            Assert.Throws<COMException>(() => client.AS_GetRecords("Orders", -1, out count, 0, "", ref parameters, ref ownerData));
            dropping.Stop();
        }

        [Fact]
        public void CallsThatMayHaveRunAreReconnectedButNotRepeated()
        {
            Connect();
            int count;
            Object ownerData = null;
            LoseConnection();
            // The client logs in again but does not resend AS_ApplyUpdates, because the first
            // attempt may already have reached the server; the caller gets a COMException.
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Orders", new byte[] { 1 }, -1, out count, ref ownerData));
            Assert.Equal(new[] { "ProgramLogin(\"ana\", \"secret\")" }, Received());

            LoseConnection();
            Object dataOut;
            String error;
            Assert.Throws<COMException>(() => client.EjecutarSQL(new Object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new[] { "ProgramLogin(\"ana\", \"secret\")" }, Received());
        }

        [Fact]
        public void GenericAndExecuteAreNotRetried()
        {
            Connect();
            LoseConnection();
            Object dataOut;
            var generic = Assert.Throws<COMException>(() => client.Generic(new Object[] { "a" }, out dataOut));
            // Generic fails with this message, and Received stays empty, so not even a re-login is
            // attempted.
            Assert.Contains("El tiempo de inactividad ha sido superado", generic.Message);
            Assert.Empty(Received());

            Connect();
            LoseConnection();
            Object parameters = "", ownerData = null;
            // AS_Execute behaves like Generic: no re-login and no resend.
            Assert.Throws<COMException>(() => client.AS_Execute("Orders", "delete", ref parameters, ref ownerData));
            Assert.Empty(Received());
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Connect();
            client.Dispose();
            // After Dispose every call fails with a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
