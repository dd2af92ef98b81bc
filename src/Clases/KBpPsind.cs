/*
 * Exposes a remote application service to COM clients: each public member forwards its arguments
 * to a WCF channel held in `com` and turns WCF failures into COMExceptions. Set_Appserver must run
 * first to build the channel and remember the server and port. ProgramLogin should follow, because
 * it keeps its input for later replay. When certain calls fail with a CommunicationException (and
 * for some also a TimeoutException), InicializaServer builds a fresh channel, replays the stored
 * login, and the call is retried once. Other failures, or a second failure during the retry, go
 * back to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpPsindBD.ServiceReference;
using KactusDiscovery;

namespace KBpPsindBD
{
    /// <summary>
    /// The fixed Guid is the COM identity of this interface, so changing it or reordering its
    /// members changes what already registered COM clients bind to.
    /// </summary>
    [Guid("D0285683-D647-471A-AE4E-7C9C2C954D5A")]
    [ComVisible(true)]
    public interface IKBpPsind
    {
        /// <summary>
        /// Must be called before every other member: until it runs `com` is null, and any call
        /// fails with a NullReferenceException that comes back wrapped in a COMException.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// The int result is passed through from the service; InicializaServer treats a value of 1
        /// as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
           out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        object ObtValDigiFlag(object PDataIn, out object pDataOut);
    }

    /// <summary>
    /// AutoDual also publishes the class members themselves to COM, and the ProgId is the name
    /// late-bound clients use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpPsindBD.KBpPsind")]
    [ComVisible(true)]
    [Guid("318E646D-F653-4ABD-86E0-F33B655EA27B")]
    public class KBpPsind : Midas.IAppServer, IKBpPsind, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, including the ones made by InicializaServer during
        /// a reconnect, so later calls always use the newest channel.
        /// </summary>
        private IAppServerService com;

        /// <summary>
        /// Follows the exception type name in the COM error text, either directly or after two
        /// spaces, for example "System.ServiceModel.CommunicationException  El tiempo…".
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Applies a delta through the service and retries once after a reconnect when the failure
        /// is a communication error or a timeout. The FaultException catch has to come before the
        /// CommunicationException catch, because FaultException derives from it: in the other
        /// order, server-side faults would trigger a reconnect instead of being reported.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                 object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                 // A null result is turned into DBNull so the COM caller receives a Null variant
                 // instead of an Empty one.
                 if (result == null)
                 {
                     return DBNull.Value;
                 }
                 return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // An exception thrown here is not caught by the later catch clauses of this try,
                // so a second failure reaches the caller unwrapped.
                object result_reintento = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result_reintento == null)
                {
                    return DBNull.Value;
                }
                return result_reintento;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result_reintento = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result_reintento == null)
                {
                    return DBNull.Value;
                }
                return result_reintento;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes its inputs before forwarding, because the service expects a string and an
        /// object array. A null CommandText becomes "". A DBNull Params becomes {""}, a scalar such
        /// as 5 becomes {5}, and an existing array is passed as it is. Like ApplyUpdates, it
        /// retries once after a communication error or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, 
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] objMatriz;

            if (Params is object[])
            {
                objMatriz = (object[])Params;
            }
            else
            {
                objMatriz = new object[1];
                objMatriz[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objMatriz, ref OwnerData);
                // Whatever the service writes back into objMatriz is dropped: on success the
                // caller's Params always comes back as "".
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
              
                object result_reintento = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objMatriz,
                   ref OwnerData);
                Params = "";
                return result_reintento;
            }
            catch (TimeoutException)
            {
                InicializaServer();
               
                object result_reintento = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objMatriz,
                    ref OwnerData);
                Params = "";
                return result_reintento;
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The cast sits outside the try block, so a Data value that is not an array and not DBNull
        /// fails with an InvalidCastException that is not wrapped. A null Data passes the DBNull
        /// test and is sent as a null array. A timeout is not retried here.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objMatriz;

            if (!(Data is DBNull))
            {
               objMatriz = (object[])Data;
            }
            else
            {
                objMatriz = new object[1];
                objMatriz[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objMatriz);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objMatriz);
            }
            catch (TimeoutException e)
            {
                // A timeout is reported as session inactivity, with the type name joined directly
                // to the message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retries once only after a communication error; timeouts and service faults become
        /// COMExceptions.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames; OwnerData is forwarded by reference, so service
        /// changes to it reach the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames; Row is passed through without normalizing.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error is rethrown with only its own message, and a
        /// timeout gets the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
               throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message );
            }
        }

        /// <summary>
        /// Unlike the other members, this one reports communication errors and timeouts through its
        /// return value. It returns 0, puts the boxed int 0 in p_data_out, and puts the exception
        /// text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {   
                // Stored before the cast and before the call, so InicializaServer replays this
                // input even if this login fails.
                g_data_in = p_data_in;
                object[] Matriz_In=(object[])p_data_in;
                object[] Matriz_Out;
                int Respuesta_Login = com.ProgramLogin(Matriz_In, out Matriz_Out, out p_txtError);
                p_data_out = Matriz_Out;
                return Respuesta_Login;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // During a replayed login in InicializaServer, this 0 is not the failure value 1,
                // so the caller's retry still goes ahead on the new channel.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch(Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes the one-element array {""}. Any other non-array value fails at
        /// the cast, which sits outside the try, and reaches the caller as an unwrapped
        /// InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objMatriz;
            if (pDataIN is DBNull)
            {
                objMatriz = new object[1];
                objMatriz[0] = "";
            }
            else
            {
                objMatriz = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTaux;
                int acuse= com.Generic(objMatriz, out pDataOUTaux);
                pDataOUT = pDataOUTaux;
                return acuse;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects; both communication errors and timeouts are reported as
                // inactivity.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
       
        /// <summary>
        /// No reconnect. Errors are reported as the exception type name, two spaces, then the text,
        /// and this pattern continues through ObtValDigiFlag.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the code and returns nothing; it follows the same error mapping with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
               com.ActualizarSalidas( pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
               throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Here the cast is inside the try, so a non-array pArrPrograma comes back as a
        /// COMException that starts with "System.InvalidCastException  ".
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
           out object pDataOUT)
        {
            try
            {
                object[] objMatriz = (object[])pArrPrograma;
                object[] pDataOUTaux;
                com.BuscarPathProgramaArreglo(objMatriz, pStParams,pStTipUsua,pStCodUsua, out pDataOUTaux);
                pDataOUT = pDataOUTaux;
            }
            catch (FaultException e)
            {
               throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  "  + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards an array input and returns the service's int; the cast is inside the try, and
        /// there is no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objMatriz = (object[])pDataIN;
                return com.GenerarRMT(objMatriz);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards an array input and returns nothing; the cast is inside the try, and there is no
        /// retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] objMatriz = (object[])pDataIN;
                com.AsignaEmpresa(objMatriz);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Retries once after a reconnect for both communication errors and timeouts, so the
        /// session-based retry behaves like AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objMatriz = (object[])pDataIN;
                object[] pDataOUTaux;
                int acuse = com.EjecutarSQL(objMatriz, out pDataOUTaux, out pStError);
                pDataOUT = pDataOUTaux;
                return acuse;
            }
            catch (FaultException e)
            {
               throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because objMatriz from the try block is out of scope inside
                // the catch.
                object[] objMatriz = (object[])pDataIN;
                object[] pMaDataOUT;
                int acuse_reintento = com.EjecutarSQL(objMatriz, out pMaDataOUT, out pStError);
                pDataOUT = pMaDataOUT;
                return acuse_reintento;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] objMatriz = (object[])pDataIN;
                object[] pMaDataOUT;
                int acuse_reintento = com.EjecutarSQL(objMatriz, out pMaDataOUT, out pStError);
                pDataOUT = pMaDataOUT;
                return acuse_reintento;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The service result is returned as it is, with no null-to-DBNull mapping, and there is no
        /// retry.
        /// </summary>
        public object ObtValDigiFlag(object PDataIn, out object pDataOut)
        {
            try
            {
                object[] objMatriz = (object[])PDataIn;
                object[] pDataOUTaux;
                object acuse = com.ObtValDigiFlag(objMatriz, out pDataOUTaux);
                pDataOut = pDataOUTaux;
                return acuse;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the server and port given in the last Set_Appserver call, then
        /// replays the last ProgramLogin input on it. If no login was stored, g_data_in is null and
        /// a null array is sent. A login result of 1 is raised as a COMException carrying the
        /// service's error text, which aborts the retry in the calling method.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Filled by ProgramLogin and InicializaServer; g_data_out and g_Txterror only receive the
        /// replayed login's outputs and are not read anywhere else.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Remembered so InicializaServer can reconnect without the caller providing the address
        /// again.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Only the channel is kept from the wrapper. The previous channel is just dropped from
            // the field.
            com = new ServiceWrapper<IAppServerService>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel is aborted instead of closed, because Close on a faulted
        /// communication object throws. If Set_Appserver was never called, there is nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }
}
