/*
 * Exposes a WCF service to COM callers by forwarding each call, through a channel built by
 * KactusDiscovery.ServiceWrapper, to the matching operation of IKBiEntprWCF, and turning service
 * errors into COMException. Set_Appserver stores the host and port and builds the channel.
 * ProgramLogin remembers its input so that InicializaServer can later rebuild the channel from the
 * same host and port and log in again. On a CommunicationException or TimeoutException,
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and retry once; several other methods
 * do so only for a CommunicationException, and the rest just report the failure. Dispose closes
 * the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;
using Microsoft.Win32;
using System.ServiceModel;
using KactusDiscovery;


namespace KBiEntprBD
{
    /// <summary>
    /// COM interface of the component; the fixed GUID is the identity COM clients bind to, so
    /// changing it or reordering members breaks clients compiled against it.
    /// </summary>
    [Guid("378D4544-DAAF-43F7-A05E-286ACA3089F4")]
    [ComVisible(true)]
    public interface IKBiEntpr
    {
        /// <summary>
        /// Must be called before any other member. It builds the channel that every other member
        /// uses through com. valueA is the server's host and valueB its port.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login.
        /// </summary>
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(
                 object pDataIN,
                 out object pDataOUT,
                 out string pStError
                  );
    }
    

    /// <summary>
    /// AutoDual generates a class interface with every public member, so the Midas.IAppServer
    /// methods, which IKBiEntpr does not declare, are also reachable from COM, and the ProgId is
    /// the name COM callers create the object by.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("047DF7F4-6F2E-445B-ABE4-854671923201")]
    [ComVisible(true)]
    [ProgId("KBiEntprBD.KBiEntpr")]
    public class KBiEntpr : IKBiEntpr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a communication or timeout failure is
        /// reported instead of retried; the Spanish text tells the user the inactivity time was
        /// exceeded and to log in again.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that throws a NullReferenceException
        /// inside the method's try, which the general catch rethrows as a COMException.
        /// </summary>
        private ServiceReference.IKBiEntprWCF com = null;

        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can replay the login on a
        /// new channel.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receive the outputs of the replayed login in InicializaServer; nothing else reads them.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Saved by Set_Appserver so InicializaServer can rebuild the channel without the caller
        /// supplying them again.
        /// </summary>
        private string g_host = null;
        private string g_port = null;

        /// <summary>
        /// COM activation needs a public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KBiEntpr()
        {
        }



        /// <summary>
        /// Rebuilds the channel and logs in again with the saved input, so a retried call runs in a
        /// fresh session that is already logged in.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a result of 1 throws; ProgramLogin returns 0 when it cannot reach the server,
            // so a reconnect that fails to connect does not throw here, and the retry that follows
            // meets the failure instead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The previous channel is aborted before it is replaced, so it is not left open.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The casts to IClientChannel here and in Dispose require the returned channel to
            // implement that interface as well as IKBiEntprWCF.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBiEntprWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first;
        /// otherwise faults sent by the service would trigger a reconnect instead of reaching the
        /// caller.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref object OwnerData)
        {

            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null result becomes DBNull.Value, which marshals to COM as a null variant.
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }

            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException)
            {
                // Reconnects and logs in again, then retries once; an exception thrown by the
                // retry leaves this catch unwrapped, because the later catch clauses of the same
                // try do not handle it.
                InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }

            }
            catch (TimeoutException)
            {
                InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception Ex)
            {
                // The type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" followed directly by the message text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }

        }



        /// <summary>
        /// Normalizes the COM arguments into the shapes the service expects before forwarding, and
        /// retries once after reconnecting on communication or timeout failures.
        /// </summary>
        public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] varParams;
            if (CommandText == null)
                CommandText = "";
            // DBNull is replaced first, so the check below can never see DBNull and reduces to
            // whether Params is an object[].
            if (Params is DBNull)
            {
                Params = "";
            }
            // An object[] is passed as is; any other value is wrapped, e.g. DBNull becomes "" and
            // then { "" }, and 5 becomes { 5 }.
            if (!(Params is DBNull || !(Params is Object[])))
            {
                varParams = ((object[])(Params));
            }
            else
            {
                varParams = new object[1];
                varParams[0] = Params;
            }
            try
            {

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                // After a successful call the caller's Params becomes an empty string; the values
                // the service returns in varParams are not copied back.
                Params = "";
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return result;
            }

            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return result;
            }

            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// The cast runs before the try, so a Data that is neither DBNull nor an object[] raises an
        /// InvalidCastException that reaches the caller without being turned into a COMException.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, object Data)
        {
            object[] varData;

            if (!(Data is DBNull))
            {
                varData = ((object[])(Data));
            }
            else
            {
                varData = new object[1];
                // DBNull becomes a one-element array holding an empty string, as in Generic.
                varData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, varData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException)
            {
                // Only a communication failure is retried here; a timeout is reported with the
                // inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, varData);
            }

            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }

            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// Same pattern as AS_DataRequest: one retry after reconnecting on a
        /// CommunicationException, inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }




        /// <summary>
        /// OwnerData is passed by reference, so whatever the service sets in it is returned to the
        /// COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }



        /// <summary>
        /// Reconnects and retries on a CommunicationException; a timeout is reported with the
        /// inactivity message.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }



        /// <summary>
        /// Neither communication nor timeout failures are retried; a CommunicationException reports
        /// only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }






        /// <summary>
        /// Logs in on the current channel and records the input for later reconnects; communication
        /// and timeout failures are returned as error text instead of thrown.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so InicializaServer can replay the login even if this
                // attempt fails.
                g_data_in = p_data_in;
                // The cast sits inside the try, so a non-array input ends in the general catch as
                // a COMException carrying only the message.
                object[] varp_data_in = ((object[])(p_data_in));
                object[] varp_data_out;

                Int32 result = com.ProgramLogin(varp_data_in, out varp_data_out, out p_txtError);

                p_data_out = varp_data_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);

            }
            catch (CommunicationException Ex)
            {

                // On a communication failure the output is the boxed integer 0, the error text is
                // the exception message, and the result is 0.
                p_data_out = 0;
                p_txtError = Ex.Message;

                return 0;
            }

            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;

                return 0;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

        }

        /// <summary>
        /// Forwards a generic request; DBNull input becomes { "" }, and any failure is thrown as a
        /// COMException without a retry.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] varpDataIN;
            object[] varpDataOUT;

            if ((pDataIN is System.DBNull))
            {
                varpDataIN = new object[1];
                varpDataIN[0] = "";
            }
            else
            {
                // This cast runs before the try, so a non-array input raises an unwrapped
                // InvalidCastException.
                varpDataIN = ((object[])(pDataIN));
            }
            try
            {
                Int32 result = com.Generic(varpDataIN, out varpDataOUT);
                pDataOUT = varpDataOUT;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// From here on, reported messages put two spaces between the exception type name and the
        /// text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's DateTime; no reconnect is attempted on failure.
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the code unchanged; failures are reported, never retried.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array and the three strings, and hands back the service's output array
        /// as an object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] varArrPrograma;
            object[] varpDataOUT;

            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException
                // beginning "System.InvalidCastException  ".
                varArrPrograma = ((object[])(pArrPrograma));
                com.BuscarPathProgramaArreglo(varArrPrograma, pStParams, pStTipUsua, pStCodUsua, out varpDataOUT);
                pDataOUT = varpDataOUT;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer result unchanged; failures are reported, never retried.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            object[] varpDataIN;

            try
            {
                varpDataIN = ((object[])(pDataIN));
                return com.GenerarRMT(varpDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Forwards the array and returns nothing; failures are reported, never retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] varpDataIN;

            try
            {
                varpDataIN = ((object[])(pDataIN));
                com.AsignaEmpresa(varpDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Runs the request through the service and returns its result code with the output array
        /// and error text; communication and timeout failures lead to one reconnect and a retry.
        /// </summary>
        public Int32 EjecutarSQL(
                     object pDataIN,
                     out object pDataOUT,
                     out string pStError)
        {
            object[] varpDataIN;
            object[] varpDataOUT;
            Int32 intResult;

            try
            {
                varpDataIN = ((object[])(pDataIN));
                intResult = com.EjecutarSQL(varpDataIN, out varpDataOUT, out pStError);
                pDataOUT = varpDataOUT;
                return intResult;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again in the retry; pStError and pDataOUT are assigned by the
                // retried call, which the language requires of out parameters before the method
                // returns.
                varpDataIN = ((object[])(pDataIN));
                intResult = com.EjecutarSQL(varpDataIN, out varpDataOUT, out pStError);
                pDataOUT = varpDataOUT;
                return intResult;
            }

            catch (TimeoutException)
            {

                InicializaServer();
                varpDataIN = ((object[])(pDataIN));
                intResult = com.EjecutarSQL(varpDataIN, out varpDataOUT, out pStError);
                pDataOUT = varpDataOUT;
                return intResult;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; the field is
        /// left set after disposal.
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
                    ((IClientChannel)com).Close();
                }

            }
        }
    }
}
