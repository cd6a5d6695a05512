/*
 * Runs the server's host inside the test process on a free loopback port and drives KEd3rcop
 * through it as a COM client would, checking both results and the COMException messages that carry
 * server faults. xUnit makes a new KEd3rcopTests for each test, so each test gets its own Servidor
 * and a client already logged in as "ana", and Dispose closes the client before the host. The
 * SQLite connection is static on the server, so tables outlive each host, and each test creates
 * its table under its own name. Some tests reach KEd3rcop's private field com by reflection to
 * shorten timeouts, or restart the host to drop the session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KEd3rcopBD;
using Xunit;

namespace KEd3rcopBD.Tests
{
    /// <summary>
    /// The application server's stand-in, hosted in this process on a free loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// The port comes from a listener bound to port 0, which the OS gives a free one.
        /// </summary>
        public int Puerto;
        /// <summary>
        /// Settable because PerdidaDeSesion_AS_GetRecordsEntraDeNuevoYReintenta swaps in a new host
        /// on the same port; Dispose closes whichever host is current.
        /// </summary>
        public ServiceHost Host;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            // The listener is stopped so that Iniciar can bind the same port.
            libre.Stop();
            Host = AppServer.Program.Iniciar(Puerto);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Every job through KEd3rcop as the COM client drives it. One class: the tests share the
    /// stand-in's database; each opens its own host, as Mono's net.tcp listener can lose a
    /// connection that comes in while it starts a new accept after earlier sessions.
    /// </summary>
    public class KEd3rcopTests : IDisposable
    {
        /// <summary>
        /// The tests compare it with COMException.Message, so it must match the server's fault text
        /// character for character.
        /// </summary>
        private const string SinSesion = "La sesión no ha iniciado: llame primero a ProgramLogin";
        private Servidor servidor;
        private KEd3rcop cliente;
        /// <summary>
        /// datos and error are the out targets of every call; after the constructor datos still
        /// holds the login's output, which the first test checks.
        /// </summary>
        private object datos;
        private string error;
        private object propietario;

        public KEd3rcopTests()
        {
            servidor = new Servidor();
            cliente = Conectar();
            // Every test that uses cliente relies on this login, since the server faults on any
            // call but ProgramLogin before a session user is set.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
        }

        public void Dispose()
        {
            cliente.Dispose();
            servidor.Dispose();
        }

        private KEd3rcop Conectar()
        {
            // The new client is not logged in, which the session tests need.
            KEd3rcop nuevo = new KEd3rcop();
            nuevo.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            return nuevo;
        }

        private void Tabla(string nombre)
        {
            // The name is joined into the SQL unquoted, so callers pass a plain identifier that no
            // other test uses, or CREATE TABLE fails on the shared database.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TABLE " + nombre + " (codigo INTEGER, nombre TEXT)" }, out datos, out error));
            // Four values bind in order to give the rows (1, "uno") and (2, NULL); datos then
            // holds { 2 }, the affected count.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "INSERT INTO " + nombre + " VALUES (?, ?), (?, ?)", 1, "uno", 2, null }, out datos, out error));
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOUnErrorSinLanzar()
        {
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            KEd3rcop otro = Conectar();
            // An empty user name gives 1 and a message through error, not an exception.
            Assert.Equal(1, otro.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Se necesita un usuario para iniciar la sesión", error);
            otro.Dispose();
        }

        [Fact]
        public void SinSesion_LasLlamadasLanzanElMensajeDelServidor_ConSesionPasan()
        {
            KEd3rcop otro = Conectar();
            // Without a login, the server's fault reaches the caller as a COMException whose
            // Message is the fault text unchanged.
            Assert.Equal(SinSesion, Assert.Throws<COMException>(() => otro.BuscarFechaServidor()).Message);
            Assert.Equal(SinSesion, Assert.Throws<COMException>(() => otro.AsignaEmpresa(new object[] { "01" })).Message);
            Assert.Equal(SinSesion, Assert.Throws<COMException>(() => otro.ActualizarSalidas("NM001")).Message);
            Assert.Equal(0, otro.ProgramLogin(new object[] { "luis" }, out datos, out error));
            otro.AsignaEmpresa(new object[] { "01" });
            otro.ActualizarSalidas("NM001");
            otro.Dispose();
        }

        [Fact]
        public void EjecutarSQL_LeeLasFilasYDevuelveLosErrores()
        {
            Tabla("sql_prueba");
            Assert.Equal(new object[] { 2 }, (object[])datos);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM sql_prueba WHERE codigo >= ? ORDER BY codigo", 1 }, out datos, out error));
            // SQLite INTEGER values come back as long, hence 1L, and NULL comes back as null.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, (object[])datos);
            // The server turns the SqliteException into return code 1, with its message in error.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC nada" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        /// <summary>
        /// A new session whose calls time out after half a second.
        /// </summary>
        private KEd3rcop Apurado()
        {
            KEd3rcop nuevo = Conectar();
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "luis" }, out datos, out error));
            // GetField returns null if the field com is renamed, and the cast then fails; the 500
            // ms timeout applies only to this client's channel.
            IContextChannel canal = (IContextChannel)typeof(KEd3rcop).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(nuevo);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            return nuevo;
        }

        [Fact]
        public void TiempoAgotado_EjecutarSQLYAS_ApplyUpdatesNoReenvianElCambio()
        {
            // numeros holds 1 to 300.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TABLE numeros AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 300) SELECT x FROM c" }, out datos, out error));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TABLE lenta (n INTEGER)" }, out datos, out error));
            // Each insert into lenta makes the trigger count 300 × 300 × 300 = 27,000,000
            // combinations, which the test needs to run past the 500 ms timeout.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TRIGGER lento AFTER INSERT ON lenta BEGIN SELECT count(*) FROM numeros a, numeros b, numeros c WHERE a.x + b.x + c.x > 0; END" }, out datos, out error));
            // The timeout reaches the caller as a COMException whose message starts with the
            // exception's type name.
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => Apurado().EjecutarSQL(new object[] { "INSERT INTO lenta VALUES (1)" }, out datos, out error)).Message);
            // The server runs this SELECT only after the slow insert releases its lock, so it sees
            // that insert's row.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT n FROM lenta" }, out datos, out error));
            // Exactly one row means the timed-out insert ran once and was not sent again.
            Assert.Equal(new object[] { new object[] { 1L } }, (object[])datos);
            int errores;
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => Apurado().AS_ApplyUpdates("lenta", new object[] { new object[] { 2 } }, -1, out errores, ref propietario)).Message);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT n FROM lenta ORDER BY n" }, out datos, out error));
            // The ApplyUpdates row 2 also lands once, beside the earlier 1.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, (object[])datos);
        }

        [Fact]
        public void AS_ApplyUpdatesYGetRecords()
        {
            Tabla("registros");
            int errores;
            object delta = new object[] { new object[] { 3, "tres" } };
            // With no rejected rows the server returns null, and the test expects DBNull.Value
            // from the client and 0 errors.
            Assert.Equal(System.DBNull.Value, cliente.AS_ApplyUpdates("registros", delta, -1, out errores, ref propietario));
            Assert.Equal(0, errores);
            int cuantos;
            object parametros = System.DBNull.Value;
            // Rows come back in rowid order, so the delta row (3, "tres") is the third, after
            // Tabla's two.
            object filas = cliente.AS_GetRecords("registros", -1, out cuantos, 0, null, ref parametros, ref propietario);
            Assert.Equal(3, cuantos);
            Assert.Equal(new object[] { 3L, "tres" }, ((object[])filas)[2]);
            // parametros went in as DBNull.Value and is expected back as "".
            Assert.Equal("", parametros);
            // Count 2 limits the result to the first two rows.
            cliente.AS_GetRecords("registros", 2, out cuantos, 0, null, ref parametros, ref propietario);
            Assert.Equal(2, cuantos);
            COMException e = Assert.Throws<COMException>(() => cliente.AS_GetRecords("no_existe", -1, out cuantos, 0, null, ref parametros, ref propietario));
            Assert.Equal("Proveedor desconocido: no_existe", e.Message);
        }

        [Fact]
        public void AS_ProveedoresParametrosFilaYEjecucion()
        {
            Tabla("proveedor");
            // The names are every table joined by commas, including other tests' tables, hence
            // Contains.
            Assert.Contains("proveedor", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "codigo", "nombre" }, (object[])cliente.AS_GetParams("proveedor", ref propietario));
            // The match is on the first column, so Row { 1 } finds codigo = 1.
            Assert.Equal(new object[] { 1L, "uno" }, (object[])cliente.AS_RowRequest("proveedor", new object[] { 1 }, 0, ref propietario));
            object parametros = new object[] { "dos", 2 };
            cliente.AS_Execute("proveedor", "UPDATE proveedor SET nombre = ? WHERE codigo = ?", ref parametros, ref propietario);
            // The values bind in order ("dos" to nombre, 2 to codigo), and Params comes back as
            // the affected count, 1.
            Assert.Equal(1, parametros);
        }

        [Fact]
        public void AS_DataRequestYGeneric_ConviertenDBNull()
        {
            // The test expects DBNull.Value sent as Data to come back as { "" }, while a string
            // that is no array raises InvalidCastException rather than COMException.
            Assert.Equal(new object[] { "" }, (object[])cliente.AS_DataRequest("x", System.DBNull.Value));
            Assert.Throws<InvalidCastException>(() => cliente.AS_DataRequest("x", "no es un arreglo"));
            object salida;
            // 1 is the length of the one-element array that DBNull.Value becomes.
            Assert.Equal(1, cliente.Generic(System.DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void ServiciosDelServidor()
        {
            // Client and server share this machine's clock, so a one-minute window is enough.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001" }, "-x", "U", "ana", out rutas);
            // Each path is the program code plus ".exe", a space, then the parameter string.
            Assert.EndsWith("NM001.exe -x", (string)((object[])rutas)[0]);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void PerdidaDeSesion_AS_GetRecordsEntraDeNuevoYReintenta()
        {
            Tabla("reintento");
            servidor.Host.Close();
            // The new host has no session for cliente, but the tables remain, since the database
            // is static.
            servidor.Host = AppServer.Program.Iniciar(servidor.Puerto);
            int cuantos;
            object parametros = System.DBNull.Value;
            // The test expects the client to log in again and retry, so Tabla's two rows still
            // come back.
            cliente.AS_GetRecords("reintento", -1, out cuantos, 0, "", ref parametros, ref propietario);
            Assert.Equal(2, cuantos);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            cliente.Dispose();
            // The fixture's Dispose then disposes cliente a second time, so this test passes only
            // if a repeated Dispose does not throw.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }
    }
}
