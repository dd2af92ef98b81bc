// Stand-in for the Kactus application server (the WCF service KBpPsindWCF), a host program that
// can't be had here. It serves the project's own contract over net.tcp on 127.0.0.1, keeps the
// providers dspEmpleados and dspCargos in memory, computes each answer from what it receives and
// prints one line a call. Usage: mono AppServer.exe PORT; it runs until its standard input ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KBpPsindBD.ServiceReference;

namespace AppServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/");
            host.Open();
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + args[0] + "/");
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>
        {
            { "dspEmpleados", new List<string>() },
            { "dspCargos", new List<string>() }
        };

        private string usuario;

        private void Imprimir(string operacion, object[] recibido)
        {
            Console.WriteLine(operacion + " [" + usuario + "] " + string.Join(" ", recibido.Select(Texto)));
        }

        private void Atender(string operacion, params object[] recibido)
        {
            Imprimir(operacion, recibido);
            if (usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private static string Texto(object valor)
        {
            if (valor is byte[])
            {
                return Encoding.UTF8.GetString((byte[])valor).Replace("\n", ";");
            }
            if (valor is object[])
            {
                return "{" + string.Join(",", ((object[])valor).Select(Texto)) + "}";
            }
            return Convert.ToString(valor);
        }

        private static List<string> Proveedor(string nombre)
        {
            List<string> registros;
            if (!Proveedores.TryGetValue(nombre, out registros))
            {
                throw new FaultException("Proveedor no existe: " + nombre);
            }
            return registros;
        }

        private static List<string> Buscar(string proveedor, object texto)
        {
            lock (Proveedores)
            {
                return Proveedor(proveedor).Where(r => r.Contains(Convert.ToString(texto))).ToList();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprimir("ProgramLogin", new object[] { pDataIN });
            string usuarioIn = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            string clave = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            if (usuarioIn == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = usuarioIn;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates", ProviderName, Delta);
            lock (Proveedores)
            {
                Proveedor(ProviderName).AddRange(Encoding.UTF8.GetString((byte[])Delta)
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords", ProviderName, Count, CommandText, Params);
            List<string> registros = Buscar(ProviderName, Params[0]).Take(Count == -1 ? int.MaxValue : Count).ToList();
            RecsOut = registros.Count;
            return Encoding.UTF8.GetBytes(string.Concat(registros.Select(r => r + "\n")));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest", ProviderName, Data);
            Proveedor(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            return string.Join(",", Proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams", ProviderName);
            return Buscar(ProviderName, "").Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest", ProviderName, Row, RequestType);
            return Buscar(ProviderName, Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute", ProviderName, CommandText);
            lock (Proveedores)
            {
                Proveedor(ProviderName).RemoveAll(r => r.Contains(CommandText));
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL", new object[] { pDataIN });
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object ObtValDigiFlag(object[] PDataIn, out object[] pDataOut)
        {
            Atender("ObtValDigiFlag", new object[] { PDataIn });
            pDataOut = PDataIn;
            return PDataIn[0];
        }
    }
}
