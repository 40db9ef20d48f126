/*
 * Runs the KNmGaCon client against the in-process stub application server. Each test instance
 * opens its own ServiceHost on a free loopback port and closes it in Dispose, and Conectar returns
 * a client that has already sent a login. ReiniciarServidor reopens the host on the same port,
 * dropping all per-session state, so the SesionCaida tests can check recovery. Server errors are
 * expected as COMException, and the stub's static provider dictionary and UltimaSalida are shared
 * by all tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmGaConWCF;
using Xunit;

namespace KNmGaConBD.Tests
{
    public class KNmGaConTests : IDisposable
    {
        private readonly string puerto;
        private ServiceHost host;

        public KNmGaConTests()
        {
            puerto = PuertoLibre().ToString();
            host = Program.Abrir(int.Parse(puerto));
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port; the listener is stopped at once so
        /// the host can take that port.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int libre = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return libre;
        }

        /// <summary>
        /// The login result is ignored; with an empty usuario the stub rejects the login and leaves
        /// a session with no user, which Errores_SeDevuelvenComoCOMException relies on.
        /// </summary>
        private KNmGaCon Conectar(string usuario = "admin")
        {
            KNmGaCon con = new KNmGaCon();
            con.Set_Appserver("127.0.0.1", puerto);
            object datos;
            string error;
            con.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
            return con;
        }

        /// <summary>
        /// The stub keeps one instance per session, so the new host has none of the old sessions,
        /// and a connected client's next call no longer finds its session.
        /// </summary>
        private void ReiniciarServidor()
        {
            host.Close();
            host = Program.Abrir(int.Parse(puerto));
        }

        [Fact]
        public void Set_Appserver_AbreUnaSesionNuevaConElServidor()
        {
            KNmGaCon con = Conectar();
            con.BuscarFechaServidor();

            // Set_Appserver opens a new session that no login has reached, so the stub's
            // ValidaSesion fault is expected to come back as COMException.
            con.Set_Appserver("127.0.0.1", puerto);
            Assert.Throws<COMException>(() => con.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLogin_DevuelveElCodigoYLosDatosDelServidor()
        {
            KNmGaCon con = Conectar();
            object datos;
            string error;
            Assert.Equal(0, con.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "admin" }, datos);

            Assert.Equal(1, con.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no informado", error);

            ReiniciarServidor();
            Assert.Equal(1, con.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_EnviaLaEntradaYUnDBNullComoCadenaVacia()
        {
            KNmGaCon con = Conectar();
            object datos;
            Assert.Equal(2, con.Generic(new object[] { "a", "b" }, out datos));
            Assert.Equal(new object[] { "a", "b" }, datos);

            // The stub echoes its input, so DBNull is seen arriving as a one-element array holding
            // an empty string, with 1 as the code.
            Assert.Equal(1, con.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void EjecutarSQL_DevuelveDatosOElErrorDelServidor()
        {
            KNmGaCon con = Conectar();
            object datos;
            string error;
            Assert.Equal(0, con.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The stub answers { empresa, sentencia }; no company was set here, so only index 1 is
            // checked.
            Assert.Equal("SELECT 1", ((object[])datos)[1]);

            Assert.Equal(1, con.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            KNmGaCon con = Conectar();
            object datos;
            string error;
            con.AsignaEmpresa(new object[] { "02" });
            con.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Assert.Equal("02", ((object[])datos)[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object rutas;
            Conectar().BuscarPathProgramaArreglo(new object[] { "KNmEmple", "KNmNomin" }, "/e01", "A", "admin", out rutas);
            Assert.Equal(new object[] { "KNmEmple.exe /e01", "KNmNomin.exe /e01" }, rutas);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Conectar().ActualizarSalidas("KNmSalida");
            // ActualizarSalidas returns nothing, so the test reads the static field the stub set;
            // this works because the host runs in the test process.
            Assert.Equal("KNmSalida", ServidorAplicaciones.UltimaSalida);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void LecturasMidas_DevuelvenLoDelProveedor()
        {
            KNmGaCon con = Conectar();
            int errores, registros;
            object dueno = "d";
            object parametros = "";
            con.AS_ApplyUpdates("dspLectura", new byte[] { 7 }, -1, out errores, ref dueno);

            Assert.Equal(new byte[] { 7 }, con.AS_GetRecords("dspLectura", -1, out registros, 0, "SELECT", ref parametros, ref dueno));
            Assert.Equal(1, registros);
            // Contains is used instead of Equal because the static provider dictionary also holds
            // names written by other tests.
            Assert.Contains("dspLectura", ((string)con.AS_GetProviderNames()).Split(';'));
            dueno = "x";
            Assert.Equal("dspLectura:x", con.AS_GetParams("dspLectura", ref dueno));
            Assert.Equal("dspLectura:fila:2", con.AS_RowRequest("dspLectura", "fila", 2, ref dueno));
            Assert.Equal("dspLectura:a,b", con.AS_DataRequest("dspLectura", new object[] { "a", "b" }));
        }

        [Fact]
        public void EscriturasMidas_GuardanLosDatosDelProveedor()
        {
            KNmGaCon con = Conectar();
            int errores, registros;
            object dueno = "";
            object parametros = "";
            // The stub returns null from AS_ApplyUpdates, which the client is expected to hand
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, con.AS_ApplyUpdates("dspEscritura", new byte[] { 1, 2 }, -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            Assert.Equal(new byte[] { 1, 2 }, con.AS_GetRecords("dspEscritura", -1, out registros, 0, "", ref parametros, ref dueno));

            // AS_Execute overwrites the provider's stored value with the command text, so the next
            // read returns the text instead of the bytes.
            con.AS_Execute("dspEscritura", "DELETE FROM t", ref parametros, ref dueno);
            Assert.Equal("DELETE FROM t", con.AS_GetRecords("dspEscritura", -1, out registros, 0, "", ref parametros, ref dueno));
        }

        [Fact]
        public void AS_GetRecords_AjustaCommandTextYParams()
        {
            KNmGaCon con = Conectar();
            int registros;
            object dueno = "";
            object parametros = DBNull.Value;
            // A null CommandText must reach the stub as text it can Trim, and DBNull parameters
            // add nothing between the parentheses, so the owner data comes back as "()" and
            // parametros comes back as an empty string.
            Assert.Null(con.AS_GetRecords("dspVacio", -1, out registros, 0, null, ref parametros, ref dueno));
            Assert.Equal(0, registros);
            Assert.Equal("()", dueno);
            Assert.Equal("", parametros);

            // A single value is sent as a one-entry parameter list, so "5" with SELECT gives
            // SELECT(5).
            parametros = "5";
            con.AS_GetRecords("dspVacio", -1, out registros, 0, "SELECT", ref parametros, ref dueno);
            Assert.Equal("SELECT(5)", dueno);
            Assert.Equal("", parametros);

            parametros = new object[] { "5", "6" };
            con.AS_GetRecords("dspVacio", -1, out registros, 0, "SELECT", ref parametros, ref dueno);
            Assert.Equal("SELECT(5,6)", dueno);
        }

        [Fact]
        public void AS_DataRequest_EnviaUnDBNullComoCadenaVacia()
        {
            // DBNull data join to an empty string on the stub, which leaves only the provider name
            // and the colon.
            Assert.Equal("dspVacio:", Conectar().AS_DataRequest("dspVacio", DBNull.Value));
        }

        [Fact]
        public void SesionCaida_SeReconectaConElUltimoLoginYReintenta()
        {
            KNmGaCon con = Conectar();
            object datos;
            string error;
            con.AsignaEmpresa(new object[] { "03" });
            // The restarted host drops the session that held company 03. The client is expected to
            // log in again with the last login and retry, so the query succeeds but the company
            // slot is null.
            ReiniciarServidor();

            Assert.Equal(0, con.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { null, "SELECT 1" }, datos);
        }

        [Fact]
        public void SesionCaida_ReingresoRechazadoLanzaElErrorDelServidor()
        {
            KNmGaCon con = Conectar();
            object datos;
            string error;
            // The last login sent is one the stub rejects, so replaying it after the restart
            // fails, and the stub's error text becomes the exception message.
            con.ProgramLogin(new object[] { "" }, out datos, out error);
            ReiniciarServidor();

            COMException ex = Assert.Throws<COMException>(() => con.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario no informado", ex.Message);
        }

        [Fact]
        public void SesionCaida_SinReintentoLanzaElTextoDeInactividad()
        {
            KNmGaCon con = Conectar();
            object datos;
            ReiniciarServidor();

            // Unlike EjecutarSQL in the tests above, Generic is expected to fail after the restart
            // with the inactivity message instead of being retried.
            COMException ex = Assert.Throws<COMException>(() => con.Generic(new object[] { "a" }, out datos));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Errores_SeDevuelvenComoCOMException()
        {
            KNmGaCon con = Conectar("");
            COMException ex = Assert.Throws<COMException>(() => con.BuscarFechaServidor());
            Assert.Equal("No hay un usuario autenticado en la sesión", ex.Message);

            // A string passed where an array is expected gives a message that starts with the
            // exception type name followed by two spaces.
            ex = Assert.Throws<COMException>(() => con.GenerarRMT("no es arreglo"));
            Assert.StartsWith("System.InvalidCastException  ", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmGaCon con = Conectar();
            con.Dispose();
            COMException ex = Assert.Throws<COMException>(() => con.GenerarRMT(new object[] { "a" }));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }
    }
}
