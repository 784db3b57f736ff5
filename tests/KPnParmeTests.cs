using AppServer;
using KPnParmeBD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KPnParmeBD.Tests
{
    // The stand-in app server, hosted in the test process on a free loopback port; its call lines are kept in Log.
    public class AppServerHost : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly int Port;
        public ServiceHost Host;

        public AppServerHost()
        {
            // Binding to port 0 lets the operating system pick a free loopback port; it is read
            // back and the listener stopped so the ServiceHost can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Console.SetOut(TextWriter.Synchronized(Log));
            // Host is not readonly because the lost-session test replaces it with a host reopened
            // on the same port.
            Host = KactusAppServer.Open(Port);
        }

        public void Dispose()
        {
            // Abort rather than Close, so teardown does not wait on sessions still open, such as
            // those left after a timeout.
            Host.Abort();
        }
    }

    public class KPnParmeTests : IClassFixture<AppServerHost>, IDisposable
    {
        readonly AppServerHost server;
        readonly List<KPnParme> clients = new List<KPnParme>();

        public KPnParmeTests(AppServerHost server)
        {
            this.server = server;
        }

        // Mono's ServiceHost serves only a few sessions at once: each test closes the ones it opened.
        public void Dispose()
        {
            clients.ForEach(kpn => kpn.Dispose());
        }

        KPnParme Client()
        {
            // Leaves the address unset, so the first two tests can call Set_Appserver themselves.
            KPnParme kpn = new KPnParme();
            clients.Add(kpn);
            return kpn;
        }

        KPnParme Connect(string user = "ana")
        {
            KPnParme kpn = Client();
            kpn.Set_Appserver("127.0.0.1", server.Port.ToString());
            object dataOut;
            string error;
            // The result is ignored: with user "" the session stays refused, which the
            // lost-session test relies on.
            kpn.ProgramLogin(new object[] { user }, out dataOut, out error);
            return kpn;
        }

        static void Store(KPnParme kpn, string provider, params object[] rows)
        {
            int errorCount;
            object ownerData = null;
            // The rows go out as the delta, and errorCount is ignored.
            kpn.AS_ApplyUpdates(provider, rows, 0, out errorCount, ref ownerData);
        }

        // Holds the server at its log line until the client times out: the call must end in a COMException, not be sent again.
        // Mono's server stops taking sessions once a channel whose call timed out is closed, so that one stays open.
        void TimesOut(KPnParme kpn, Action call)
        {
            lock (Console.Out)
                Assert.Throws<COMException>(call);
            clients.Remove(kpn);
        }

        [Fact]
        public void Set_Appserver_reaches_the_server_at_that_host_and_port()
        {
            KPnParme kpn = Client();
            // Nothing is expected to listen on port 1, so the call fails; both steps are inside
            // the lambda, so it does not matter which one throws.
            Assert.ThrowsAny<Exception>(() => { kpn.Set_Appserver("127.0.0.1", "1"); kpn.BuscarFechaServidor(); });
            kpn.Set_Appserver("127.0.0.1", server.Port.ToString());
            kpn.BuscarFechaServidor();
        }

        [Fact]
        public void ProgramLogin_returns_the_servers_code_data_and_error()
        {
            KPnParme kpn = Client();
            kpn.Set_Appserver("127.0.0.1", server.Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, kpn.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, kpn.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("A user is needed to log in", error);
        }

        [Fact]
        public void AS_GetRecords_returns_the_providers_rows_and_their_number()
        {
            KPnParme kpn = Connect();
            Store(kpn, "GetRecords", new object[] { 1, "a" }, new object[] { 2, "b" });
            int recsOut;
            object parameters = new object[] { "p" }, ownerData = null;
            object rows = kpn.AS_GetRecords("GetRecords", 1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { new object[] { 1, "a" } }, rows);
            // Expects the client to hand back an empty string in parameters, whatever it sent.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_sends_a_DBNull_or_single_param_as_an_array()
        {
            KPnParme kpn = Connect();
            Store(kpn, "Params", new object[] { 1 });
            int recsOut;
            object ownerData = null;
            foreach (object value in new object[] { DBNull.Value, 7 })
            {
                object parameters = value;
                // DBNull.Value should reach the server as an empty array and 7 as {7}.
                kpn.AS_GetRecords("Params", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Assert.Equal("", parameters);
            }
            Assert.Contains("AS_GetRecords(Params, -1, 0, , {}, null)", server.Log.ToString());
            Assert.Contains("AS_GetRecords(Params, -1, 0, , {7}, null)", server.Log.ToString());
        }

        [Fact]
        public void AS_ApplyUpdates_reaches_the_provider_and_returns_what_it_refused()
        {
            KPnParme kpn = Connect();
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, kpn.AS_ApplyUpdates("Apply", new object[] { new object[] { 1 } }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(new object[] { "bad" }, kpn.AS_ApplyUpdates("Apply", new object[] { "bad" }, 0, out errorCount, ref ownerData));
            Assert.Equal(1, errorCount);
            TimesOut(kpn, () => kpn.AS_ApplyUpdates("Apply", new object[] { new object[] { 2 } }, 0, out errorCount, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_returns_the_servers_answer_and_sends_DBNull_as_an_empty_string()
        {
            KPnParme kpn = Connect();
            Assert.Equal(new object[] { "x", 2 }, kpn.AS_DataRequest("Data", new object[] { "x", 2 }));
            // DBNull.Value is expected to go out as {""}, which the echo returns.
            Assert.Equal(new object[] { "" }, kpn.AS_DataRequest("Data", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_returns_the_servers_providers()
        {
            KPnParme kpn = Connect();
            Store(kpn, "Names", new object[] { 1 });
            // Contains rather than Equal, because the static tables also hold providers stored by
            // other tests.
            Assert.Contains("Names", (object[])kpn.AS_GetProviderNames());
        }

        [Fact]
        public void AS_Execute_hands_the_params_to_the_provider_and_AS_GetParams_returns_them()
        {
            KPnParme kpn = Connect();
            object parameters = new object[] { "a", 1 }, ownerData = null;
            kpn.AS_Execute("Execute", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "a", 1 }, kpn.AS_GetParams("Execute", ref ownerData));
            Assert.Contains("AS_Execute(Execute, UPDATE, {a, 1}, null)", server.Log.ToString());
        }

        [Fact]
        public void AS_RowRequest_returns_the_servers_answer_for_that_row()
        {
            KPnParme kpn = Connect();
            Store(kpn, "Rows", new object[] { 1, "a" }, new object[] { 2, "b" });
            object ownerData = null;
            Assert.Equal(new object[] { 2, "b" }, kpn.AS_RowRequest("Rows", new object[] { 2 }, 0, ref ownerData));
        }

        [Fact]
        public void Generic_returns_the_servers_code_and_data_and_sends_DBNull_as_an_empty_string()
        {
            KPnParme kpn = Connect();
            object dataOut;
            Assert.Equal(2, kpn.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
            // DBNull.Value is expected to go out as {""}: one element gives code 1.
            Assert.Equal(1, kpn.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_clock()
        {
            // The server runs in the test process and shares its clock, so a minute either side is
            // allowed.
            Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_and_AsignaEmpresa_reach_the_server()
        {
            KPnParme kpn = Connect();
            kpn.ActualizarSalidas("NM001");
            kpn.AsignaEmpresa(new object[] { "420" });
            Assert.Contains("ActualizarSalidas(NM001)", server.Log.ToString());
            Assert.Contains("AsignaEmpresa({420})", server.Log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_the_servers_paths()
        {
            object paths;
            Connect().BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { "ana/NM001", "ana/NM002" }, paths);
        }

        [Fact]
        public void GenerarRMT_returns_the_servers_code()
        {
            Assert.Equal(3, Connect().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_returns_the_servers_code_data_and_error()
        {
            KPnParme kpn = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, kpn.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, kpn.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The statement is empty", error);
            TimesOut(kpn, () => kpn.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
        }

        [Fact]
        public void A_lost_session_is_opened_again_with_the_saved_login()
        {
            // refused logs in with "", so its session is refused and the login it saves is the
            // empty user.
            KPnParme kpn = Connect(), refused = Connect("");
            Store(kpn, "Lost", new object[] { 1 }, new object[] { 2 });
            // Closing and reopening on the same port drops every session; the tables are static,
            // so "Lost" keeps its rows while new sessions start logged out.
            server.Host.Close();
            server.Host = AppServer.KactusAppServer.Open(server.Port);
            // Mono's client sees the lost session as a TimeoutException, on which a read such as AS_GetRecords is retried.
            int recsOut;
            object parameters = "", ownerData = null;
            Assert.Equal(new object[] { new object[] { 1 }, new object[] { 2 } }, kpn.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            COMException ex = Assert.Throws<COMException>(() => refused.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // refused's repeated login with "" fails, and the login error text becomes the
            // COMException message.
            Assert.Equal("A user is needed to log in", ex.Message);
        }

        [Fact]
        public void A_server_fault_reaches_the_caller_as_a_COMException()
        {
            int recsOut;
            object parameters = "", ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => Connect().AS_GetRecords("Nobody", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Unknown provider Nobody", ex.Message);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            KPnParme kpn = Connect();
            kpn.Dispose();
            // After Dispose, a call on the closed channel is expected to surface as a
            // COMException.
            Assert.Throws<COMException>(() => kpn.BuscarFechaServidor());
        }
    }
}
