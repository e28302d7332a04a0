/*
 * Exposes a COM client that forwards each call over a session-required WCF channel and hands the
 * results back as COM variants. Set_Appserver must run first, because until then the channel field
 * is null and every forwarding call fails inside its try, reaching the caller as a COMException.
 * Variant arguments are cast or wrapped into object[] because the service contract takes arrays.
 * Set_Appserver and ProgramLogin record the host, port and login data, which InicializaServer
 * replays to rebuild the channel and session before a retried call.
 */
using System;
using Midas;
using KactusDiscovery;
using KGnPermaBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KGnPermaBD
{
    /// <summary>
    /// Implements both the project interface and Midas IAppServer, so one COM object serves the
    /// provider calls (the AS_ methods) and the application calls over the same channel.
    /// </summary>
    [Guid("EF562C9E-8901-45B6-8CB2-A85D0025960B")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KGnPermaBD.KGnPerma")]
    public class KGnPerma:IKGnPerma,IAppServer,IDisposable
    {
        /// <summary>
        /// Replaced by Set_Appserver, including during reconnects; the old channel is aborted first.
        /// </summary>
        private IKGnPermaWCF com;
        /// <summary>
        /// Holds the last login input given to ProgramLogin, which InicializaServer replays after a
        /// reconnect; it stays null until ProgramLogin has run once.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Holds the error text of the replayed login, which becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Holds the host last passed to Set_Appserver, which InicializaServer reuses to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Forwards to the service and retries once after a communication failure. The retry runs
        /// outside the try, so a second failure reaches the COM caller as a raw .NET exception. A
        /// timeout is not retried, because the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, so the COM caller receives a Null
                // variant rather than Empty.
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                };
            }
            catch (System.ServiceModel.FaultException err)
            {
                // Service faults already carry the server's own message, so only that message is
                // passed on, without the exception type name that the other branches prepend.
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                };
            }
            catch (System.TimeoutException err)
            {
                // The type name and MensajeInactividad are joined here with no separator, unlike
                // the later methods, which insert two spaces.
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message));
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before forwarding, then retries once after either a
        /// communication failure or a timeout, unlike AS_ApplyUpdates. Each retry runs inside a
        /// catch block, so a second failure propagates unconverted.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent to the service as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            };

            // DBNull params become an empty string, which the next test wraps into the one-element
            // array {""}.
            if (Params is System.DBNull)
            {
                Params = "";
            };

            object[] v_Params;

            // An object[] passes through unchanged. Any other value is wrapped, because the
            // contract takes object[]; for example, Params = 5 is sent as {5}.
            if ((Params is System.Object[]) & (!(Params is System.DBNull)))
            {
                v_Params = (object[])Params;
            }
            else
            {
                v_Params = new object[1];
                v_Params[0] = Params;
            };
            object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so any changes
                // the service makes to v_Params through ref do not reach the COM caller.
                Params = "";
                return resultado;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                // Timeouts are retried here as well, after InicializaServer rebuilds the channel
                // and logs in again.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message));
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. DBNull is sent as {""}, while any other type fails
        /// the cast before the try, so that InvalidCastException is not converted to a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] v_Data;

            if (!(Data is System.DBNull))
            {
                v_Data = (object[])Data;
            }
            else
            {
                v_Data = new object[1];
                v_Data[0] = "";
            };
            try
            {
                return com.AS_DataRequest(ProviderName, v_Data);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel and session, then repeats the request once; only
                // communication failures get this retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, v_Data);
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after a communication failure, and
        /// timeouts reported with MensajeInactividad.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }
        }

        /// <summary>
        /// OwnerData passes through by reference, so the value the service returns reaches the COM
        /// caller unchanged.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }
        }

        /// <summary>
        /// Row is forwarded as the caller's variant without any array wrapping, unlike the Data
        /// argument of AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, no call is retried here. A communication failure becomes a
        /// COMException with its message, and the channel is not rebuilt. Params goes by reference
        /// directly, without the array wrapping done in AS_GetRecords.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.Message));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }

        }


        /// <summary>
        /// Forwards the login and returns the service result; InicializaServer treats a result of 1
        /// as a failed login.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // This is stored before the cast and the call, so even a login that fails or has
                // the wrong type becomes the data InicializaServer replays later.
                g_data_in = p_data_in;
                object[] v_data_in = (object[])p_data_in;
                int resultado;
                object[] r_data_out;
                resultado = com.ProgramLogin(v_data_in, out r_data_out, out p_txtError);
                p_data_out = r_data_out;
                return (resultado);

            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                // Communication failures and timeouts are reported in-band rather than thrown: the
                // result is 0, p_data_out is a boxed 0 and p_txtError holds the message. Inside
                // InicializaServer, that 0 is not 1, so the reconnect goes on to the retried call.
                p_data_out = 0;
                p_txtError = err.Message;
                return (0);
            }
            catch (System.TimeoutException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;
                return (0);
            }
            catch (System.Exception err)
            {
                // Unlike most other methods, only the message is passed on here, without the type
                // name.
                throw (new System.Runtime.InteropServices.COMException(err.Message));
            }

        }


        /// <summary>
        /// DBNull input is sent as {""}. Any other value must be an object[], and a wrong type
        /// fails before the try, outside the COMException conversion.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] psDataIN;
            if (pDataIN is System.DBNull)
            {
                psDataIN = new object[1];
                psDataIN[0] = "";
            }
            else
            {
                psDataIN = (object[])pDataIN;
            };
            try
            {
                object[] psDataOUT;
                int resultado;
                resultado = com.Generic(psDataIN, out psDataOUT);
                pDataOUT = psDataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                // Communication failures are not retried here; they and timeouts both become the
                // inactivity message.
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + err.Message)));
            }
        }

        /// <summary>
        /// From here on, the messages join the type name and the text with two spaces; for example,
        /// a timeout yields "System.TimeoutException  " followed by MensajeInactividad.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));

            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));

            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));

            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }
        }

        /// <summary>
        /// Passes the code string straight through and retries on no failure.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma reaches the caller as a
                // COMException naming InvalidCastException.
                object[] v_pArrPrograma = (object[])pArrPrograma;
                object[] r_pDataOUT;
                com.BuscarPathProgramaArreglo(v_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out r_pDataOUT);
                pDataOUT = r_pDataOUT;

            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged and retries on no failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] v_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(v_pDataIN);

            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A null pDataIN casts to null and is sent as is; any other non-array value
                // becomes a COMException naming InvalidCastException.
                object[] v_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(v_pDataIN);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }
        }

        /// <summary>
        /// Retries once after a communication failure or a timeout, after the channel is rebuilt
        /// and login is repeated.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] v_pDataIN, r_pDataOUT;
            int resultado;
            try
            {
                v_pDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(v_pDataIN, out r_pDataOUT, out pStError);
                pDataOUT = r_pDataOUT;
                return resultado;

            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because v_pDataIN is not definitely assigned in the
                // catch block, since the first cast may be the statement that threw.
                v_pDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(v_pDataIN, out r_pDataOUT, out pStError);
                pDataOUT = r_pDataOUT;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                v_pDataIN = (object[])pDataIN;
                resultado = com.EjecutarSQL(v_pDataIN, out r_pDataOUT, out pStError);
                pDataOUT = r_pDataOUT;
                return resultado;

            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }


        }

        /// <summary>
        /// Has the same shape as EjecutarSQL but without the retry: communication failures and
        /// timeouts both become the inactivity message.
        /// </summary>
        public Int32 Ejecutar(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] psDataIn;
            object[] psDataOut;
            int resultado;
            try
            {
                psDataIn = (object[])pDataIn;
                resultado = com.Ejecutar(psDataIn, out psDataOut, out pStError);
                pDataOut = psDataOut;
                return resultado;

            }
            catch (System.ServiceModel.FaultException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.Message)));
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw (new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (System.TimeoutException err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + MensajeInactividad)));
            }
            catch (System.Exception err)
            {
                throw (new System.Runtime.InteropServices.COMException((err.GetType().FullName + "  " + err.Message)));
            }


        }
        /// <summary>
        /// User-facing text appended after the exception type name for timeouts and, in several
        /// methods without a retry, for communication failures.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves the channel null, so Set_Appserver must be called before any forwarding method.
        /// </summary>
        public KGnPerma()
        {

        }

        /// <summary>
        /// Recovers a broken session by rebuilding the channel from g_host and g_port, then
        /// repeating ProgramLogin with g_data_in, because a new channel opens a new session under
        /// the session-required contract.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            // A result of 1 is raised as a COMException with the service's error text. Any other
            // result, including the 0 that ProgramLogin returns on a communication failure, lets
            // the caller go on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            };
        }

        /// <summary>
        /// The host and port are saved before the channel is built, so InicializaServer can reuse
        /// them. Abort rather than Close avoids a closing exchange with the server, which would
        /// throw on a faulted channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;

            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            };
            // The channel exposed by the new ServiceWrapper becomes the single target of every
            // forwarding call.
            com = new ServiceWrapper<IKGnPermaWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IDisposable
        /// <summary>
        /// Aborts a faulted channel because Close throws on a faulted WCF channel; otherwise Close
        /// ends the session normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;

                // Only the Faulted state is checked here; any other state goes to Close.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }

            };
        }

        #endregion
    }

}
