/*
 * Bridges COM callers to a sessionful WCF service: KNmBeltefen implements IKNmBeltefen and the
 * Midas IAppServer calls by forwarding each one to the channel held in appServer. A caller must
 * first run Set_Appserver to build the channel, then ProgramLogin, whose payload is kept so that
 * InicializaServer can rebuild the channel and log in again after a CommunicationException. Errors
 * reach the COM caller as COMException. Server faults carry the fault message, and connection
 * failures either trigger one re-login and retry or are reported, depending on the method. Dispose
 * closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmBeltefenBD
{
    [Guid("3E140087-4DFE-4C63-9D56-88BD8BE4CEF8"), ProgId("KNmBeltefenBD.KNmBeltefen"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmBeltefen : IKNmBeltefen, IDisposable, IAppServer
    {
        /// <summary>
        /// Appended after the exception's full type name when a timeout or an unretried connection
        /// failure is reported. The AS_ methods and Generic join the two directly, while the later
        /// methods put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// This is null until Set_Appserver runs and is replaced on every reconnect. Set_Appserver
        /// and Dispose cast it to IClientChannel, so the channel object must also implement that
        /// interface.
        /// </summary>
        private ServiceReference.IAppServerWcf appServer;
        /// <summary>
        /// The last payload passed to ProgramLogin, which InicializaServer replays. It is null if
        /// no login has been made yet.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the replayed login's output; the error text becomes the COMException
        /// message when the re-login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last given to Set_Appserver, passed unchanged to ServiceWrapper again on
        /// every reconnect.
        /// </summary>
        private string g_valueA, g_valueB;



        /// <summary>
        /// Builds no channel. Until Set_Appserver runs, appServer is null, and most methods then
        /// turn the resulting NullReferenceException into a COMException that starts with its type
        /// name.
        /// </summary>
        public KNmBeltefen()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and logs in again with the last
        /// login payload. It throws when the login returns 1, which it also does when the login
        /// itself hits a connection or timeout error.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // InicializaServer is only called from inside catch blocks, so its COMException, and
            // any exception from the retried call after it, goes straight to the COM caller
            // without passing through the sibling catch clauses.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores both values so a later reconnect can rebuild the same channel, then replaces the
        /// current channel. The previous channel is aborted, as it may have faulted.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;            
            if (appServer != null)
                ((IClientChannel)appServer).Abort();
            ServiceWrapper<ServiceReference.IAppServerWcf> wrapper = new ServiceWrapper<ServiceReference.IAppServerWcf>(valueA, valueB);
            appServer = wrapper.Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// A fault is the server's own error and is not retried. A connection failure triggers one
        /// re-login and a single second call, and an error in that second call reaches the COM
        /// caller unwrapped. A timeout is reported, as the updates may already have been applied.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // The FaultException clause has to come before the CommunicationException one, because
            // FaultException derives from CommunicationException. If the order were reversed,
            // server faults would be treated as lost connections and retried. The same order is
            // kept in every method below.
            try
            {
                Object lo_Obj = appServer.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a null variant
                // rather than an empty one. The retry path does the same.
                if (lo_Obj == null)
                    return System.DBNull.Value;
                return lo_Obj;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object lo_Obj = appServer.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lo_Obj == null)
                    return System.DBNull.Value;
                return lo_Obj;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error keeps its type name in front of its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // Params is normalised to an array before the call. For example, DBNull becomes "" and
            // then {""}, a value such as 5 becomes {5}, and an existing object[] is passed as it
            // is.
            if (Params is DBNull)
                Params = "";

            object[] Parametros;
            if (Params is Object[])
            {
                Parametros = (object[])Params;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

            try
            {
                // The service writes its ref array back into Parametros only. After a success
                // Params is set to an empty string, so values returned in the array are not handed
                // back to the caller.
                Object lo_Obj = appServer.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return lo_Obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object lo_Obj = appServer.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return lo_Obj;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also triggers a re-login and one
                // retry of the read.
                InicializaServer();
                Object lo_Obj = appServer.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return lo_Obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;

            // Any value other than DBNull is cast to object[] here, outside the try. A non-array
            // value therefore throws InvalidCastException to the caller without the COMException
            // wrapping, and a null Data is passed on as a null array.
            if (!(Data is DBNull))
            {
                Parametros = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                Parametros = new object[1];
                Parametros[0] = "";

            }
            try
            {
                return appServer.AS_DataRequest(ProviderName, Parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // One re-login, then a single retry with the same array; an error from that retry
                // is not wrapped.
                InicializaServer();
                return appServer.AS_DataRequest(ProviderName, Parametros);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_GetProviderNames()
        {

            try
            {
                // Returned unchanged, so a null result is not converted to DBNull as it is in
                // AS_ApplyUpdates.
                return appServer.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return appServer.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so any value the service writes back reaches
                // the caller, including on the retry path.
                return appServer.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return appServer.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as the same object, without the array normalisation done in
                // AS_GetRecords and AS_DataRequest.
                return appServer.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return appServer.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ methods, a connection failure here is not retried. It is
                // reported with only the exception's own message.
                appServer.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the login payload before the call so InicializaServer can replay it after a
        /// reconnect. A connection error or timeout does not throw: it returns 1 with p_data_out
        /// set to 0 and the message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the cast, so even a payload that fails the cast
                // becomes what a later reconnect replays.
                g_data_in = p_data_in;

                // If p_data_in is not an object[], the InvalidCastException is caught by the final
                // clause, which reports only the message.
                object[] args = (object[])p_data_in;
                object[] args1;
                // The service's integer result is returned as it is; InicializaServer treats 1 as
                // failure. This method logs in on the current channel and never reconnects by
                // itself.
                int x =  appServer.ProgramLogin(args, out args1, out p_txtError);
                p_data_out = args1;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, general errors here carry the message without the type
                // name.
                throw new COMException(ex.Message);
            }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lo_arreglo;
            // The input is normalised before the try, with DBNull sent as {""}. A non-array value
            // therefore escapes as an unwrapped InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                lo_arreglo = new object[1];
                lo_arreglo[0] = "";
            }
            else
            {
                lo_arreglo = (object[])pDataIN;
            }
            try
            {
                object[] args1;
                int x = appServer.Generic(lo_arreglo, out args1);
                pDataOUT = args1;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures are reported with the Message text and are not retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {

            try
            {
                // The server's DateTime is returned as it arrives. This method has no reconnect
                // path, so a connection failure is only reported.
                return this.appServer.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {


            try
            {
                // A one-way update in effect, with no result. Like the methods after it, it
                // reports connection failures and timeouts in the same way and never retries.
                this.appServer.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] args1;
                
                // The cast is inside the try, so a non-array argument becomes a COMException that
                // starts with InvalidCastException's type name.
                object[] args = (object[])pArrPrograma;
                this.appServer.BuscarPathProgramaArreglo(args, pStParams, pStTipUsua, pStCodUsua,  out args1);
                // On success the out array is passed through as it is; on any error the method
                // throws, so the out value is never seen.
                pDataOUT = args1;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Cast inside the try, like BuscarPathProgramaArreglo; the service's integer
                // result is returned as it is.
                object[] args = (object[])pDataIN;
                return this.appServer.GenerarRMT(args);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // No result is returned; the array is passed to the service as the caller supplied
                // it.
                object[] lo_Arreglo = (object[])pDataIN;
                this.appServer.AsignaEmpresa(lo_Arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Connection failures get one re-login and a single retry. A timeout is reported and not
        /// retried, as the statement may already have run on the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A cast failure is caught by the final clause and never triggers the reconnect
                // path.
                object[] args = (object[])pDataIN;
                object[] args1;
                int x =  this.appServer.EjecutarSQL(args, out args1, out pStError);
                pDataOUT = args1;
                return x; 
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again after the re-login, and both out values are reassigned
                // by the retried call.
                object[] args = (object[])pDataIN;
                object[] args1;
                int x =  this.appServer.EjecutarSQL(args, out args1, out pStError);
                pDataOUT = args1;
                return x;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }



        public void Dispose()
        {
            if (appServer != null)
            {
                // Close on a faulted channel throws, so a faulted one is aborted instead. Close
                // can itself throw on a timeout or communication error, and that error leaves
                // Dispose unwrapped.
                if (((IClientChannel)appServer).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)appServer).Abort();
                }
                else 
                {
                    ((IClientChannel)appServer).Close();
                }
            }
        }
    }
}
