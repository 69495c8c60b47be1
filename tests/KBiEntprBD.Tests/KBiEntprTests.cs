/*
 * Runs KBiEntpr the way a COM client would, against two in-process Listeners: Server never times
 * out, and IdleServer resets any session left idle for more than one second. Each test makes its
 * own client with Connect, which calls Set_Appserver and then ProgramLogin. The test then checks
 * values that the Service object for that connection computes only from its inputs. The Records
 * and Commands stores are static and shared by every test, so each test uses its own provider
 * name. The two Lost_sessions tests wait past the idle timeout and then check which calls recover
 * the session and which ones report its loss.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using KBiEntprBD;
using KBiEntprServer;
using Xunit;

namespace KBiEntprBD.Tests
{
    /// <summary>Drives KBiEntpr as a COM client does, against the stand-in server in-process.</summary>
    public class KBiEntprTests
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and an idle time of 0 turns off ReceiveTimeout,
        /// so sessions on this server never time out.
        /// </summary>
        static readonly Listener Server = new Listener(0, 0);
        /// <summary>
        /// A 1-second idle time sets ReceiveTimeout to 1000 ms, so a session left unused for longer
        /// is reset by the server.
        /// </summary>
        static readonly Listener IdleServer = new Listener(0, 1);
        /// <summary>
        /// This is the text that the calls which do not retry are expected to carry in their
        /// COMException message after the session is lost.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado";

        /// <summary>
        /// The login result is not checked. With an empty password, Service.ProgramLogin returns 1
        /// and leaves loggedIn false, so the session stays unauthenticated.
        /// </summary>
        static KBiEntpr Connect(Listener server, string password = "secreto")
        {
            var entpr = new KBiEntpr();
            entpr.Set_Appserver("127.0.0.1", server.Port.ToString());
            entpr.ProgramLogin(new object[] { "ana", password }, out object data, out string error);
            return entpr;
        }

        /// <summary>
        /// The params array becomes the Delta, and Service adds each element as one row. For
        /// example, two inner arrays become rows 0 and 1.
        /// </summary>
        static void Apply(KBiEntpr entpr, string provider, params object[] rows)
        {
            object owner = null;
            entpr.AS_ApplyUpdates(provider, rows, 0, out int errorCount, ref owner);
        }

        [Fact]
        public void Set_Appserver_builds_a_session_that_keeps_its_login()
        {
            using KBiEntpr entpr = Connect(Server), other = new KBiEntpr();
            // Service.Generic returns pDataIN.Length, which is 3 here. The call only succeeds
            // because Connect logged this session in.
            Assert.Equal(3, entpr.Generic(new object[] { 1, 2, 3 }, out object data));
            other.Set_Appserver("127.0.0.1", Server.Port.ToString());
            // other never logged in. Every connection has its own Service, so CheckLogin throws,
            // and its FaultException text is expected inside a COMException.
            Assert.Contains("is not logged in", Assert.Throws<COMException>(() => other.Generic(new object[] { 1 }, out data)).Message);
        }

        [Fact]
        public void ProgramLogin_returns_the_servers_result_data_and_error()
        {
            using var entpr = new KBiEntpr();
            entpr.Set_Appserver("127.0.0.1", Server.Port.ToString());
            // An empty password makes Service return 1 with this error text and leaves the session
            // logged out.
            Assert.Equal(1, entpr.ProgramLogin(new object[] { "ana", "" }, out object data, out string error));
            Assert.Equal("User and password are required", error);
            Assert.Equal(0, entpr.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            // pDataOUT is {user, session number}. Only the user is checked, because the number
            // depends on how many sessions the process opened before.
            Assert.Equal("ana", ((object[])data)[0]);
            Assert.Equal("", error);
            // Passing a string where object[] is expected should raise a COMException.
            Assert.Throws<COMException>(() => entpr.ProgramLogin("ana", out data, out error));
        }

        [Fact]
        public void AS_ApplyUpdates_and_AS_GetRecords_store_and_read_rows()
        {
            using var entpr = Connect(Server);
            object owner = "owner";
            // Service returns null and ErrorCount 0. The test expects the client to turn null into
            // DBNull.Value and to send OwnerData back unchanged.
            Assert.Equal(DBNull.Value, entpr.AS_ApplyUpdates("Records", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errorCount, ref owner));
            Assert.Equal(0, errorCount);
            Assert.Equal("owner", owner);
            object parameters = DBNull.Value;
            // With Count 1, rows.Take(1) keeps only the first stored row. No other test writes to
            // "Records".
            object records = entpr.AS_GetRecords("Records", 1, out int recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, records);
            // Service never assigns Params. The "" that comes back is the value the test expects
            // from the client for a DBNull.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_sends_any_Params_as_an_array()
        {
            using var entpr = Connect(Server);
            Apply(entpr, "Params", new object[] { 1 });
            object owner = null;
            // Both a scalar and an array must be accepted as Params, because the service contract
            // takes object[]. Count -1 returns every row, and Apply stored exactly one.
            foreach (object value in new object[] { 5, new object[] { 1, "a" } })
            {
                object parameters = value;
                Assert.Single((object[])entpr.AS_GetRecords("Params", -1, out int recsOut, 0, "", ref parameters, ref owner));
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers()
        {
            using var entpr = Connect(Server);
            Apply(entpr, "Names", new object[] { 1 });
            // The names are joined with commas and include the providers of every other test, so
            // only membership is checked.
            Assert.Contains("Names", ((string)entpr.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_Execute_keeps_the_params_that_AS_GetParams_returns()
        {
            using var entpr = Connect(Server);
            object parameters = new object[] { "p1", 2 }, owner = null;
            entpr.AS_Execute("Execute", "UPDATE", ref parameters, ref owner);
            // AS_Execute stores (CommandText, Params) under the provider, and AS_GetParams returns
            // that stored Params.
            Assert.Equal(new object[] { "p1", 2 }, entpr.AS_GetParams("Execute", ref owner));
        }

        [Fact]
        public void AS_DataRequest_and_AS_RowRequest_answer_from_the_provider()
        {
            using var entpr = Connect(Server);
            Assert.Equal(new object[] { "a", 1 }, entpr.AS_DataRequest("Rows", new object[] { "a", 1 }));
            // The test expects DBNull to reach the service as {""}, which Service echoes back.
            Assert.Equal(new object[] { "" }, entpr.AS_DataRequest("Rows", DBNull.Value));
            // Here the InvalidCastException is expected as is, not wrapped in a COMException.
            Assert.Throws<InvalidCastException>(() => entpr.AS_DataRequest("Rows", "a"));
            Apply(entpr, "Rows", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object owner = null;
            // Row is used as a zero-based index: 1 selects the second applied row.
            Assert.Equal(new object[] { 2, "Luis" }, entpr.AS_RowRequest("Rows", 1, 0, ref owner));
        }

        [Fact]
        public void Generic_returns_what_the_server_computed()
        {
            using var entpr = Connect(Server);
            Assert.Equal(2, entpr.Generic(new object[] { "a", 1 }, out object data));
            Assert.Equal(new object[] { "a", 1 }, data);
            // As with AS_DataRequest, DBNull arrives as {""}, so the length is 1.
            Assert.Equal(1, entpr.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
            Assert.Throws<InvalidCastException>(() => entpr.Generic("a", out data));
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_date()
        {
            using var entpr = Connect(Server);
            // Service answers with DateTime.Now on the same machine, and the one-minute margin
            // covers the round trip.
            Assert.InRange(entpr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Program_calls_answer_from_the_server()
        {
            using var entpr = Connect(Server);
            entpr.ActualizarSalidas("NOM01");
            // Each program code becomes "programs/<code>.exe".
            entpr.BuscarPathProgramaArreglo(new object[] { "NOM01", "RH02" }, "", "U", "ana", out object paths);
            Assert.Equal(new object[] { "programs/NOM01.exe", "programs/RH02.exe" }, paths);
            // Unlike Generic and AS_DataRequest, this cast failure is expected inside a
            // COMException whose message names the exception type.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => entpr.BuscarPathProgramaArreglo("NOM01", "", "U", "ana", out paths)).Message);
            Assert.Equal(3, entpr.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_answers_with_the_statement_and_the_assigned_company()
        {
            using var entpr = Connect(Server);
            // Company lives on this session's Service object, so it must be assigned before
            // EjecutarSQL and on the same client.
            entpr.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(0, entpr.EjecutarSQL(new object[] { "SELECT 1" }, out object data, out string error));
            Assert.Equal(new object[] { "SELECT 1", "EMP01" }, data);
            // An empty statement makes Service return 1 with this error.
            Assert.Equal(1, entpr.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("The statement is empty", error);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            var entpr = Connect(Server);
            entpr.Dispose();
            // After Dispose, any call is expected to fail with a COMException that mentions
            // Disposed.
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => entpr.GenerarRMT(new object[] { 1 })).Message);
        }

        [Fact]
        public void Lost_sessions_are_recovered_by_replaying_the_login()
        {
            var clients = new KBiEntpr[8];
            for (int i = 0; i < clients.Length; i++)
            {
                // Client 7 logs in with an empty password, so its recorded login is one that
                // fails.
                clients[i] = Connect(IdleServer, i == 7 ? "" : "secreto");
            }
            // 2.5 seconds is well past the 1-second ReceiveTimeout, so the server has reset every
            // one of these sessions.
            Thread.Sleep(2500);
            object owner = null, parameters = DBNull.Value;
            // This and the next six calls each go through a reset session and are expected to
            // succeed, so the client must reconnect and log in again before retrying. 672 and 676
            // depend on the row added here.
            Assert.Equal(DBNull.Value, clients[0].AS_ApplyUpdates("Idle", new object[] { new object[] { 1 } }, 0, out int errorCount, ref owner));
            Assert.NotEmpty((object[])clients[1].AS_GetRecords("Idle", -1, out int recsOut, 0, "", ref parameters, ref owner));
            Assert.Equal(new object[] { "x" }, clients[2].AS_DataRequest("Idle", new object[] { "x" }));
            Assert.Contains("Idle", (string)clients[3].AS_GetProviderNames());
            // Service returns null when Commands has no entry for the provider.
            Assert.Null(clients[4].AS_GetParams("Idle", ref owner));
            Assert.Equal(new object[] { 1 }, clients[5].AS_RowRequest("Idle", 0, 0, ref owner));
            Assert.Equal(0, clients[6].EjecutarSQL(new object[] { "SELECT 1" }, out object data, out string error));
            // Replaying client 7's failed login returns the login error, which is expected as the
            // whole COMException message.
            Assert.Equal("User and password are required", Assert.Throws<COMException>(() => clients[7].AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Lost_sessions_are_reported_by_the_calls_that_do_not_retry()
        {
            var clients = new KBiEntpr[8];
            for (int i = 0; i < clients.Length; i++)
            {
                clients[i] = Connect(IdleServer);
            }
            Thread.Sleep(2500);
            object owner = null, parameters = null, data;
            Assert.DoesNotContain(Inactivity, Assert.Throws<COMException>(() => clients[0].AS_Execute("Idle", "", ref parameters, ref owner)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => clients[1].Generic(new object[] { 1 }, out data)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => clients[2].BuscarFechaServidor()).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => clients[3].ActualizarSalidas("NOM01")).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => clients[4].BuscarPathProgramaArreglo(new object[] { "NOM01" }, "", "", "", out data)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => clients[5].GenerarRMT(new object[] { 1 })).Message);
            // This call is expected to report the raw communication exception type rather than the
            // inactivity text.
            Assert.StartsWith("System.ServiceModel.CommunicationException", Assert.Throws<COMException>(() => clients[6].AsignaEmpresa(new object[] { 1 })).Message);
            Assert.Equal(0, clients[7].ProgramLogin(new object[] { "ana", "secreto" }, out data, out string error));
            // On success Service answers {user, number} with an empty error, so 0 and a non-empty
            // error show that this reply was not produced by the server.
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
            // These clients are disposed by hand because the array is not covered by using.
            foreach (KBiEntpr entpr in clients)
            {
                entpr.Dispose();
            }
        }
    }
}
