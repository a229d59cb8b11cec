/*
 * Runs KSoEfepo against Servidor, hosted in this process over net.tcp on localhost. The tests
 * check that each IKSoEfepo and IAppServer call returns what the server echoes or stores, that
 * server faults reach the client as COMException with the fault text, and that the client recovers
 * after a server restart. ServidorLocal is a class fixture, so one host and port serve every
 * KSoEfepoTests test, while xUnit builds a fresh test instance, and so a fresh KSoEfepo, for each
 * test. Servidor faults any call on a session that has no successful ProgramLogin, so every test
 * logs in first. ReconexionTests uses its own ServidorLocal, so its restarts leave the shared host
 * alone.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoEfepoBD;
using KSoEfepoServer;
using Xunit;

namespace KSoEfepoBD.Tests
{
    // Abre el servidor de reemplazo en este proceso, en un puerto libre de localhost.
    public class ServidorLocal : IDisposable
    {
        /// <summary>
        /// Kept as a string because Set_Appserver takes strings, and fixed for the fixture's life
        /// so Reiniciar reopens at the same address.
        /// </summary>
        public readonly string Puerto;
        public ServiceHost Host;

        public ServidorLocal()
        {
            // Port 0 lets the system pick a free port. The listener is stopped after reading it so
            // Servidor can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Host = Servidor.Abrir(int.Parse(Puerto));
        }

        /// <summary>
        /// Drops every open session, so a client's next call meets a dead connection. Stored
        /// packages survive because Servidor's paquetes dictionary is static.
        /// </summary>
        public void Reiniciar()
        {
            Host.Close();
            Host = Servidor.Abrir(int.Parse(Puerto));
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KSoEfepoTests : IClassFixture<ServidorLocal>, IDisposable
    {
        private readonly KSoEfepo server = new KSoEfepo();

        public KSoEfepoTests(ServidorLocal servidor)
        {
            server.Set_Appserver("localhost", servidor.Puerto);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private int Login(string usuario, out object dataOut, out string error)
        {
            return server.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out error);
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacio()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, (object[])dataOut);

            // Same session as the accepted login above; because Servidor uses logueado |= ...,
            // this rejection does not undo the earlier login.
            Assert.NotEqual(0, Login("", out dataOut, out error));
            Assert.Equal("Usuario no informado", error);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            Login();
            // A one-minute window either side absorbs call time; client and server share this
            // machine's clock.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ApplyUpdatesYGetRecords_DevuelvenElPaqueteGuardado()
        {
            Login();
            object ownerData = "";
            int errorCount, recsOut;
            // Servidor returns null here, yet the test expects the client to hand back
            // DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parametros = DBNull.Value;
            Assert.Equal(new byte[] { 1, 2, 3 }, server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);
            // Params went in as DBNull.Value and is expected back as an empty string.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void LlamadasAppServer_RespondenDesdeLoRecibido()
        {
            Login();
            object ownerData = "";
            int errorCount;
            server.AS_ApplyUpdates("Proveedores", new byte[] { 9 }, -1, out errorCount, ref ownerData);
            // Contains rather than Equal: paquetes is static and shared, so other tests may
            // already have stored "Clientes".
            Assert.Contains("Proveedores", ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal("Proveedores", server.AS_GetParams("Proveedores", ref ownerData));
            Assert.Equal("fila 1", server.AS_RowRequest("Proveedores", "fila 1", 0, ref ownerData));
            // Servidor joins Data with commas; an empty result fits the client sending
            // DBNull.Value as a one-element array holding "", as Generic shows next.
            Assert.Equal("", server.AS_DataRequest("Proveedores", DBNull.Value));

            object parametros = "";
            server.AS_Execute("Proveedores", "REFRESH", ref parametros, ref ownerData);
            Assert.Equal("Proveedores: REFRESH", ownerData);
        }

        [Fact]
        public void LlamadasKactus_RespondenDesdeLoRecibido()
        {
            Login();
            object dataOut;
            // Generic returns the length of what arrived and echoes it, so 1 and { "" } show how
            // DBNull.Value was sent.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);

            server.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "programas/NOM001.exe", "programas/CON002.exe" }, (object[])dataOut);

            server.ActualizarSalidas("NOM001");
            server.AsignaEmpresa(new object[] { "01" });
            // GenerarRMT returns the element count: two here.
            Assert.Equal(2, server.GenerarRMT(new object[] { "2026", "12" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoOErrorDeSentenciaVacia()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);

            // Only an empty first element gives a nonzero result.
            Assert.NotEqual(0, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void FalloDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            Login();
            object ownerData = "", parametros = DBNull.Value;
            int recsOut;
            // Servidor throws FaultException("Proveedor desconocido: NoExiste"); the client must
            // surface exactly that text as a COMException.
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetRecords("NoExiste", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            // The test's own Dispose runs again after this, so a second Dispose must not throw.
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void TrasReiniciarElServidor_ReconectaYVuelveAHacerLogin()
        {
            using (ServidorLocal servidor = new ServidorLocal())
            using (KSoEfepo server = new KSoEfepo())
            {
                server.Set_Appserver("localhost", servidor.Puerto);
                object dataOut, ownerData = "", parametros = DBNull.Value;
                string error;
                int errorCount, recsOut;
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                server.AS_ApplyUpdates("Reconexion", new byte[] { 7 }, -1, out errorCount, ref ownerData);

                servidor.Reiniciar();
                // The first call after a restart succeeds: the new session must be logged in, or
                // Servidor would fault, so the client logs in again by itself, and the static
                // paquetes still holds { 7 }.
                Assert.Equal(new byte[] { 7 }, server.AS_GetRecords("Reconexion", -1, out recsOut, 0, "", ref parametros, ref ownerData));

                // Mono da la conexión caída como TimeoutException: se reconecta, pero la escritura no se reenvía.
                servidor.Reiniciar();
                // This time the dead connection shows up as a TimeoutException wrapped in
                // COMException, and the write is not retried.
                COMException ex = Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Reconexion", new byte[] { 8 }, -1, out errorCount, ref ownerData));
                Assert.StartsWith("System.TimeoutException", ex.Message);
                servidor.Reiniciar();
                ex = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.StartsWith("System.TimeoutException", ex.Message);
                // The failed call left a working reconnection behind, so the same statement now
                // succeeds.
                Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

                // The rejected login comes just before the restart; afterwards the new session
                // refuses the automatic login, and its error text arrives as the exception at 441.
                Assert.NotEqual(0, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
                servidor.Reiniciar();
                ex = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal("Usuario no informado", ex.Message);

                servidor.Reiniciar();
                // Even a valid login made straight after a restart is expected to report failure
                // with a nonzero result instead of throwing.
                Assert.NotEqual(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            }
        }
    }
}
