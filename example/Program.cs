// Does the COM client's part: mono Example.exe HOST PORT USER PASSWORD
using System;
using System.Text;
using KBpPsindBD;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var kbp = new KBpPsind();
            // Host and port are passed as the strings given on the command line.
            kbp.Set_Appserver(args[0], args[1]);
            object datosOut;
            string error;
            int respuesta = kbp.ProgramLogin(new object[] { args[2], args[3] }, out datosOut, out error);
            Console.WriteLine("ProgramLogin: " + respuesta + " " + string.Join(",", (object[])datosOut) + " " + error);
            if (respuesta != 0)
            {
                return;
            }

            // The same object also implements the MIDAS IAppServer interface, and the provider
            // calls below go through it.
            Midas.IAppServer appServer = kbp;
            Console.WriteLine("Proveedores: " + appServer.AS_GetProviderNames());
            int errores;
            object ownerData = null;
            appServer.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("1;Ana\n2;Luis\n"), -1, out errores, ref ownerData);
            int registros;
            // DBNull.Value parameters with a count of -1 read every record, as LeerTodo in the
            // tests does.
            object parametros = DBNull.Value;
            var datos = (byte[])appServer.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("Registros (" + registros + "):\n" + Encoding.UTF8.GetString(datos));
            Console.WriteLine("Fecha del servidor: " + kbp.BuscarFechaServidor());
            kbp.Dispose();
        }
    }
}
