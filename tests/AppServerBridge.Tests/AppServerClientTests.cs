/*
 * Exercises AppServerClient against the server process that StandIn starts once per test class
 * through xUnit's class fixture, so every test shares one in-memory SQLite database whose tables
 * outlive each test. Tests that write therefore pick a provider or key no other test uses. Each
 * test takes a logged-in client from server.Client() or WithRows and compares the answers with
 * what AppServerService computes. Integers come back as long because SQLite reads integer columns
 * as 64-bit. Only the last test runs its own server, so its restarts leave the shared one alone.
 */
using System;
using System.Runtime.InteropServices;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    public class AppServerClientTests : IClassFixture<StandIn>
    {
        readonly StandIn server;

        public AppServerClientTests(StandIn server)
        {
            this.server = server;
        }

        /// <summary>A logged-in client whose provider holds the rows {1, "a"}, {2, "b"} and {3, "c"}.</summary>
        AppServerClient WithRows(string provider)
        {
            AppServerClient client = server.Client();
            object owner = null;
            // The provider name becomes a table with columns c1 and c2, created on the first
            // insert; calling this twice with one name would store the rows twice, hence one name
            // per test.
            client.AS_ApplyUpdates(provider, new object[] { new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" } }, -1, out _, ref owner);
            return client;
        }

        [Fact]
        public void SetAppserverConnectsAndProgramLoginReturnsTheServersAnswer()
        {
            AppServerClient client = new AppServerClient();
            client.Set_Appserver("127.0.0.1", server.Port.ToString());
            // Login is the pair StandIn gives the server at start, so the server answers 0, echoes
            // the user name and leaves the error text empty.
            Assert.Equal(0, client.ProgramLogin(StandIn.Login, out object data, out string text));
            Assert.Equal(new object[] { "tester" }, data);
            Assert.Equal("", text);
        }

        [Fact]
        public void AFailedLoginOrAnUnreachableServerGivesOneWithTheErrorText()
        {
            AppServerClient client = new AppServerClient();
            client.Set_Appserver("127.0.0.1", server.Port.ToString());
            Assert.Equal(1, client.ProgramLogin(new object[] { "tester", "wrong" }, out _, out string text));
            Assert.Equal("Wrong user or password for tester", text);
            // FreePort returns a loopback port it has just opened and closed, so nothing listens
            // there and the re-pointed client cannot connect.
            client.Set_Appserver("127.0.0.1", StandIn.FreePort().ToString());
            Assert.Equal(1, client.ProgramLogin(StandIn.Login, out _, out text));
            Assert.StartsWith("Could not connect to net.tcp://127.0.0.1:", text);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersClock()
        {
            // Server and test share one machine clock, so the margin only has to cover the call's
            // own time.
            Assert.InRange(server.Client().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AS_GetProviderNamesNamesTheProviders()
        {
            // The list holds every table in the shared database, including other tests' providers,
            // so only membership is checked.
            Assert.Contains("Names", ((string)WithRows("Names").AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecordsWithoutCommandTextGivesAtMostCountRows()
        {
            object owner = null, param = DBNull.Value;
            // The server builds SELECT * FROM the provider only for an empty CommandText, and the
            // expected rows show this null is treated as empty; Count 2 stops the reader after two
            // of three rows.
            object rows = WithRows("Records").AS_GetRecords("Records", 2, out int count, 0, null, ref param, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, rows);
            Assert.Equal(2, count);
        }

        [Fact]
        public void AS_ApplyUpdatesAddsTheRowsCountsFailuresAndAnswersDBNull()
        {
            AppServerClient client = server.Client();
            object owner = null, param = DBNull.Value;
            // The second row has one value for a two-column table, so its INSERT fails and counts
            // as one error while the first row is kept; the server answers null, expected here as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Apply", new object[] { new object[] { 1, "a" }, new object[] { 2 } }, -1, out int errors, ref owner));
            Assert.Equal(1, errors);
            // Count -1 means no limit, since the server's reader stops early only for a count of
            // zero or more.
            Assert.Equal(new object[] { new object[] { 1L, "a" } }, client.AS_GetRecords("Apply", -1, out _, 0, "", ref param, ref owner));
        }

        [Fact]
        public void AS_GetParamsGivesTheProvidersColumns()
        {
            object owner = null;
            Assert.Equal(new object[] { "c1", "c2" }, WithRows("Params").AS_GetParams("Params", ref owner));
        }

        [Fact]
        public void AS_RowRequestGivesTheRowOfThatKey()
        {
            object owner = null;
            // The key is matched against the first column, c1, and only the first match is
            // returned, as one row rather than a list.
            Assert.Equal(new object[] { 2L, "b" }, WithRows("Row").AS_RowRequest("Row", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequestGivesTheRowsOfTheKeys()
        {
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 3L, "c" } }, WithRows("Data").AS_DataRequest("Data", new object[] { 1, 3 }));
        }

        [Fact]
        public void AS_ExecuteRunsTheCommandWithItsParams()
        {
            AppServerClient client = WithRows("Exec");
            object owner = null, param = new object[] { 2 };
            // The command names the table directly; the provider only has to exist. With 2 bound,
            // c1 >= 2 deletes two rows, and the server puts that count into OwnerData.
            client.AS_Execute("Exec", "DELETE FROM Exec WHERE c1 >= ?", ref param, ref owner);
            Assert.Equal(2, owner);
            param = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1L, "a" } }, client.AS_GetRecords("Exec", -1, out _, 0, "", ref param, ref owner));
        }

        [Fact]
        public void GenericGivesTheServersResultAndData()
        {
            Assert.Equal(2, server.Client().Generic(new object[] { "a", 1 }, out object data));
            Assert.Equal(new object[] { "a", 1 }, data);
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            AppServerClient client = server.Client();
            // The server stores the logged-in user, the code and the time as c1, c2 and c3 of
            // Salidas, so the lookup by code finds "tester".
            client.ActualizarSalidas("ExitProgram");
            client.EjecutarSQL(new object[] { "SELECT c1 FROM Salidas WHERE c2 = ?", "ExitProgram" }, out object rows, out _);
            Assert.Equal(new object[] { new object[] { "tester" } }, rows);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesAPathForEachProgram()
        {
            server.Client().BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "ADM", "tester", out object paths);
            Assert.Equal(new object[] { "ADM/tester/P1 -x", "ADM/tester/P2 -x" }, paths);
        }

        [Fact]
        public void GenerarRMTRecordsTheRMTAndGivesItsNumber()
        {
            AppServerClient client = server.Client();
            // The input is joined with spaces into "RMT 7", and last_insert_rowid is read under
            // the insert's lock, so the number is this row's rowid even while other sessions
            // insert.
            int number = client.GenerarRMT(new object[] { "RMT", 7 });
            client.EjecutarSQL(new object[] { "SELECT c2 FROM RMT WHERE rowid = ?", number }, out object rows, out _);
            Assert.Equal(new object[] { new object[] { "RMT 7" } }, rows);
        }

        [Fact]
        public void AsignaEmpresaAssignsTheCompany()
        {
            AppServerClient client = server.Client();
            client.AsignaEmpresa(new object[] { "Company7" });
            client.EjecutarSQL(new object[] { "SELECT c1 FROM Empresas WHERE c2 = ?", "Company7" }, out object rows, out _);
            Assert.Equal(new object[] { new object[] { "tester" } }, rows);
        }

        [Fact]
        public void EjecutarSQLGivesTheRowsOrTheDatabasesError()
        {
            AppServerClient client = server.Client();
            // The first element is the SQL and the rest are bound in order: 41 + 1 gives 42; an
            // unknown column raises a SQLite error that comes back as result 1 with its message.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT ? + 1", 41 }, out object rows, out string error));
            Assert.Equal(new object[] { new object[] { 42L } }, rows);
            Assert.Equal("", error);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT missing" }, out _, out error));
            Assert.Contains("no such column: missing", error);
        }

        [Fact]
        public void AServerFaultReachesTheCallerAsACOMExceptionWithItsReason()
        {
            object owner = null;
            // FaultBehavior builds the fault with a RelatesTo header so the client can match it to
            // this call and raise it with the fault's reason as Message.
            COMException e = Assert.Throws<COMException>(() => server.Client().AS_GetParams("Missing", ref owner));
            Assert.Equal("Provider Missing does not exist", e.Message);
        }

        [Fact]
        public void DBNullReachesTheServerAsTheCodeReplacesIt()
        {
            AppServerClient client = server.Client();
            object owner = null, param = DBNull.Value;
            // The answers show DBNull.Value arriving as an array of one empty string: SELECT ?
            // yields "", Generic counts one element and echoes it, and AS_DataRequest matches the
            // row whose c1 is empty.
            Assert.Equal(new object[] { new object[] { "" } }, client.AS_GetRecords("", -1, out _, 0, "SELECT ?", ref param, ref owner));
            param = new object[] { 1, 2 };
            Assert.Equal(new object[] { new object[] { 1L, 2L } }, client.AS_GetRecords("", -1, out _, 0, "SELECT ?, ?", ref param, ref owner));
            Assert.Equal(1, client.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
            client.AS_ApplyUpdates("Blank", new object[] { new object[] { "", "blank" }, new object[] { "x", "y" } }, -1, out _, ref owner);
            Assert.Equal(new object[] { new object[] { "", "blank" } }, client.AS_DataRequest("Blank", DBNull.Value));
        }

        [Fact]
        public void ANonArrayGivesGenericsInvalidCastAndACOMExceptionFromEjecutarSQL()
        {
            AppServerClient client = server.Client();
            // The same non-array input fails with different exception types, so a caller catching
            // only COMException misses Generic's error.
            Assert.Throws<InvalidCastException>(() => client.Generic("x", out _));
            Assert.Throws<COMException>(() => client.EjecutarSQL("x", out _, out _));
        }

        [Fact]
        public void ACallAfterDisposeGivesACOMException()
        {
            AppServerClient client = server.Client();
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void AfterADroppedConnectionSomeCallsLogInAgainAndRetryWhileOthersFail()
        {
            // A separate server, because Restart kills the process and starts one with an empty
            // database, which would wipe the shared tables.
            using (StandIn own = new StandIn())
            {
                AppServerClient client = own.Client();
                own.Restart();
                // The new server has no tables, so the list is empty; any answer at all shows the
                // client logged in again and retried, since the server refuses calls before login.
                Assert.Equal("", client.AS_GetProviderNames());
                own.Restart();
                Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT ?", 7 }, out object rows, out _));
                Assert.Equal(new object[] { new object[] { 7L } }, rows);
                own.Restart();
                Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
                // Generic does not reconnect either on the next call, which leaves the channel
                // faulted: Dispose must abort it, as Close would throw.
                Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
                client.Dispose();
                // With the server gone the new login fails, so the retry does not go out.
                client = own.Client();
                own.Dispose();
                Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            }
        }
    }
}
