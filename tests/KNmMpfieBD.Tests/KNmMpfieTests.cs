using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmMpfieBD.Tests
{
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The server splits each USER=PASSWORD argument at '=' into its login table, so ana with
        /// secreta is the only valid login.
        /// </summary>
        public readonly StandIn Server = new StandIn(StandIn.FreePort(), "ana=secreta");

        public void Dispose() => Server.Dispose();
    }

    // Each test goes through KNmMpfie as the Delphi host does: Set_Appserver, ProgramLogin, then the calls.
    public class KNmMpfieTests : IClassFixture<ServerFixture>
    {
        readonly int port;

        public KNmMpfieTests(ServerFixture fixture) => port = fixture.Server.Port;

        static KNmMpfie Connect(int port)
        {
            var kactus = new KNmMpfie();
            kactus.Set_Appserver("localhost:" + port, "KNmMpfieWCF");
            // Login has to succeed first, because the server rejects most calls from a session
            // that has not logged in.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "secreta" }, out _, out _));
            return kactus;
        }

        static object[] Sql(KNmMpfie kactus, string sql)
        {
            // A successful statement comes back as 0 with an empty error string.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { sql }, out object rows, out string error));
            Assert.Equal("", error);
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_ReturnsServerDataOrItsError()
        {
            using var kactus = new KNmMpfie();
            kactus.Set_Appserver("localhost:" + port, "KNmMpfieWCF");

            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "secreta" }, out object data, out string error));
            // The server answers a good login with the user name alone as data.
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "mala" }, out _, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            // No server listens on a fresh free port, so the failed connection is expected as a
            // return of 1 with a non-empty error, not as an exception.
            using var unreachable = new KNmMpfie();
            unreachable.Set_Appserver("localhost:" + StandIn.FreePort(), "KNmMpfieWCF");
            Assert.Equal(1, unreachable.ProgramLogin(new object[] { "ana", "secreta" }, out _, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheErrorText()
        {
            using var kactus = Connect(port);
            Sql(kactus, "CREATE TABLE sql_clientes(id, nombre)");
            Sql(kactus, "INSERT INTO sql_clientes VALUES (1, 'Uno'), (2, 'Dos')");

            var rows = Sql(kactus, "SELECT * FROM sql_clientes ORDER BY id");
            // SQLite hands integers back as 64-bit values, hence 1L rather than 1.
            Assert.Equal(new object[] { 1L, "Uno" }, rows[0]);
            Assert.Equal(new object[] { 2L, "Dos" }, rows[1]);
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELEC mal" }, out _, out string error));
            // The SQLite exception's message comes back as error, with a return of 1.
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords_ReturnsTheRowsUpToCount()
        {
            using var kactus = Connect(port);
            Sql(kactus, "CREATE TABLE rec_clientes(id, nombre)");
            object owner = null;
            var delta = new object[] { new object[] { 1, "Uno" }, new object[] { 2, "Dos" }, new object[] { 3, "Tres" } };

            // The server returns null when every row went in, and the test expects that null as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("rec_clientes", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            object parameters = DBNull.Value;
            // A null CommandText selects the whole provider table, and Count 2 makes the server
            // drop rows past the second, so recsOut is 2 of the 3 inserted rows.
            var rows = (object[])kactus.AS_GetRecords("rec_clientes", 2, out int recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { new object[] { 1L, "Uno" }, new object[] { 2L, "Dos" } }, rows);

            // One value for a two-column table makes SQLite reject the INSERT; the server catches
            // it per row, counts it, and returns its message in an array.
            var failed = (object[])kactus.AS_ApplyUpdates("rec_clientes", new object[] { new object[] { 4 } }, 0, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Contains("2 columns", (string)failed[0]);
        }

        [Fact]
        public void ProviderCalls_ReturnWhatTheServerComputed()
        {
            using var kactus = Connect(port);
            Sql(kactus, "CREATE TABLE prov_articulos(codigo, precio)");
            object owner = null;
            object parameters = new object[] { "A1", 10 };
            // The ? placeholders are bound in order to the Params array.
            kactus.AS_Execute("prov_articulos", "INSERT INTO prov_articulos VALUES (?, ?)", ref parameters, ref owner);

            Assert.Contains("prov_articulos", (string)kactus.AS_GetProviderNames());
            // AS_GetParams runs a LIMIT 0 query, so it yields the column names with no rows.
            Assert.Equal(new object[] { "codigo", "precio" }, kactus.AS_GetParams("prov_articulos", ref owner));
            // The key is matched against the first column: an array key uses its first element and
            // a plain value is used as is, and "B2" matches nothing, so it gives null.
            Assert.Equal(new object[] { "A1", 10L }, kactus.AS_RowRequest("prov_articulos", new object[] { "A1" }, 0, ref owner));
            Assert.Null(kactus.AS_RowRequest("prov_articulos", "B2", 0, ref owner));
            Assert.Equal(new object[] { "x", 1 }, kactus.AS_DataRequest("prov_articulos", new object[] { "x", 1 }));
            // The server echoes Data back, and DBNull.Value is expected to arrive as one empty
            // string.
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("prov_articulos", DBNull.Value));
        }

        [Fact]
        public void KactusCalls_ReachTheServer()
        {
            using var kactus = Connect(port);
            // AsignaEmpresa keeps the company in the session. ActualizarSalidas then writes the
            // program, the logged-in user and that company into salidas, which the server creates
            // at startup.
            kactus.AsignaEmpresa(new object[] { "EMP01" });
            kactus.ActualizarSalidas("NOM100");
            Assert.Contains(Sql(kactus, "SELECT * FROM salidas"), row => ((object[])row).SequenceEqual(new object[] { "NOM100", "ana", "EMP01" }));

            Sql(kactus, "INSERT INTO programas VALUES ('NOM200', 'C:\\Kactus\\NOM200.exe')");
            // Each code is looked up in programas on its own, and a code with no row, here NADA,
            // leaves null in its slot.
            kactus.BuscarPathProgramaArreglo(new object[] { "NOM200", "NADA" }, "", "U", "ana", out object paths);
            Assert.Equal(new object[] { "C:\\Kactus\\NOM200.exe", null }, paths);

            // The server's GenerarRMT and Generic return the input's length, and Generic also
            // echoes the input; DBNull.Value is expected to reach Generic as a one-element array
            // with an empty string.
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal(2, kactus.Generic(new object[] { "a", 1 }, out object data));
            Assert.Equal(new object[] { "a", 1 }, data);
            Assert.Equal(1, kactus.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
            // Server and test read the same machine clock, so a one-minute window either way is
            // enough.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            using var kactus = Connect(port);
            object owner = null;
            // SQLite throws for the missing table, the server turns that into a fault carrying the
            // message, and the caller is expected to see it as a COMException.
            var e = Assert.Throws<COMException>(() => kactus.AS_GetParams("no_existe", ref owner));
            Assert.Contains("no such table: no_existe", e.Message);
        }

        [Fact]
        public void LostSession_LogsInAgainWithTheSavedData()
        {
            // The test gets a port of its own because it kills and restarts its server.
            int recoveryPort = StandIn.FreePort();
            var server = new StandIn(recoveryPort, "ana=secreta");
            using var kactus = Connect(recoveryPort);
            object owner = null, parameters = DBNull.Value;
            try
            {
                server.Dispose();
                Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
                server = new StandIn(recoveryPort, "ana=secreta");
                // After the restart, the first call is expected to fail with this text, and the
                // next call to succeed after logging in again with the saved user and password.
                var e = Assert.Throws<COMException>(() => kactus.Generic(new object[] { 1 }, out _));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(kactus, "SELECT 1"));

                server.Dispose();
                server = new StandIn(recoveryPort, "ana=secreta");
                // Count -1 skips the server's trimming, and the fresh database's programas table
                // is empty, so recsOut is 0.
                kactus.AS_GetRecords("programas", -1, out int recsOut, 0, null, ref parameters, ref owner);
                Assert.Equal(0, recsOut);

                server.Dispose();
                // The new server knows only otro, so logging in again with ana's saved data fails
                // and the login error text reaches the caller.
                server = new StandIn(recoveryPort, "otro=clave");
                e = Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
                Assert.Equal("Usuario o clave incorrectos", e.Message);
            }
            finally
            {
                // server is reassigned at each restart, so this stops the most recent process.
                server.Dispose();
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var kactus = Connect(port);
            kactus.Dispose();
            // After Dispose, a call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
