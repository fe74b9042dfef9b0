/*
 * Forwards COM calls, both the AS_* provider calls and those of IServiceFacade, to a sessionful
 * WCF channel held in com. It converts COM variants to the object[] parameters of IKNmSIIF2WCF. A
 * client calls Set_Appserver and then ProgramLogin, and both keep their arguments in fields so
 * that InicializaServer can open a new channel and log in again. When the channel fails,
 * AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and
 * call once more, AS_ApplyUpdates and EjecutarSQL do so only for a channel faulted before the
 * call, and the rest do not. Most failures that are not retried are rethrown as COMException.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmSIIF2BD.ServiceReference;

namespace KNmSIIF2BD
{
    [ProgId("KNmSIIF2BD.KNmSIIF2")]
    [Guid("82AD6851-E7B3-48E4-ACD6-B2C9C5561F21")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmSIIF2 : IServiceFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every reconnect, after the previous channel is aborted; Dispose closes the
        /// channel current at that time.
        /// </summary>
        private IKNmSIIF2WCF com;
        /// <summary>
        /// Login arguments from the last ProgramLogin call; InicializaServer passes them again when
        /// it reconnects, so a retry logs in as the same user.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer repeats; the error
        /// text becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, which InicializaServer hands back
        /// to Set_Appserver to open the replacement channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Creates no channel: com stays null until Set_Appserver runs, so a call made before it
        /// fails with a NullReferenceException that the catch-all clause of that method turns into
        /// a COMException.
        /// </summary>
        public KNmSIIF2(){}

        /// <summary>
        /// Appended after the exception type name in the COMException text for communication errors
        /// and timeouts that are not retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the session in two steps that must stay in this order: a new channel from the
        /// stored endpoint arguments, then the last login repeated on it with the stored login
        /// data.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A result of 1 means the service refused the login or the connection failed; the retry
            // must not run against a session that is not logged in, so the error text becomes a COM
            // error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores both arguments before replacing the channel so InicializaServer can reopen the
        /// same endpoint later. Abort drops the old channel at once, even in the Faulted state
        /// where Close would throw. A new channel is a new session, so ProgramLogin has to follow;
        /// InicializaServer does this.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmSIIF2WCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Sends the delta and returns the server's result, with a null reply turned into
        /// DBNull.Value. The catch order matters because FaultException and
        /// CommunicationObjectFaultedException both derive from CommunicationException, so their
        /// clauses have to come before it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                // A SOAP fault is passed on with only its reason text, without the type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                // The channel was faulted before the call, so the delta never reached the server.
                // Retries exactly once; a second failure from the retried call escapes this method
                // without being turned into a COMException.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (CommunicationException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout is treated like a communication error: no retry, and the inactivity
                // message is appended to the type name.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Anything else, such as the NullReferenceException raised before any channel
                // exists, keeps its own message after the type name.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises COM inputs before the call: a null CommandText becomes an empty string and
        /// Params becomes an object[] for the contract. Unlike the other methods, it reconnects and
        /// retries once after both communication errors and timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // An array is passed as is and any other value is wrapped, so DBNull, already replaced
            // above, gives { "" } and 5 gives { 5 }; the retries reuse this same array.
            object[] paramArray = Params as object[] ?? new object[] { Params };

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // What the service returns in paramArray is not copied back; after a successful
                // call the caller's Params is set to an empty string on every path.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // This clause also catches CommunicationObjectFaultedException, so any channel
                // failure leads to a new session and one more call; an exception from that second
                // call reaches the caller unwrapped.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // A timeout gets the same reconnect and single retry.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data must be DBNull, which is sent as { "" }, or an object[]. This conversion runs
            // before the try, so any other type throws InvalidCastException to the caller rather
            // than a COMException.
            object[] dataArray = Data is DBNull ? new object[] { "" } : (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Any communication failure, whether or not the channel was faulted, reconnects
                // and sends the request once more; a failure of that repeat escapes unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataArray);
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
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and asks once more; timeouts, unlike communication errors, are not
                // retried here or in AS_GetParams and AS_RowRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry passes OwnerData by ref again, so whatever the repeated call returns
                // in it reaches the caller.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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
        /// Never reconnects. Every failure, including a faulted channel, becomes a COMException,
        /// and communication errors keep their own message instead of the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer can repeat this login later even
                // when this attempt fails.
                g_data_in = p_data_in;
                object[] dataOut;
                // p_data_in must be an object[]; a failed cast is caught by the last clause and
                // rethrown as a COMException with only its message.
                int result = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                // A fault from the service is thrown rather than reported as result 1.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures do not throw; like a refused login they return 1 with the
                // error text.
                p_data_out = 0;
                // On this path and the timeout path, p_data_out holds a boxed 0 rather than an
                // array.
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported the same way: result 1 with the exception message in
                // p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull input is sent as { "" }; any other input that is not an array fails this cast
            // before the try and is not converted to a COMException.
            object[] dataIn = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;

            try
            {
                object[] dataOut;
                int result = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect: both communication errors and timeouts end the call with the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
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
        /// Like every method below it, never reconnects and puts two spaces between the exception
        /// type name and the message text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded as given, null included.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                // pArrPrograma must be an object[]; the cast is inside the try, so a wrong type
                // surfaces as a COMException from the last clause.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                // The contract's out object[] is handed back through the COM out variant.
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer result unchanged; DBNull is not converted to { ""
                // } here as it is in Generic, so it fails the cast.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Follows the same casting rule as GenerarRMT and returns nothing.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                // The integer result and pStError come from the service; transport failures are
                // thrown instead of being reported through them.
                int result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                // EjecutarSQL is retried after reconnecting only when the channel was faulted before
                // the call, so the statement never reached the server.
                InicializaServer();
                object[] dataOut;
                // Runs on the session InicializaServer just created and casts pDataIN again; if
                // this call fails, its exception escapes unwrapped.
                int result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (CommunicationException ex)
            {
                // The statement may already have run on the server, so it is not sent again.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted and any other channel
        /// is closed normally; with no channel yet, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null) {
                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                } else {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
