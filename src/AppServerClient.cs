/*
 * Bridges COM clients to a session-based WCF service by forwarding every Midas.IAppServer and
 * IAppServerClient call over one channel. COM variants are converted to object arrays on the way
 * in, and WCF failures are turned into COMException on the way out. Set_Appserver must run first
 * to build the channel, and ProgramLogin then records its input so InicializaServer can rebuild
 * the channel and log in again. Several methods answer a CommunicationException by calling
 * InicializaServer and repeating the call once; the others only raise it. FaultException derives
 * from CommunicationException and is caught first, so server-side faults are raised without
 * reconnecting.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual exposes the public members through a dual class interface, so COM clients can bind
    /// early or late. COM clients create the object through the ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3ACC21E2-96D8-413D-9EDD-BC6EC0D853BD")]
    [ProgId("KNmSrcrpBD.KNmSrcrp")]
    public class AppServerClient : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The single channel every call goes through. It stays null until Set_Appserver runs, so a
        /// call made earlier throws NullReferenceException inside its try block, and the general
        /// catch turns that into a COMException.
        /// </summary>
        ServiceReference.IAppServerWcf canal;
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer. It is stored
        /// before the cast, so it is kept even when that login fails.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the outputs of a replayed login. Only g_Txterror is read afterwards, as the
        /// message of the COMException raised when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to an exception's type name, so a COM client sees, for example,
        /// "System.TimeoutException" followed directly by this text. From BuscarFechaServidor
        /// onward, two spaces separate the type name and the text.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    
        /// <summary>
        /// Builds no channel; Set_Appserver has to be called before any service call.
        /// </summary>
        public AppServerClient()
        {

        }

        /// <summary>
        /// Reconnects and logs in again with the stored values, in that order, so the login runs on
        /// the new channel. Only a return of 1 counts as failure. A replayed login that hits a
        /// communication error or timeout returns 0, so no exception is raised here and the caller
        /// goes on to retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Both values are kept so InicializaServer can rebuild an identical channel later. The
        /// former channel is aborted and replaced here.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The as-cast yields null when no channel exists yet, so the first call skips the
            // abort. Abort discards the old session at once instead of waiting for a close
            // handshake.
            IClientChannel anterior = this.canal as IClientChannel;
            if (anterior != null)
            {
                anterior.Abort();
            }
            g_valueA = valueA;
            g_valueB = valueB;
            ServiceWrapper<ServiceReference.IAppServerWcf> serviceWrapper = new ServiceWrapper<ServiceReference.IAppServerWcf>(valueA, valueB);
            canal = serviceWrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Members of Midas.IAppServer

        /// <summary>
        /// A lost connection leads to one reconnect and one retry, and nothing guards the retry. A
        /// second failure escapes as the raw WCF exception, not as a COMException. A timeout also
        /// reconnects, but is raised and not retried, since the server may already have applied the
        /// updates.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = canal.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Replacing null with DBNull.Value makes the COM caller receive a null variant
                // rather than an empty one.
                if (ret == null)
                {
                    return DBNull.Value;
                }
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                ret = canal.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return DBNull.Value;
                }
                return ret;
            }
            catch (System.TimeoutException timeoutEx)
            {
                this.InicializaServer();
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM inputs first. A null CommandText becomes "". Params becomes an object
        /// array: a DBNull turns into {""}, a single value such as 5 into {5}, and an existing
        /// array is passed as is. Unlike AS_ApplyUpdates, a timeout here is also retried after
        /// reconnecting.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] p;
            if (Params is object[] && !(Params is DBNull))
            {
                p = (object[])Params;

            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }
            object ret;
            try
            {
                ret = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // On success Params is always set to "", so whatever the service wrote back into
                // the array is not handed to the COM caller.
                Params = "";
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The retry sits outside any try block, so a second failure reaches the caller as
                // the raw exception, not a COMException.
                this.InicializaServer();
                ret = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.TimeoutException timeoutEx)
            {
                // A timeout reconnects and repeats the read once, the same as a lost connection.
                this.InicializaServer();
                ret = canal.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The cast runs before the try block, so Data that is neither DBNull nor an object array
        /// throws InvalidCastException unwrapped. DBNull is sent as the one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataArreglo;
            if (!(Data is DBNull))
            {
                dataArreglo = (object[])Data;
            }
            else
            {
                dataArreglo = new object[1];
                dataArreglo[0] = "";
            }

            try
            {
                return canal.AS_DataRequest(ProviderName, dataArreglo);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnects and retries once, with no guard on the retry. A timeout, by contrast,
                // is raised without reconnecting.
                this.InicializaServer();
                return canal.AS_DataRequest(ProviderName, dataArreglo);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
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
                return canal.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Same single unguarded retry as AS_DataRequest; AS_GetParams and AS_RowRequest
                // follow the same pattern.
                this.InicializaServer();
                return canal.AS_GetProviderNames();
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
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
                return canal.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return canal.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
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
                return canal.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return canal.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No reconnect here. A lost connection is raised with its own message and the channel is
        /// left as it is, until a reconnecting method or Set_Appserver rebuilds it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                canal.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region Members of IAppServerClient
        /// <summary>
        /// Network failures are not raised here. A CommunicationException or timeout yields 0, with
        /// p_data_out set to 0 and the message in p_txtError. Server faults and any other error,
        /// including a failed cast, become a COMException carrying the message alone.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] dataIN = (object[])p_data_in;
                object[] dataOUT;

                var retorno = canal.ProgramLogin(dataIN, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other input is cast outside the try block, so a
        /// non-array throws unwrapped. A lost connection is not retried and is reported with the
        /// inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;

            if (pDataIN is DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                dataIN = (object[])pDataIN;
            }

            try
            {
                object[] dataOUT;
                var retorno = canal.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method and the next four never reconnect. Every failure becomes a COMException,
        /// with two spaces between the exception's type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return canal.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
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
                canal.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try block, so a non-array argument comes back as a
                // COMException naming InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] dataOut;
                canal.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // Same cast handling as BuscarPathProgramaArreglo.
                object[] dataIN = (object[])pDataIN;
                return canal.GenerarRMT(dataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                canal.AsignaEmpresa(dataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A cast failure falls into the general catch. The cast is repeated in the retry branch
        /// because dataIN is not definitely assigned there. A timeout reconnects but is raised and
        /// not retried, since the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataIN;
            object[] dataOUT;
            int retorno;

            try
            {
                dataIN = (object[])pDataIN;
                retorno = canal.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // As in AS_ApplyUpdates, the retry is unguarded, so a second failure escapes as
                // the raw exception.
                this.InicializaServer();
                dataIN = (object[])pDataIN;
                retorno = canal.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (System.TimeoutException timeoutEx)
            {
                this.InicializaServer();
                throw new COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion




        /// <summary>
        /// A faulted channel cannot be closed cleanly, so it is aborted. Otherwise it is closed,
        /// and if Close throws, the channel is aborted and the exception passed on.
        /// </summary>
        public void Dispose()
        {
            // The as-cast yields null before Set_Appserver has run, in which case Dispose does
            // nothing.
            IClientChannel client = this.canal as IClientChannel;
            if (client != null)
            {
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    try
                    {
                        client.Close();
                    }
                    catch (Exception)
                    {
                        client.Abort();
                        throw;
                    }
                }
            }
        }
    }
}
