using System;
using System.Runtime.InteropServices;
using System.Text;
using KBpPsindBD;
using Xunit;

namespace KBpPsindBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void ProgramLogin_AceptaCredencialesYRechazaClaveVacia()
        {
            using (var servidor = new ServidorPrueba())
            {
                var kbp = new KBpPsind();
                kbp.Set_Appserver("localhost", servidor.Puerto);
                object datosOut;
                string error;

                Assert.Equal(1, kbp.ProgramLogin(new object[] { "ana", "" }, out datosOut, out error));
                Assert.Equal("Usuario o clave no válidos", error);

                Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "secreto" }, out datosOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])datosOut);
            }
        }
    }

    public class ProveedoresTests
    {
        [Fact]
        public void AS_ApplyUpdatesYAS_GetRecords_GuardanYFiltranRegistros()
        {
            using (var servidor = new ServidorPrueba())
            {
                Midas.IAppServer appServer = servidor.Conectar();
                object ownerData = null;
                int errores;
                Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("dspEmpleados",
                    Encoding.UTF8.GetBytes("1;Ana\n2;Luis\n"), -1, out errores, ref ownerData));
                Assert.Equal(0, errores);

                int registros;
                object parametros = "Luis";
                Assert.Equal("2;Luis\n", Leer(appServer.AS_GetRecords("dspEmpleados", -1, out registros, 0, "",
                    ref parametros, ref ownerData)));
                Assert.Equal(1, registros);
                // The test expects the ref parameter to come back as an empty string after the
                // call.
                Assert.Equal("", parametros);

                // Reading with DBNull.Value and count -1 returns both records in the order they
                // were added, each ending in a newline.
                Assert.Equal("1;Ana\n2;Luis\n", LeerTodo(appServer, "dspEmpleados", out registros));
                Assert.Equal(2, registros);
            }
        }

        [Fact]
        public void OtrasLlamadasDeProveedor_Responden()
        {
            using (var servidor = new ServidorPrueba())
            {
                Midas.IAppServer appServer = servidor.Conectar();
                object ownerData = null;
                int errores;
                // The process is new, so dspCargos holds only these two records.
                appServer.AS_ApplyUpdates("dspCargos", Encoding.UTF8.GetBytes("10;Jefe\n20;Analista\n"), -1,
                    out errores, ref ownerData);

                Assert.Equal("dspEmpleados,dspCargos", appServer.AS_GetProviderNames());
                Assert.Equal(2, appServer.AS_GetParams("dspCargos", ref ownerData));
                // AS_RowRequest gives the first record containing the row text, without its
                // newline.
                Assert.Equal("20;Analista", appServer.AS_RowRequest("dspCargos", "Analista", 0, ref ownerData));
                Assert.Equal("a,b", appServer.AS_DataRequest("dspCargos", new object[] { "a", "b" }));
                Assert.Equal("", appServer.AS_DataRequest("dspCargos", DBNull.Value));

                object parametros = null;
                // AS_Execute removes every record containing the command text, so "10;Jefe" goes
                // and only "20;Analista" is left.
                appServer.AS_Execute("dspCargos", "Jefe", ref parametros, ref ownerData);
                int registros;
                Assert.Equal("20;Analista\n", LeerTodo(appServer, "dspCargos", out registros));
            }
        }

        /// <summary>
        /// Reads every record of a provider: DBNull.Value parameters match all records and -1 sets
        /// no limit. The reconnection tests reuse this helper.
        /// </summary>
        internal static string LeerTodo(Midas.IAppServer appServer, string proveedor, out int registros)
        {
            object parametros = DBNull.Value;
            object ownerData = null;
            return Leer(appServer.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref ownerData));
        }

        private static string Leer(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }
    }

    public class ServiciosTests
    {
        [Fact]
        public void ServiciosDelServidor_DevuelvenLoRecibido()
        {
            using (var servidor = new ServidorPrueba())
            {
                // Conectar returns KBpPsind itself, so this test calls its service methods
                // directly rather than through IAppServer.
                KBpPsind kbp = servidor.Conectar();
                var datos = new object[] { "01", "x" };
                object datosOut;
                string error;

                Assert.Equal(2, kbp.Generic(datos, out datosOut));
                Assert.Equal(datos, (object[])datosOut);
                // The count of 1 shows that DBNull.Value reached the server as a one-element
                // array, and the test expects it back as {""}.
                Assert.Equal(1, kbp.Generic(DBNull.Value, out datosOut));
                Assert.Equal(new object[] { "" }, (object[])datosOut);

                Assert.Equal(0, kbp.EjecutarSQL(datos, out datosOut, out error));
                Assert.Equal(datos, (object[])datosOut);
                Assert.Equal("", error);

                // ObtValDigiFlag returns the first element of the input, "01".
                Assert.Equal("01", kbp.ObtValDigiFlag(datos, out datosOut));
                Assert.Equal(datos, (object[])datosOut);

                kbp.BuscarPathProgramaArreglo(datos, "p", "t", "u", out datosOut);
                Assert.Equal(datos, (object[])datosOut);

                Assert.Equal(2, kbp.GenerarRMT(datos));
                Assert.InRange(kbp.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                kbp.AsignaEmpresa(new object[] { "EMP7" });
                servidor.Esperar("AsignaEmpresa [ana] {EMP7}");
                kbp.ActualizarSalidas("PRG9");
                servidor.Esperar("ActualizarSalidas [ana] PRG9");
            }
        }
    }

    public class ErroresTests
    {
        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            using (var servidor = new ServidorPrueba())
            {
                object ownerData = null;
                Midas.IAppServer sinLogin = servidor.Conectar("");
                Assert.Equal("Sesión no iniciada",
                    Assert.Throws<COMException>(() => sinLogin.AS_GetProviderNames()).Message);

                Midas.IAppServer appServer = servidor.Conectar();
                Assert.Equal("Proveedor no existe: dspNomina",
                    Assert.Throws<COMException>(() => appServer.AS_GetParams("dspNomina", ref ownerData)).Message);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            using (var servidor = new ServidorPrueba())
            {
                KBpPsind kbp = servidor.Conectar();
                kbp.Dispose();
                // After Dispose, any call is expected to throw COMException.
                Assert.Throws<COMException>(() => kbp.BuscarFechaServidor());
            }
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void ServidorCaido_SeReconectaConElLoginGuardado()
        {
            using (var servidor = new ServidorPrueba())
            {
                Midas.IAppServer appServer = servidor.Conectar();
                // Reiniciar kills the server and starts a new one, breaking the client's channel;
                // the new process starts with empty providers.
                servidor.Reiniciar();
                int registros;
                // The client is expected to reconnect with the saved login and read from the new
                // server, which has no records, so the result is "" with 0 records.
                Assert.Equal("", ProveedoresTests.LeerTodo(appServer, "dspEmpleados", out registros));
                Assert.Equal(0, registros);

                KBpPsind kbp = servidor.Conectar();
                servidor.Reiniciar();
                object datosOut;
                string error;
                Assert.Equal(0, kbp.EjecutarSQL(new object[] { "select 1" }, out datosOut, out error));
                Assert.Equal(new object[] { "select 1" }, (object[])datosOut);
            }
        }

        [Fact]
        public void ServidorCaido_SinReintentoOLoginRechazado_DaError()
        {
            using (var servidor = new ServidorPrueba())
            {
                KBpPsind kbp = servidor.Conectar();
                servidor.Reiniciar();
                // BuscarFechaServidor is expected not to reconnect: after the restart it throws a
                // COMException whose message contains this text.
                Assert.Contains("El tiempo de inactividad ha sido superado",
                    Assert.Throws<COMException>(() => kbp.BuscarFechaServidor()).Message);

                // The saved login has an empty key, so the login made on reconnecting is refused
                // and its error text is expected as the exception message.
                Midas.IAppServer rechazado = servidor.Conectar("");
                servidor.Reiniciar();
                int registros;
                Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(
                    () => ProveedoresTests.LeerTodo(rechazado, "dspEmpleados", out registros)).Message);
            }
        }

        [Fact]
        public void ProgramLogin_ConElServidorCaido_DevuelveCeroYElError()
        {
            KBpPsind kbp;
            using (var servidor = new ServidorPrueba())
            {
                // Leaving the using block kills the server process, so the login below finds no
                // server.
                kbp = servidor.Conectar();
            }
            object datosOut;
            string error;
            // With no server, ProgramLogin is expected to return 0 and still set a non-empty
            // error, so a result of 0 alone does not show that login succeeded.
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "secreto" }, out datosOut, out error));
            Assert.NotEmpty(error);
        }
    }
}
