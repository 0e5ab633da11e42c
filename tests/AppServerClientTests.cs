using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server on a loopback port of its own and drives
    /// AppServerClient as the COM client does.
    /// </summary>
    public class AppServerClientTests : IDisposable
    {
        /// <summary>
        /// Text that the tests expect at the end of a COMException message after a lost connection.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Field initializers run before the constructor, so the port is chosen before the host is
        /// opened on it.
        /// </summary>
        private readonly int puerto = PuertoLibre();
        private readonly AppServerClient cliente = new AppServerClient();
        /// <summary>
        /// Same object as cliente, seen through the Midas interface; it is assigned in the
        /// constructor.
        /// </summary>
        private readonly Midas.IAppServer proveedor;
        private ServiceHost host;
        private object datos;
        private object propietario;
        private string error;
        private int cuenta;

        public AppServerClientTests()
        {
            host = Program.Abrir(puerto);
            cliente.Set_Appserver("localhost", puerto.ToString());
            proveedor = cliente;
        }

        public void Dispose()
        {
            // Abort drops open sessions at once and acts on the latest host, including one
            // reopened by PerderConexion.
            host.Abort();
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system choose a free port; stopping the listener releases it so
            // Abrir can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int numero = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return numero;
        }

        private int Login(string usuario)
        {
            // The stored user and password are what the reconnection tests later see replayed as
            // ProgramLogin({"ana", "clave"}).
            return cliente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        /// <summary>
        /// Aborts the stand-in and opens a new one on the same port. Under Mono a channel that has
        /// made no call yet does not notice the abort, so each test calls once before this.
        /// </summary>
        private void PerderConexion()
        {
            // The new host starts new sessions, so per-session state such as the assigned company
            // is lost, while the static packet dictionary survives.
            host.Abort();
            host = Program.Abrir(puerto);
        }

        /// <summary>
        /// What the stand-in prints while the action runs.
        /// </summary>
        private static string Registro(Action accion)
        {
            TextWriter consola = Console.Out;
            StringWriter registro = new StringWriter();
            Console.SetOut(registro);
            try
            {
                accion();
            }
            finally
            {
                Console.SetOut(consola);
            }
            return registro.ToString();
        }

        [Fact]
        public void Set_Appserver_conecta_con_el_host_y_el_puerto_dados()
        {
            Assert.Equal(0, Login("ana"));
            AppServerClient otro = new AppServerClient();
            Assert.ThrowsAny<Exception>(() =>
            {
                // The second client points at a freshly freed port with nothing listening, so its
                // first call fails with whatever exception the client raises.
                otro.Set_Appserver("localhost", PuertoLibre().ToString());
                otro.BuscarFechaServidor();
            });
        }

        [Fact]
        public void ProgramLogin_devuelve_la_salida_o_el_rechazo_del_servidor()
        {
            Assert.Equal(0, Login("ana"));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login(""));
            Assert.Equal("Usuario no indicado", error);
        }

        [Fact]
        public void Los_proveedores_guardan_y_leen_paquetes_por_Midas()
        {
            byte[] paquete = { 1, 2, 3 };
            Assert.Equal(DBNull.Value, proveedor.AS_ApplyUpdates("Clientes", paquete, 0, out cuenta, ref propietario));
            object parametros = DBNull.Value;
            Assert.Equal(paquete, proveedor.AS_GetRecords("Clientes", -1, out cuenta, 0, null, ref parametros, ref propietario));
            Assert.Equal(1, cuenta);
            // Contains rather than equality, because the static dictionary also holds providers
            // stored by other tests.
            Assert.Contains("Clientes", (string)proveedor.AS_GetProviderNames());
            Assert.Equal("Clientes", proveedor.AS_GetParams("Clientes", ref propietario));
            Assert.Equal(paquete, proveedor.AS_RowRequest("Clientes", paquete, 0, ref propietario));
            Assert.Equal(2, proveedor.AS_DataRequest("Clientes", new object[] { "a", "b" }));
            proveedor.AS_Execute("Clientes", "DELETE", ref parametros, ref propietario);
            Assert.Equal("DELETE", parametros);
        }

        [Fact]
        public void AS_GetRecords_envia_Params_como_arreglo_y_lo_deja_vacio()
        {
            foreach (object valor in new object[] { new object[] { "a", 1 }, 7, DBNull.Value })
            {
                object parametros = valor;
                string registro = Registro(() => proveedor.AS_GetRecords("Vacio", 0, out cuenta, 0, "", ref parametros, ref propietario));
                Assert.Equal("", parametros);
                Assert.Contains(valor is object[] ? "{\"a\", 1}" : valor is int ? "{7}" : "{\"\"}", registro);
            }
        }

        [Fact]
        public void AS_DataRequest_y_Generic_envian_DBNull_como_un_texto_vacio()
        {
            string registro = Registro(() => Assert.Equal(1, proveedor.AS_DataRequest("Clientes", DBNull.Value)));
            Assert.Contains("AS_DataRequest(\"Clientes\", {\"\"})", registro);
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            // A value that is neither an array nor DBNull raises InvalidCastException directly
            // here, unlike GenerarRMT below, which wraps it in a COMException.
            Assert.Throws<InvalidCastException>(() => proveedor.AS_DataRequest("Clientes", "x"));
            Assert.Throws<InvalidCastException>(() => cliente.Generic("x", out datos));
        }

        [Fact]
        public void Generic_devuelve_la_respuesta_del_servidor()
        {
            Assert.Equal(2, cliente.Generic(new object[] { "a", 2 }, out datos));
            Assert.Equal(new object[] { "a", 2 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_el_reloj_del_servidor()
        {
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor_y_su_falla_vuelve_como_COMException()
        {
            Assert.Contains("ActualizarSalidas(\"NOM001\")", Registro(() => cliente.ActualizarSalidas("NOM001")));
            Assert.Equal("Programa no indicado", Assert.Throws<COMException>(() => cliente.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            cliente.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "?e=1", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOM001?e=1", "NOM002?e=1" }, datos);
        }

        [Fact]
        public void GenerarRMT_devuelve_la_respuesta_del_servidor()
        {
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQL_corre_en_la_empresa_asignada()
        {
            // The company is kept per session, and EjecutarSQL answers {company, statement}.
            cliente.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "E01", "SELECT 1" }, datos);
            // An empty statement gives code 1 and the error text, not an exception.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia no indicada", error);
        }

        [Fact]
        public void AS_GetRecords_y_EjecutarSQL_reconectan_y_repiten_el_login()
        {
            Login("ana");
            cliente.AsignaEmpresa(new object[] { "E01" });
            // This call comes before the first PerderConexion, so the channel has made a call and
            // notices the abort.
            proveedor.AS_ApplyUpdates("Reconexion", new byte[] { 9 }, 0, out cuenta, ref propietario);
            PerderConexion();
            object parametros = DBNull.Value;
            // The read reconnects, replays the stored login and still finds packet {9}, because
            // the dictionary is static.
            string registro = Registro(() => Assert.Equal(new byte[] { 9 }, proveedor.AS_GetRecords("Reconexion", -1, out cuenta, 0, "", ref parametros, ref propietario)));
            Assert.Contains("ProgramLogin({\"ana\", \"clave\"})", registro);
            // After a timeout the server may already have run a write, so it is raised, not resent.
            PerderConexion();
            // The login is replayed, but the statement itself is not sent and the call fails with
            // the inactivity text.
            registro = Registro(() => Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message));
            Assert.Contains("ProgramLogin({\"ana\", \"clave\"})", registro);
            Assert.DoesNotContain("EjecutarSQL", registro);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The retry reaches a new session where the company "E01" was never assigned, so the
            // first item is null.
            Assert.Equal(new object[] { null, "SELECT 1" }, datos);
            PerderConexion();
            // A write after a lost connection fails without reaching the server.
            Assert.DoesNotContain("AS_ApplyUpdates", Registro(() => Assert.Throws<COMException>(() => proveedor.AS_ApplyUpdates("Reconexion", new byte[] { 8 }, 0, out cuenta, ref propietario))));
        }

        [Fact]
        public void Generic_y_AS_Execute_no_reintentan_tras_perder_la_conexion()
        {
            Login("ana");
            PerderConexion();
            string texto = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos)).Message;
            // The message begins with the exception's type name and ends with the inactivity text.
            Assert.StartsWith("System.", texto);
            Assert.EndsWith(Inactividad, texto);
            object parametros = null;
            Assert.Throws<COMException>(() => proveedor.AS_Execute("Clientes", "DELETE", ref parametros, ref propietario));
        }

        [Fact]
        public void ProgramLogin_sin_conexion_devuelve_0_con_el_texto_de_la_excepcion()
        {
            Login("ana");
            PerderConexion();
            // Without a connection ProgramLogin still returns 0, sets datos to 0 and puts the
            // exception text in error.
            Assert.Equal(0, Login("ana"));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Un_login_repetido_que_el_servidor_rechaza_levanta_su_texto()
        {
            // The only call before the loss is a rejected login, and that is what gets replayed.
            // Its rejection text becomes the EjecutarSQL exception message.
            Login("");
            PerderConexion();
            Assert.Equal("Usuario no indicado", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void Los_errores_locales_vuelven_como_COMException_con_el_texto_de_cada_miembro()
        {
            // A local cast failure comes back with the type name followed by two spaces.
            // ProgramLogin's message carries no type name.
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => cliente.GenerarRMT("x")).Message);
            Assert.DoesNotContain("System.", Assert.Throws<COMException>(() => cliente.ProgramLogin("x", out datos, out error)).Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal_y_no_hace_nada_antes_de_Set_Appserver()
        {
            // Disposing a client that was never given a server does nothing. Once disposed, a call
            // raises a COMException naming ObjectDisposedException.
            new AppServerClient().Dispose();
            cliente.Dispose();
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }
    }
}
