/*
 * Bridges COM clients to a sessionful WCF service. Each IKNmMpfie and Midas.IAppServer call is
 * adapted from COM variants (object, DBNull) to the object[] shapes of IAppServerContract and
 * forwarded over the channel held in com. Set_Appserver must run first to create that channel, and
 * ProgramLogin next, because its input is kept for replaying the login. FaultException becomes a
 * COMException carrying the server's message. Several methods treat a CommunicationException as a
 * lost session: they rebuild the channel, log in again through InicializaServer and repeat the
 * call once. Other errors become COMException text, with timeouts reporting the inactivity message
 * in Message.
 */
using System;
using System.Runtime.InteropServices;
using KNmMpfieBD.ServiceReference;
 
using System.ServiceModel;
using KactusDiscovery;
 
namespace KNmMpfieBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B444D748-65E1-4619-8495-99CD8858E084")]
    [ProgId("KNmMpfieBD.KNmMpfie")]
    public class KNmMpfie : IKNmMpfie, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the service; it stays null until Set_Appserver runs, so any call made
        /// before that fails with a NullReferenceException, which the general catch wraps in a
        /// COMException.
        /// </summary>
        IAppServerContract com = null;
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can replay the same login after a
        /// reconnect; g_data_out and g_Txterror only receive the results of that replay.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint arguments of the last Set_Appserver call, reused by InicializaServer to build a
        /// fresh channel.
        /// </summary>
        private string g_server;
        private string g_service;
        /// <summary>
        /// Appended to the exception type name, in place of the technical message, when a call
        /// times out or, in some methods, loses its connection.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
 
        public KNmMpfie()
        {
 
        }
 
        /// <summary>
        /// Rebuilds the channel from g_server and g_service and logs in again with g_data_in, so
        /// Set_Appserver and ProgramLogin must have run earlier. ProgramLogin turns communication
        /// and timeout errors into a return of 1, so a failed reconnect ends here as a COMException
        /// carrying that error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }
 
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            // Each call creates a new channel and replaces com; the fields are set first so that a
            // later reconnect uses these same endpoint values.
            com = new ServiceWrapper<IAppServerContract>(server, service).Channel;
        }
 
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        { 
            // Catch order matters: FaultException derives from CommunicationException, so it must
            // come first or server-side faults would be retried as lost sessions.
            try
            {
                var w_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value so the COM caller receives a Null
                // variant rather than an empty one.
                if (w_return == null)
                    return DBNull.Value;
                else
                    return w_return;                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The channel is treated as dropped: reconnect, log in again and retry once. If
                // the retry fails, that exception leaves this catch block unwrapped, because
                // sibling catch clauses don't handle exceptions thrown inside one another.
                InicializaServer();
                var w_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (w_return == null)
                    return DBNull.Value;
                else
                    return w_return;   
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string and an object[], so a null command text becomes empty
            // and a DBNull parameter becomes an empty string before wrapping.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] p_Params;
            // A scalar is wrapped in a one-element array, e.g. Params = 5 becomes {5} and DBNull
            // becomes {""}; an array is passed through as it is.
            if (Params is object[] && !(Params is DBNull))
            {
                p_Params = (object[])Params;
            }
            else
            {
                p_Params = new object[1];
                p_Params[0] = Params;
            }
            
            try
            {
                var w_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                // The caller's Params is reset to an empty string after the call; the p_Params
                // array as updated by the service is not copied back.
                Params = "";
                return w_return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var w_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                Params = "";
                return w_return;
            }
            catch (TimeoutException)
            {
                // Unlike most other methods, a timeout here is also handled as a lost session:
                // reconnect, log in again and repeat the read once.
                InicializaServer();
                var w_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                Params = "";
                return w_return;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p_data;
            // Any non-DBNull Data must already be an object[]. This cast runs before the try, so
            // an InvalidCastException reaches the caller as is rather than as a COMException.
            if (!(Data is DBNull))
            {
                p_data = (object[])Data;
            }
            else
            {
                p_data = new object[1];
                p_data[0] = "";
            }
 
            try
            {
                return com.AS_DataRequest(ProviderName, p_data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p_data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        /// <summary>
        /// AS_Execute does not reconnect: a communication failure is passed to COM with the
        /// exception's own message.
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        /// <summary>
        /// Returns the service's code, and InicializaServer treats 1 as failure. Communication
        /// errors and timeouts also yield 1, with p_data_out set to 0 and the exception message in
        /// p_txtError, instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so that InicializaServer replays exactly this input. The
                // cast requires an object[]; anything else ends in the general catch as a
                // COMException with only the message.
                g_data_in = p_data_in;
                object[] pPDataIN = (object[])p_data_in;
                object[] pPDataOUT;
                int w_return = com.ProgramLogin(pPDataIN, out pPDataOUT, out p_txtError);
                p_data_out = pPDataOUT;
                return w_return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                 throw new COMException(e.Message);
            }
        }
 
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pPDataIN;
            // DBNull input becomes a one-element array holding an empty string, matching the
            // contract's object[] parameter. Any other value must be an object[] and is cast
            // outside the try.
            if (pDataIN is DBNull)
            {
                pPDataIN = new object[1];
                pPDataIN[0] = "";
            }
            else
            {
                pPDataIN = (object[])pDataIN;
            }
            try
            {
                object[] pPDataOUT;
                int w_return = com.Generic(pPDataIN, out pPDataOUT);
                pDataOUT = pPDataOUT;
                return w_return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect; a dropped connection or a timeout reports the
                // exception type name followed by the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        /// <summary>
        /// Returns the service's DateTime directly with no reconnect. Errors are reported as the
        /// type name, two spaces and then either the inactivity text or the exception message.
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
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code unchanged; the error mapping and the absence of a
                // retry are the same as in BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program list must be an object[]. The service's output array is handed back
                // boxed in an object, so COM receives it as a variant array.
                object[] PrArrPrograma = (object[])pArrPrograma;
                object[] parrDataout;
                com.BuscarPathProgramaArreglo(PrArrPrograma, pStParams, pStTipUsua, pStCodUsua,out parrDataout);
                pDataOUT = parrDataout;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
 
        /// <summary>
        /// Forwards the cast array and returns the service's integer unchanged; communication
        /// errors are reported, not retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pPDataIN = (object[])pDataIN;

                return com.GenerarRMT(pPDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Uses the same no-retry error mapping as GenerarRMT, and the input must likewise be an
        /// object[].
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pPDataIN = (object[])pDataIN;
                com.AsignaEmpresa(pPDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pPDataIN = (object[])pDataIN;
                object[] pPDataOUT;
                int w_return = com.EjecutarSQL(pPDataIN, out pPDataOUT, out pStError);
                pDataOUT = pPDataOUT;
                return w_return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection triggers one reconnect and retry. The input is cast again here
                // because the try-block locals are out of scope inside the catch.
                InicializaServer();
                object[] pPDataIN = (object[])pDataIN;
                object[] pPDataOUT;
                int w_return = com.EjecutarSQL(pPDataIN, out pPDataOUT, out pStError);
                pDataOUT = pPDataOUT;
                return w_return;
            }
            catch (TimeoutException e)
            {
                // Unlike a lost connection, a timeout is not retried here.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #region IDisposable Members
 
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise it
        /// is closed gracefully. The cast relies on the proxy in com implementing IClientChannel,
        /// as WCF channel proxies do.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
        }
        #endregion
 
        #region InternalChannelHandlers
 
        private void OnChannelFaulted(object sender, EventArgs e)
        {           
        }
        #endregion InternalChannelHandlers
    }
}
