/*
 * Gives COM clients a proxy that passes data-provider, login and SQL calls to a session-based WCF
 * service channel held in com. It casts object arguments to object arrays and reports failures as
 * COMException, or in ProgramLogin as an error return. Set_Appserver must run first: it creates
 * the channel and remembers the two connection values. ProgramLogin records its input in
 * g_data_in. When a call fails with a communication error, or in some methods a timeout,
 * InicializaServer rebuilds the channel, replays the stored login, and the call is made once more.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmTipopBD
{
    /// <summary>
    /// AutoDual exposes all public members of the class, including the IAppServer methods and
    /// Dispose, through a dual class interface alongside IKNmTipop.
    /// </summary>
    [Guid("A7322582-0565-4337-B3E8-599FCF421042")]
    [ComVisible(true)]
    [ProgId("KNmTipopBD.KNmTipop")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KNmTipop : IKNmTipop, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. It is replaced by every reconnect, so a method must not
        /// keep its own copy across an InicializaServer call.
        /// </summary>
        private KNmTipopBD.ServiceReference.IAppServerWcf com;
        /// <summary>
        /// g_data_in is the last login input, replayed by InicializaServer after a reconnect.
        /// g_data_out only receives that replay's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_valueA and g_valueB are the last values given to Set_Appserver, reused to rebuild the
        /// channel. g_Txterror holds the error text of a replayed login.
        /// </summary>
        private string g_Txterror, g_valueA, g_valueB;
        /// <summary>
        /// Fixed text used in place of the exception's own message when a timeout or, in some
        /// methods, a communication failure is reported.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Forwards a batch of changes and retries once, after a reconnect, on either a
        /// communication error or a timeout.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // Going through a temporary means OwnerData changes only after a call succeeds.
                // The retry in the catch blocks therefore starts from the caller's original value.
                object tempRefOwnerData = OwnerData;
                object CVariant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref tempRefOwnerData);
                OwnerData = tempRefOwnerData;
                // A null result is turned into DBNull.Value, so the COM caller gets a
                // database-null value instead of a null reference.
                if (CVariant == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return CVariant;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A FaultException carries an error raised by the service itself. Reconnecting
                // would not help, so only its message is passed on.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside the catch block. A second failure there is not caught by
                // the sibling handlers and reaches the caller as the original exception type.
                InicializaServer();
                object tempRefOwnerData2 = OwnerData;
                object CVariant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref tempRefOwnerData2);
                OwnerData = tempRefOwnerData2;
                if (CVariant == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return CVariant;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object tempRefOwnerData3 = OwnerData;
                object CVariant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref tempRefOwnerData3);
                OwnerData = tempRefOwnerData3;
                if (CVariant == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return CVariant;
                }
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator. For example, an
                // InvalidCastException yields "System.InvalidCastExceptionUnable to cast...".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before forwarding. Traced: Params DBNull becomes { "" },
        /// Params 5 becomes { 5 }, and an object[] passes through unchanged. A null CommandText
        /// becomes "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // Replaced by an empty string so that the wrapping below produces a one-element
                // array holding "" instead of DBNull.
                Params = "";
            }
            object[] varParams;
            if (Params is object[] && !(Params is DBNull))
            {
                varParams = (object[])Params;
            }
            else
            {
                varParams = new object[] { Params };
            }
            try
            {
                object tempRefOwnerData = OwnerData;
                // varParams may be changed by the service, but that change is never copied back.
                // Params is reset to an empty string after every successful call.
                object CVariant = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref tempRefOwnerData);
                OwnerData = tempRefOwnerData;
                Params = "";
                return CVariant;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Both retries reuse the same normalized varParams and the caller's original
                // OwnerData.
                InicializaServer();
                object tempRefOwnerData2 = OwnerData;
                object CVariant = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref tempRefOwnerData2);
                OwnerData = tempRefOwnerData2;
                Params = "";
                return CVariant;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object tempRefOwnerData3 = OwnerData;
                object CVariant = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref tempRefOwnerData3);
                OwnerData = tempRefOwnerData3;
                Params = "";
                return CVariant;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The cast to object[] happens before the try block. Any non-array, non-DBNull Data
        /// therefore throws a plain InvalidCastException instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors are retried here. A timeout is reported with the fixed
                // Message text and no reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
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
        /// Same retry rule as AS_DataRequest: reconnect and retry once on a communication error,
        /// report a timeout without retrying.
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
        /// Uses the same temporary-copy pattern as AS_ApplyUpdates, so OwnerData keeps its input
        /// value if the call throws.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                object tempRefOwnerData = OwnerData;
                object CVariant = com.AS_GetParams(ProviderName, ref tempRefOwnerData);
                OwnerData = tempRefOwnerData;
                return CVariant;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object tempRefOwnerData2 = OwnerData;
                object CVariant = com.AS_GetParams(ProviderName, ref tempRefOwnerData2);
                OwnerData = tempRefOwnerData2;
                return CVariant;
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
        /// Row is passed through unchanged. Retries happen only on communication errors, never on
        /// timeouts.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                object tempRefOwnerData = OwnerData;
                object CVariant = com.AS_RowRequest(ProviderName, Row, RequestType, ref tempRefOwnerData);
                OwnerData = tempRefOwnerData;
                return CVariant;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object tempRefOwnerData2 = OwnerData;
                object CVariant = com.AS_RowRequest(ProviderName, Row, RequestType, ref tempRefOwnerData2);
                OwnerData = tempRefOwnerData2;
                return CVariant;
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
        /// No call in this method is retried. A communication error is reported with its own
        /// message, unlike the other methods, which use the fixed Message text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                object tempRefParams = Params;
                object tempRefOwnerData = OwnerData;
                // Params and OwnerData are copied back only when the call returns normally, so
                // both keep their input values on any failure.
                com.AS_Execute(ProviderName, CommandText, ref tempRefParams, ref tempRefOwnerData);
                Params = tempRefParams;
                OwnerData = tempRefOwnerData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.Message);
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
                // Stored before the call so InicializaServer can replay the same login after a
                // reconnect. The value is kept even if this login fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try block. It ends in
                // the final catch as a COMException carrying only the message.
                int tempProgramLogin = com.ProgramLogin((object[])p_data_in, out object[] p_data_out_temp, out p_txtError);
                p_data_out = p_data_out_temp;
                return tempProgramLogin;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // Communication failures and timeouts are returned as 0 with the error text
                // instead of thrown. Because this method catches them itself, a replay from
                // InicializaServer cannot trigger another reconnect.
                p_data_out = 0;
                p_txtError = commEx.Message;
                return 0; // => ERROR
            }
            catch (TimeoutException timeEx)
            {
                p_data_out = 0;
                p_txtError = timeEx.Message;
                return 0; // => ERROR
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes the one-element array { "" }. Any other input is cast to object[]
        /// outside the try block, so a wrong type escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            if (pDataIN is DBNull)
            {
                arrData = new object[] { "" };
            }
            else
            {
                arrData = (object[])pDataIN;
            }
            try
            {
                int tempGeneric = com.Generic(arrData, out object[] pDataOUT_temp);
                pDataOUT = pDataOUT_temp;
                return tempGeneric;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // Communication errors and timeouts are both reported, not retried. The type name
                // is followed directly by the fixed Message text.
                throw new COMException(commEx.GetType().FullName + Message);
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
        /// No retry is made. Every reported message joins the exception type name and the text with
        /// two spaces.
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
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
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
        /// Same error handling as BuscarFechaServidor: nothing is retried, and type name and text
        /// are joined by two spaces.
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
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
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
                // The cast sits inside the try block, so a non-array pArrPrograma is reported as a
                // COMException starting with System.InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] pDataOUT_temp);
                pDataOUT = pDataOUT_temp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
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
        /// The cast is inside the try block, so a wrong input type becomes a COMException.
        /// Communication errors and timeouts are reported without retrying.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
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
        /// Follows the same pattern as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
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
        /// Retries once after a reconnect on both communication errors and timeouts, like
        /// AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                int varResult = com.EjecutarSQL(arrData, out object[] pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return varResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // arrData from the try block is out of scope here, so the input is cast again. A
                // retry failure propagates with its original exception type.
                object[] arrData = (object[])pDataIN;
                int varResult = com.EjecutarSQL(arrData, out object[] pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return varResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                int varResult = com.EjecutarSQL(arrData, out object[] pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return varResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region "Métodos privados"

        /// <summary>
        /// Requires earlier Set_Appserver and ProgramLogin calls, since it reuses their stored
        /// arguments. It throws only when the replayed login returns 1. A result of 0, which
        /// ProgramLogin gives on a communication failure or timeout, lets the caller go on to retry
        /// on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #endregion

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored first so InicializaServer can rebuild an equivalent channel later.
            g_valueA = valueA;
            g_valueB = valueB;
            // Aborts the previous channel, which a failed call may have left faulted, before replacing com.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // The contract requires a session, so the new channel starts a new one.
            // InicializaServer follows this call with a replayed ProgramLogin.
            com = new ServiceWrapper<KNmTipopBD.ServiceReference.IAppServerWcf>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. com is
        /// null when Set_Appserver never ran, and then nothing is released.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
