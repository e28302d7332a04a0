using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KGnPermaBD;
using Midas;
using Xunit;

namespace KGnPermaBD.Tests
{
    /// <summary>
    /// Drives KGnPerma as the COM client does, against the stand-in app server opened on a free port.
    /// </summary>
    public class KGnPermaTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        /// <summary>
        /// The concrete object is kept for Dispose and for reading its private channel by
        /// reflection; perma and appServer are this same instance seen through its two interfaces.
        /// </summary>
        private readonly KGnPerma kgnPerma = new KGnPerma();
        private readonly IKGnPerma perma;
        private readonly IAppServer appServer;
        private readonly StringWriter registro = new StringWriter();
        /// <summary>
        /// Sent by ref in every provider call of a test, so whatever a call writes back is what the
        /// next call sends.
        /// </summary>
        private object ownerData = "propietario";
        private object dataOut;
        private string error;
        private int cuenta;

        public KGnPermaTests()
        {
            // Binding to port 0 makes the OS pick an unused port, which is read back and then
            // released so the host can take it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Console.SetOut(registro);
            host = AppServer.Program.Open(port);
            perma = kgnPerma;
            appServer = kgnPerma;
            perma.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort tears the host down at once, without waiting for open sessions to close.
            host.Abort();
        }

        private void Ingresar()
        {
            Assert.Equal(0, perma.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        private void ReiniciarServidor()
        {
            // Dropping the host ends every session, so the new instance starts with no logged-in
            // user and KGnPerma's channel points at a session that no longer exists.
            host.Abort();
            host = AppServer.Program.Open(port);
        }

        [Fact]
        public void ProgramLogin_ingresa_y_abre_la_sesion()
        {
            Ingresar();
            Assert.Equal(new object[] { "Bienvenido ana", "clave" }, (object[])dataOut);
            Assert.Equal("", error);
            // A provider call that succeeds shows that the session is now logged in.
            Assert.Equal("p", appServer.AS_GetParams("p", ref ownerData));
        }

        [Fact]
        public void AS_GetRecords_devuelve_el_paquete_y_limpia_Params()
        {
            Ingresar();
            object parametros = new object[] { "p1", 2 };
            object paquete = appServer.AS_GetRecords("dspEmpleados", 10, out cuenta, 0, "select 1", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "dspEmpleados", "select 1", new object[] { "p1", 2 } }, (object[])paquete);
            Assert.Equal(10, cuenta);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_el_resultado_del_servidor()
        {
            Ingresar();
            Assert.Equal(new object[] { "delta" }, (object[])appServer.AS_ApplyUpdates("dspEmpleados", new object[] { "delta" }, -1, out cuenta, ref ownerData));
            Assert.Equal(0, cuenta);

            // The server applies the delta after the client has timed out: it is not sent again.
            ((IContextChannel)typeof(KGnPerma).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kgnPerma)).OperationTimeout = TimeSpan.FromSeconds(1);
            RegistroLento lento = new RegistroLento();
            Console.SetOut(lento);
            Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("dspEmpleados", new object[] { "delta" }, -1, out cuenta, ref ownerData));
            // Exactly one log line proves the timed-out call reached the server once and was not
            // sent again.
            Assert.Equal("AS_ApplyUpdates(dspEmpleados, {delta}, -1, propietario)" + Environment.NewLine, lento.ToString());
        }

        /// <summary>
        /// Holds the server up for two seconds after it logs a call to AS_ApplyUpdates.
        /// </summary>
        private class RegistroLento : StringWriter
        {
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (value.StartsWith("AS_ApplyUpdates"))
                {
                    Thread.Sleep(2000);
                }
            }
        }

        [Fact]
        public void AS_DataRequest_devuelve_los_datos()
        {
            Ingresar();
            Assert.Equal(new object[] { "dato", 1 }, (object[])appServer.AS_DataRequest("dspEmpleados", new object[] { "dato", 1 }));
        }

        [Fact]
        public void AS_GetProviderNames_devuelve_los_proveedores_de_la_sesion()
        {
            Ingresar();
            appServer.AS_GetParams("dspCargos", ref ownerData);
            // Only dspCargos, since each test has a new session and ProgramLogin records no
            // provider.
            Assert.Equal("dspCargos", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_devuelve_los_parametros_del_proveedor()
        {
            Ingresar();
            Assert.Equal("dspCargos", appServer.AS_GetParams("dspCargos", ref ownerData));
            Assert.Equal("propietario", ownerData);
        }

        [Fact]
        public void AS_RowRequest_devuelve_la_fila()
        {
            Ingresar();
            Assert.Equal("fila", appServer.AS_RowRequest("dspCargos", "fila", 1, ref ownerData));
        }

        [Fact]
        public void AS_Execute_devuelve_Params_del_servidor()
        {
            Ingresar();
            object parametros = new object[] { "p1" };
            appServer.AS_Execute("dspCargos", "update cargos", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "update cargos", new object[] { "p1" } }, (object[])parametros);
        }

        [Fact]
        public void Generic_devuelve_resultado_y_datos()
        {
            Ingresar();
            Assert.Equal(2, perma.Generic(new object[] { "uno", "dos" }, out dataOut));
            Assert.Equal(new object[] { "uno", "dos" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_el_reloj_del_servidor()
        {
            Ingresar();
            Assert.InRange(perma.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            Ingresar();
            perma.ActualizarSalidas("PROG01");
            Assert.Contains("ActualizarSalidas(PROG01)", registro.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_los_programas()
        {
            Ingresar();
            perma.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "params", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "PROG01", "PROG02" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado()
        {
            Ingresar();
            Assert.Equal(3, perma.GenerarRMT(new object[] { "rmt", 1, 2 }));
        }

        [Fact]
        public void AsignaEmpresa_llega_al_servidor()
        {
            Ingresar();
            perma.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Contains("AsignaEmpresa({EMP01})", registro.ToString());
        }

        [Fact]
        public void EjecutarSQL_devuelve_resultado_datos_y_error()
        {
            Ingresar();
            Assert.Equal(1, perma.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Ejecutar_devuelve_resultado_datos_y_error()
        {
            Ingresar();
            Assert.Equal(2, perma.Ejecutar(new object[] { "proceso", 3 }, out dataOut, out error));
            Assert.Equal(new object[] { "proceso", 3 }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Ingresar();
            kgnPerma.Dispose();
            // After Dispose a call on the closed channel reaches the caller as a COMException.
            Assert.Throws<COMException>(() => perma.GenerarRMT(new object[] { "rmt" }));
        }

        [Fact]
        public void Una_llamada_antes_del_ingreso_trae_el_texto_del_servidor()
        {
            COMException err = Assert.Throws<COMException>(() => perma.BuscarFechaServidor());
            Assert.Equal("Sesión sin ingreso: llame primero a ProgramLogin", err.Message);
        }

        [Fact]
        public void ProgramLogin_con_usuario_vacio_devuelve_1_y_el_error()
        {
            // An empty user name gets 1 and the error text, and the session stays logged out, so
            // the next call fails.
            Assert.Equal(1, perma.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario vacío: no se pudo ingresar", error);
            Assert.Throws<COMException>(() => perma.GenerarRMT(new object[] { "rmt" }));
        }

        [Fact]
        public void Los_argumentos_COM_toman_la_forma_del_contrato()
        {
            Ingresar();
            object parametros = DBNull.Value;
            // Traces COM shapes: null CommandText arrives as "", and DBNull as Params arrives as
            // {""}, giving the packet {dspEmpleados, "", {""}}.
            object paquete = appServer.AS_GetRecords("dspEmpleados", 1, out cuenta, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "dspEmpleados", "", new object[] { "" } }, (object[])paquete);
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "" }, (object[])appServer.AS_DataRequest("dspEmpleados", DBNull.Value));
            // DBNull as pDataIN also becomes {""}, so Generic counts 1 element and echoes {""}.
            Assert.Equal(1, perma.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Same(DBNull.Value, appServer.AS_ApplyUpdates("dspEmpleados", null, -1, out cuenta, ref ownerData));
        }

        [Fact]
        public void Tras_perder_el_servidor_reconecta_e_ingresa_de_nuevo()
        {
            Ingresar();
            ReiniciarServidor();
            object parametros = new object[] { "p1" };
            Assert.Equal(new object[] { "dspEmpleados", "select 1", new object[] { "p1" } },
                (object[])appServer.AS_GetRecords("dspEmpleados", 1, out cuenta, 0, "select 1", ref parametros, ref ownerData));

            ReiniciarServidor();
            Assert.Equal(1, perma.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);

            ReiniciarServidor();
            // After the third restart the call fails instead, with the inactivity message asking
            // for a new login.
            COMException err = Assert.Throws<COMException>(() => perma.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", err.Message);
        }
    }
}
