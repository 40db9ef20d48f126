/*
 * Exposes to COM clients a proxy that forwards each IDataGateway and Midas.IAppServer call to a
 * remote WCF service, turning the loose COM values it receives into the object arrays the service
 * contract expects. Set_Appserver must run first to build the channel, and ProgramLogin should
 * follow, because its input is stored and replayed by InicializaServer whenever a call reconnects.
 * Some operations rebuild the channel, log in again and retry once on a communication or timeout
 * error, while others report those errors at once. Errors reach COM callers as COMException,
 * except those thrown during a retry or by casts done before a try block, which pass through
 * unwrapped.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using Microsoft.Win32;
using KactusDiscovery;

namespace KNmGaConBD
{
    /// <summary>
    /// COM registration uses a fixed class GUID and ProgId; AutoDual builds a dual interface from
    /// the class's public members, so reordering or changing them alters the layout early-bound
    /// clients depend on.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("28768434-DBDF-4E28-A293-F465E2F942EC")]
    [ProgId("KNmGaConBD.KNmGaCon")]
    public class KNmGaCon : IDataGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text appended to the exception type name when a communication error or timeout is
        /// reported instead of retried; the original exception message is dropped in those cases.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel, null until Set_Appserver runs; a call made before that hits a
        /// NullReferenceException, which the general handler in most methods turns into a
        /// COMException.
        /// </summary>
        private KNmGaConBD.ServiceReference.IKNmGaConWCF com ;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again after
        /// reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; only g_Txterror is read, to
        /// build the exception message.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
 
        /// <summary>
        /// Leaves the channel unset; Set_Appserver has to be called before any service operation.
        /// </summary>
        public KNmGaCon()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login input. A
        /// result of 1, which ProgramLogin also returns for communication and timeout failures,
        /// becomes a COMException with the error text, so the calling method's retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            // The result of 1 is the failure signal; any other value lets the caller go on to
            // retry its operation.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror );
            }
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The interface is declared with SessionMode.Required, so a new channel starts a new
            // session, and InicializaServer logs in again right after building one.
            com  = new ServiceWrapper<KNmGaConBD.ServiceReference.IKNmGaConWCF>(pStServidor, pStPuerto).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                // A null result is replaced by DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return System.DBNull.Value;
                }

                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // first; otherwise a service-side fault would trigger a reconnect and repeat the
                // update.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Single retry: reconnect, log in again and repeat the call with the same
                // arguments. An exception from this retry is thrown inside the catch block, so the
                // handlers below do not wrap it.
                InicializaServer();
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return System.DBNull.Value;
                }

                return ret;
            }
            catch (System.TimeoutException)                                                                   //timeout
            {
                // Timeouts are retried exactly like communication errors.
                InicializaServer();
                ret = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return System.DBNull.Value;
                }

                return ret;
            }
            catch (System.Exception ex)
            {
                // Other errors, such as a missing channel, are reported with the exception type
                // name written directly before the message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull parameter set becomes an empty string, which the branch below wraps, so the
            // service receives {""}.
            if (Params is System.DBNull) Params = "";

            object[] arreglo = null;
            if (Params is object[] && !(Params is System.DBNull))
            {

                arreglo = (object[])Params;
            }
            else
            {
                // A scalar is wrapped as a one-element array, e.g. Params = 5 is sent as {5}; an
                // object array is sent as it is.
                arreglo = new object[1];
                arreglo[0] = Params;
            }



            try
            {
                object ret;
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                // Values the service writes back through the array are not passed on; the caller's
                // Params is set to an empty string after each successful call.
                Params = "";
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the request once with the already normalised array.
                InicializaServer();
                object ret;
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.TimeoutException)                                                                   //timeout
            {
                InicializaServer();
                object ret;
                ret = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

      
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arreglo = null;
            // This cast sits outside the try block, so a Data value that is neither DBNull nor an
            // object array raises InvalidCastException straight to the caller.
            if (!(Data is System.DBNull))
            {
                arreglo = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                arreglo = new object[1];
                arreglo[0] = "";
            }
            try
            {

                return this.com.AS_DataRequest(ProviderName, arreglo);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors are retried once after reconnecting, but timeouts are not.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (System.TimeoutException ex)                                                                //timeout
            {
                // The timeout is reported as its type name followed by the fixed inactivity text,
                // not the original message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as the other read operations; a timeout is
                // reported, not retried.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)                                                                //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the provider parameters from the service; communication errors get one reconnect
        /// and retry, timeouts do not.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)                                                                //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unchanged, without the DBNull or array normalisation done in
        /// AS_GetRecords and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)                                                                //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Neither communication errors nor timeouts are retried, so this method sends the command
        /// at most once; a communication error keeps the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)                                                                //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays this input
                // later even if this attempt fails.
                g_data_in = p_data_in;
                // A value that is not an object array throws InvalidCastException, which the
                // general handler reports with its message only.
                object[] p_data_in1 = (object[])p_data_in;
                object[] p_data_out1;

                int ret = this.com.ProgramLogin(p_data_in1, out p_data_out1, out p_txtError);
                p_data_out = p_data_out1;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures are returned instead of thrown: result 1,
                // output 0 and the exception text, which InicializaServer turns into a
                // COMException.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] InObj;
            // DBNull input is sent as {""}; any other value that is not an object array fails the
            // cast before the try block and reaches the caller as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                InObj = new object[1] { "" };
            }
            else
            {
                InObj = (object[])pDataIN;
            }

            try
            {
                object[] p_data_out1;
                int ret = this.com.Generic(InObj, out p_data_out1);
                pDataOUT = p_data_out1;
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No retry here; the caller gets the type name plus the fixed inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded once; none of the handlers in this method
                // reconnects.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a value that is not an object array ends in
                // the general handler as a COMException naming InvalidCastException.
                object[] p_data_in1 = (object[])pArrPrograma;
                object[] p_data_out1;
                this.com.BuscarPathProgramaArreglo(p_data_in1, pStParams, pStTipUsua, pStCodUsua, out p_data_out1);
                pDataOUT = p_data_out1;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_data_in1 = (object[])pDataIN;
                // The service's integer result is returned unchanged; failures are reported, not
                // retried.
                return this.com.GenerarRMT(p_data_in1);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast rule as above: a value that is not an object array ends in the general
                // handler.
                object[] p_data_in1 = (object[])pDataIN;
                this.com.AsignaEmpresa(p_data_in1);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)                                                               //timeout
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_data_in1 = (object[])pDataIN;
                object[] p_data_out1;
                int ret = this.com.EjecutarSQL(p_data_in1, out p_data_out1, out pStError);
                pDataOUT = p_data_out1;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects, logs in again and runs the statement once more; the input is cast
                // again because the first cast's variable exists only inside the try block.
                InicializaServer();
                object[] p_data_in1 = (object[])pDataIN;
                object[] p_data_out1;
                int ret = this.com.EjecutarSQL(p_data_in1, out p_data_out1, out pStError);
                pDataOUT = p_data_out1;

                return ret;
            }
            catch (System.TimeoutException)                                                                   //timeout
            {
                // A timeout also reruns the statement, after a fresh login.
                InicializaServer();
                object[] p_data_in1 = (object[])pDataIN;
                object[] p_data_out1;
                int ret = this.com.EjecutarSQL(p_data_in1, out p_data_out1, out pStError);
                pDataOUT = p_data_out1;

                return ret;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // Nothing to release when Set_Appserver was never called.
            if (com != null)
            {
                // Relies on the service proxy also implementing IClientChannel; a faulted channel
                // is aborted because Close on a faulted WCF channel throws.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
