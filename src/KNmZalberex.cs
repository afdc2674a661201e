/*
 * Exposes a WCF service to COM clients. Each public method casts its loosely typed arguments,
 * mostly to object arrays, forwards them through the channel held in com and returns the results.
 * Set_Appserver must run first to build that channel, and ProgramLogin records its input in
 * g_data_in. A call can fail in AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest or EjecutarSQL with a CommunicationException
 * that is not a fault. In that case InicializaServer rebuilds the channel from the saved endpoint
 * values and replays the saved login, and the call is made once more. Other failures are rethrown
 * as COMException, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmZalberexBD
{
    [ComVisible(true)]
    [Guid("8293FE89-154B-489C-9042-0B2F2F765938")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmZalberexBD.KNmZalberex")]
    public class KNmZalberex : IKNmZalberex, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel every call goes through. It stays null until Set_Appserver runs, so a call
        /// made earlier raises NullReferenceException inside the try, and the general catch reports
        /// it as a COMException.
        /// </summary>
        private ServiceReference.IKNmZalberexWCF com;

        /// <summary>
        /// Text that replaces the exception's own message when a timeout, or in several methods a
        /// lost connection, is reported to the COM caller. It follows the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer after a reconnect.
        /// g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, kept so InicializaServer can
        /// rebuild the channel with the same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        #region IAppServer Members

        /// <summary>
        /// Retries once after reconnecting on CommunicationException. A timeout is reported with
        /// Message and not retried, because the server may already have applied the delta. An
        /// exception thrown inside the retry is not caught by the later catch, so a second failure
        /// reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lObjRetorno;
                lObjRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant instead of a null reference.
                if (lObjRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObjRetorno;
                }
            }
            catch (FaultException lExce)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // Otherwise a server-side fault would trigger a reconnect instead of passing the
                // server's message through.
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again. If that login returns 1, a COMException
                // with its error text is thrown and the retry below never runs.
                InicializaServer();
                object lObjRetorno;
                lObjRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (lObjRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObjRetorno;
                }
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                // Any other error, such as an InvalidCastException, is reported as the exception's
                // full type name followed directly by its message, with no separator.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count,
                                                         out int RecsOut,
                                                         int Options, string CommandText,
                                                         ref object Params, ref object OwnerData)

        {
            // The COM arguments are normalised. A null command becomes an empty string, and a
            // DBNull parameter value becomes an empty string that is wrapped below.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] Param;
            // An object[] is forwarded as it is. Any other value is wrapped as the only element of
            // a one-item array: Params = 5 gives Param = { 5 }, and DBNull gives { "" }.
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                Param = (object[])Params;
            }
            else
            {
                Param = new object[1];
                Param[0] = Params;
            }
            try
            {
                object retorno;

                // Param is passed by reference, but whatever the service writes into it is not
                // copied back to Params.
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // En algunos casos de error no retorna el mensaje correspondiente por alguna razón.
                // Limpio el parámetro para obviar este error.
                Params = "";

                return retorno;
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object retorno;

                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // En algunos casos de error no retorna el mensaje correspondiente por alguna razón.
                // Limpio el parámetro para obviar este error.
                Params = "";

                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is also retried once, after a
                // reconnect and login, with the same arguments.
                InicializaServer();
                object retorno;

                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // En algunos casos de error no retorna el mensaje correspondiente por alguna razón.
                // Limpio el parámetro para obviar este error.
                Params = "";

                return retorno;
            }
            catch (Exception lExce)
            {
                // Reached only when the first attempt fails with something other than a fault,
                // connection or timeout error. An exception thrown by either retry above bypasses
                // this catch.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // DBNull becomes a one-element array holding an empty string. Any other value must be
            // an object[]. This cast runs before the try, so an InvalidCastException reaches the
            // caller as it is.
            if (!(Data is DBNull))
            {
                data = (object[])Data;
            }
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect-and-retry. An exception from the retried call propagates without
                // being turned into a COMException.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException lExce)
            {
                // Timeouts are not retried. The caller gets the exception type name followed by
                // Message.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in again and repeats the call once. A second failure leaves the
                // method as the original exception type.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData is passed again to the retry. If the first attempt failed, it still
                // holds the caller's original value.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on the rebuilt channel with the same Row, RequestType and
                // OwnerData.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText,
                                                    ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // Unlike the other AS_ methods, a lost connection is not retried here. Only the
                // exception's message is passed on, without its type name.
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        #endregion

        /// <summary>
        /// The channel must be rebuilt before the login, because ProgramLogin calls through com.
        /// ProgramLogin also returns 1 on connection errors, so a failed login raises here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // If ProgramLogin has never been called, g_data_in is null. The login below then sends
            // a null array to the service.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IKNmZalberex Members

        /// <summary>
        /// Every call to Set_Appserver replaces com with a new channel. The previous channel is
        /// aborted, because after a lost connection it may be faulted.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            if (com != null)
                ((IClientChannel)com).Abort();

            // The channel built here from valueA and valueB serves every later call until the next
            // Set_Appserver or reconnect.
            com = new ServiceWrapper<ServiceReference.IKNmZalberexWCF>(valueA, valueB).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so a reconnect can repeat this login even if this
                // attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[] or null. Any other type throws
                // InvalidCastException, which the last catch reports as a COMException carrying
                // only its message.
                object[] _data_in = (object[])p_data_in;
                object[] _data_out;

                Int32 retorno = com.ProgramLogin(_data_in, out _data_out, out p_txtError);

                p_data_out = _data_out;

                return retorno;
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // Connection and timeout errors do not throw here. The method returns 1, as for a
                // failed login, sets p_data_out to 0 and puts the error text in p_txtError.
                p_data_out = 0;
                p_txtError = lExce.Message;
                return 1;
            }
            catch (TimeoutException lExce)
            {
                p_data_out = 0;
                p_txtError = lExce.Message;
                return 1;
            }
            catch (Exception lExce)
            {
                // Unlike most methods here, the message is passed on without the exception's type
                // name.
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // A lost connection is not retried here. The caller gets the type name, two spaces
                // and Message, and the original message is dropped.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]. The array the service returns is handed back
                // unchanged as pDataOUT.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] lArrRetorno;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out lArrRetorno);
                pDataOUT = lArrRetorno;
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrdatain = (object[])pDataIN;
                return com.GenerarRMT(arrdatain);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // No reconnect for this call. A lost connection and a timeout produce the same
                // COMException text.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A non-array pDataIN throws InvalidCastException inside the try. It is reported
                // as the type name, two spaces and the exception's message.
                object[] arrdatain = (object[])pDataIN;
                com.AsignaEmpresa(arrdatain);
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // Connection errors are not retried here. The caller must call Set_Appserver and
                // ProgramLogin again to get a working channel.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }

        /// <summary>
        /// Retried once after reconnect and login on CommunicationException. If the retry fails too,
        /// that exception leaves the method unwrapped. A timeout is reported with Message and not
        /// retried, because the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrdatain = (object[])pDataIN;
                object[] arrDataOut;
                Int32 retorno = com.EjecutarSQL(arrdatain, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return retorno;
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because variables declared in the try block are out of
                // scope in this catch.
                object[] arrdatain = (object[])pDataIN;
                object[] arrDataOut;
                Int32 retorno = com.EjecutarSQL(arrdatain, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return retorno;
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                // Errors thrown by the retry in the CommunicationException block do not reach this
                // catch. Only errors from the first attempt do.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }

        #endregion

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // DBNull becomes { "" }, so the service always receives an array. Any other value must
            // be an object[], and because this cast runs before the try, an InvalidCastException
            // is not wrapped.
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }


            try
            {
                object[] lArrRetorno;
                int retorno = com.Generic(data, out lArrRetorno);
                pDataOUT = lArrRetorno;
                return retorno;
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                // No reconnect here. A lost connection is reported like a timeout, with the type
                // name joined directly to Message.
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + lExce.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Any failure, including a lost connection, becomes a COMException. No default
                // date is returned in its place.
                return com.BuscarFechaServidor();
            }
            catch (FaultException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.Message);
            }
            catch (CommunicationException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + Message);
            }
            catch (Exception lExce)
            {
                throw new System.Runtime.InteropServices.COMException(lExce.GetType().FullName + "  " + lExce.Message);
            }
        }

        public void Dispose()
        {
            // With no channel yet, Dispose does nothing.
            if (com != null)
            {
                // Calling Close on a faulted channel throws, so a faulted channel is only aborted.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
