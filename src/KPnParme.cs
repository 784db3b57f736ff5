/*
 * Exposes a WCF service client to COM callers as a Midas IAppServer, plus the extra operations of
 * IKPnParme. Each public method forwards its arguments to the channel in com. Along the way it
 * converts COM variants to the object[] shapes the service contract expects, and turns WCF
 * failures into COMException so COM callers see an error HRESULT. Set_Appserver must run first to
 * create the channel. ProgramLogin stores its input so that InicializaServer can rebuild the
 * channel and log in again. Several methods use that path to retry once after a
 * CommunicationException; the rest report the failure, most with the inactivity text in Message
 * appended.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;

namespace KPnParmeBD
{
    /// <summary>
    /// The GUID and ProgId give COM clients a fixed identity for this class, and AutoDual publishes
    /// its public members for both early and late binding.
    /// </summary>
    [Guid("FBEFDEA9-644C-458C-87D6-2E9869C6E4CF")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KPnParmeBD.KPnParme")]
    public class KPnParme : IKPnParme, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended straight after the exception type name on timeouts and some communication
        /// failures, e.g. "System.TimeoutException" followed by this text: with no space in the AS_
        /// methods and Generic, and with two spaces in the later methods.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service; it is null until Set_Appserver runs. A call made before that
        /// throws NullReferenceException, which the general catch reports as a COMException
        /// starting with System.NullReferenceException.
        /// </summary>
        ServiceReference.IKPnParmeWCF com;
        /// <summary>
        /// Last login input, kept so InicializaServer can replay the same login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login; only g_Txterror is read, as the COMException
        /// text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Kept from Set_Appserver so a new channel can be built to the same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        public KPnParme()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input; it is called from catch
        /// blocks before a single retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A result of 1 aborts the retry with the login error text. ProgramLogin returns 0 on
            // a communication or timeout failure, so such a failure is not raised here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Stores the endpoint for later reconnects and replaces com with a fresh channel from
        /// ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The contract requires a session, so each new channel starts a new session on the
            // service.
            com = new ServiceWrapper<ServiceReference.IKPnParmeWCF>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a null variant
                // rather than an empty one.
                return (pData == null) ? DBNull.Value : pData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first; a fault reported by the service is passed on with its message instead of
                // triggering a reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuild the channel and retry once. This second call sits outside the try, so a
                // failure in it reaches the caller without being converted to a COMException.
                InicializaServer();
                object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (pData == null) ? DBNull.Value : pData;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalise COM inputs: a null command and a DBNull parameter each become an empty
            // string, since the contract takes a string and an object[].
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] parameter;
            // Wrap a single value in a one-element array: Params = 5 gives {5}, and DBNull
            // (already turned into "") gives {""}. An existing object[] goes through unchanged.
            if (Params is object[])
                parameter = (object[])Params;
            else
                parameter = new object[] { Params };
            try
            {

                // The service may update parameter through ref, but Params is reset to an empty
                // string afterwards, so the COM caller never gets those values back.
                object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return pData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return pData;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and retries once
                // instead of reporting the inactivity text.
                InicializaServer();
                object pData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return pData;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parameter;
            // The cast runs before the try, so a non-array Data throws InvalidCastException to the
            // caller instead of a COMException. DBNull becomes {""}.
            if (!(Data is DBNull))
                parameter = (object[])Data;
            else
                parameter = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, parameter);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameter);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Same reconnect-and-retry pattern as AS_DataRequest, with no argument conversion.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the provider name and OwnerData unchanged and retries once after a
        /// communication failure.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType go to the service as given, with the same single-retry handling as
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// No reconnect here: a communication failure is reported at once as a COMException
        /// carrying its message, so the command is sent at most once per call.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so a reconnect can replay exactly what the caller sent. A
                // non-array input fails the cast and comes back as a COMException with the cast
                // message.
                g_data_in = p_data_in;
                object[] inData = (object[])p_data_in;
                object[] outData;
                int RetVal = com.ProgramLogin(inData, out outData, out p_txtError);
                p_data_out = outData;

                return RetVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication failure does not throw: the result is 0, p_data_out holds the
                // integer 0, and p_txtError holds the exception message, so the error text is only
                // available through p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArreglo;

            // DBNull input becomes {""}. The cast happens before the try, so any other non-array
            // input throws InvalidCastException without being wrapped.
            if (pDataIN is DBNull)
                pArreglo = new object[] { "" };
            else
                pArreglo = (object[])pDataIN;

            try
            {
                object[] pData;
                int RetVal = com.Generic(pArreglo, out pData);
                pDataOUT = pData;
                return RetVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not reconnect; a communication failure reports the inactivity text
                // the same way a timeout does.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime without conversion. Every failure is reported, with two
        /// spaces between the exception type name and the text, and none triggers a reconnect.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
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
        /// Sends the code to the service and reports failures as BuscarFechaServidor does, with no
        /// retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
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
                // A non-array pArrPrograma fails this cast inside the try and is reported as a
                // COMException naming System.InvalidCastException.
                object[] pArrProgramaTemp = (object[])pArrPrograma;
                object[] pDataOUTp;
                com.BuscarPathProgramaArreglo(pArrProgramaTemp, pStParams, pStTipUsua, pStCodUsua, out pDataOUTp);
                pDataOUT = pDataOUTp;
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
        /// Returns the service's integer result unchanged; there is no retry on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pArrPrograma = (object[])pDataIN;
                return com.GenerarRMT(pArrPrograma);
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
        /// Passes the array to the service, with no reconnect on failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pArrPrograma = (object[])pDataIN;
                com.AsignaEmpresa(pArrPrograma);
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
        /// Among the IKPnParme operations, this is the only one that reconnects and retries once
        /// after a CommunicationException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrPrograma = (object[])pDataIN;
                object[] pDataOUTp;
                int retVal = com.EjecutarSQL(pArrPrograma, out pDataOUTp, out pStError);
                pDataOUT = pDataOUTp;
                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the try block's local is out of scope here; the
                // retry runs outside any try.
                object[] pArrPrograma = (object[])pDataIN;
                object[] pDataOUTp;
                int retVal = com.EjecutarSQL(pArrPrograma, out pDataOUTp, out pStError);
                pDataOUT = pDataOUTp;
                return retVal;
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
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Closes the channel normally, or aborts it when faulted, since Close on a faulted WCF
        /// channel throws. The cast assumes the proxy in com also implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
