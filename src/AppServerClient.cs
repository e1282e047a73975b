/*
 * A COM-visible class that passes each call from a COM client to a WCF session service through the
 * channel held in com. It turns every failure into a COMException or, for ProgramLogin, into a
 * return code. Set_Appserver must run first: it stores host and port, releases any previous
 * channel and opens a new one. ProgramLogin saves its input so that InicializaServer can rebuild
 * the channel and log in again. Several calls use that after a CommunicationException and then
 * repeat the call once. The other calls report the error and leave reconnecting to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using ValreviaDiscovery;
using AppServerBridge.ServiceReference;

namespace AppServerBridge
{
    /// <summary>
    /// Registered for COM under a fixed class GUID and ProgId. AutoDual builds a dual interface
    /// from the public members, so changing their order or signatures changes the layout COM
    /// clients bind to.
    /// </summary>
    [ComVisible(true)]
    [Guid("4F3A134A-4538-4A8D-AA12-3F2AEDE5E43F")]
    [ProgId("KSlTacwbBD.KSlTacwb")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerClient : IAppServerClient, IAppServer, IDisposable
    {
        /// <summary>
        /// Text added to the exception type name on timeouts, and on communication errors in calls
        /// that are not retried. Some methods join the two directly, giving
        /// "System.TimeoutException" followed at once by the text. Others put two spaces between
        /// them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. It is replaced each time InicializaServer reconnects, so
        /// every call uses whichever channel is current.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// The last input passed to ProgramLogin, replayed by InicializaServer. It stays null if no
        /// login has been made.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the replayed login. Only g_Txterror is read, as the
        /// message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The host and port last passed to Set_Appserver, kept so InicializaServer can build a fresh
        /// channel with the same settings.
        /// </summary>
        private string g_host;
        private string g_port;

        #region "Constructores de la Clase"
        /// <summary>
        /// Opens no channel, so com stays null. An AS_ call made before Set_Appserver throws a
        /// NullReferenceException inside its try, and that surfaces as a COMException naming that
        /// type.
        /// </summary>
        public AppServerClient()
        {
        }
        #endregion

		/// <summary>
		/// Reconnects with the stored host and port, then logs in again with the saved input. Only
		/// a return value of 1 counts as failure. ProgramLogin returns 1 itself when it cannot
		/// reach the server.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_host, g_port);
            // The contract requires a session, and a new channel starts a new one, so the login is
            // sent again before the failed call is repeated.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
		}

        /// <summary>
        /// The settings are stored before the old channel is released, so later reconnects reuse
        /// exactly what was passed here.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The old channel in com, often faulted after a dropped connection, is let go first.
            Dispose();
            // Only the channel from the wrapper is kept; the wrapper object itself is not stored.
            ServiceWrapper<IAppServerService> service = new ServiceWrapper<IAppServerService>(host, port);
            com = service.Channel;
        }

        /// <summary>
        /// Has an empty body, and nothing subscribes it to any event.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// A null result is returned as DBNull.Value. That reaches the COM client as a null variant
        /// rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Sección de Reconexión
            try
            {
                object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (x == null) { return System.DBNull.Value; } else  return x;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause comes first.
                // It keeps errors reported by the server from setting off the reconnect below, and
                // passes on only the server's message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, then repeats the call once. An exception from the repeat is not
                // handled by the sibling catch clauses, so it leaves the method as thrown, not as
                // a COMException.
                InicializaServer();
                object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (x == null) { return System.DBNull.Value; } else return x;
            }
            catch (TimeoutException m)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                // The type name and message are joined with no separator; for example
                // "System.InvalidCastException" is followed directly by "Specified cast is not
                // valid.".
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes "" and is then wrapped below, so the server receives the
            // one-element array {""}.
            if (Params is System.DBNull) { Params = ""; }
            object[] aux;
            // Any value that is not an array is wrapped as a single element, because the contract
            // takes object[].
            if (Params is Object[])
            {
                aux = (Object[])Params;
            }
            else
            {
                aux = new object[1];
                aux[0] = Params;
            }

            // Sección de Reconexión
            try
            {
                // aux goes by reference, so any array the server returns lands in aux and not in
                // the caller's Params.
                object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aux, ref OwnerData);
                // On success the caller's Params is reset to an empty string instead of receiving
                // the returned array.
                Params = "";
                return x;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aux, ref OwnerData);
                Params = "";
                return x;
            }
            catch (TimeoutException)
            {
                // Only this method also reconnects and resends the request after a timeout.
                // Elsewhere a timeout is reported without a retry.
                InicializaServer();
                object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aux, ref OwnerData);
                Params = "";
                return x;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aux;
            // Any non-DBNull value is cast to object[] outside the try. A value that is not an
            // array throws InvalidCastException straight to the caller, not a COMException.
            if (!(Data is System.DBNull))
            {
                aux = (Object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                aux = new object[1];
                aux[0] = "";
            }

            // Sección de Reconexión
            try
            {
                return com.AS_DataRequest(ProviderName, aux);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aux);
            }
            catch (TimeoutException m)
            {
                // A timeout is not retried. The message is the type name followed directly by
                // Message.
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so a retried call sends exactly the same request.
        /// </summary>
        public object AS_GetProviderNames()
        {
            // Sección de Reconexión
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference on both the first call and the retry, so the caller
        /// sees whatever the last completed call wrote into it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // Sección de Reconexión
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Row is passed as given, with no DBNull or array conversion like that in AS_GetRecords.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            // Sección de Reconexión
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Does not reconnect. A CommunicationException becomes a COMException carrying only its
        /// message, and the caller must call Set_Appserver and ProgramLogin again before retrying.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // Sección de Reconexión
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        public Int32 ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            // Sección de Reconexión
            try
            {
                // The input is stored before the cast and the call. A login that fails still
                // becomes the one InicializaServer replays.
                g_data_in = p_data_in;
                // The cast is inside the try. A non-array input becomes a COMException through the
                // last clause, and null passes through as a null array.
                Object[] pDatosEntrada = (Object[])p_data_in;
                Object[] pDatosSalida;
                Int32 val = com.ProgramLogin(pDatosEntrada, out pDatosSalida, out p_txtError);
                p_data_out = pDatosSalida;
                return val;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }catch (CommunicationException e)
            {
                // Communication and timeout failures return 1 with the error text and 0 as output
                // instead of throwing. InicializaServer tests for this 1 and throws g_Txterror as
                // its own COMException.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 1;
            }
            catch (Exception m)
            {
                throw new System.Runtime.InteropServices.COMException(m.Message);
            }
        }

        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] aux;
            // DBNull is sent as {""}. Any other value is cast outside the try, so a non-array
            // input throws InvalidCastException to the caller unwrapped.
            if (pDataIN is System.DBNull)
            {
                aux = new object[1];
                aux[0] = "";
            }
            else
            {
                aux = (Object[])pDataIN;
            }

            // Sección de Reconexión
            try
            {
                Object[] pDatosSalida;
                Int32 val = com.Generic(aux, out pDatosSalida);
                pDataOUT = pDatosSalida;
                return val;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Not retried. The message is the type name followed directly by Message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// This method and the ones after it put two spaces between the exception type name and the
        /// text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            // Sección de Reconexión
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here. Every communication error is reported with Message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            // Sección de Reconexión
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            // Sección de Reconexión
            try
            {
                Object[] pDatoSalida;
                // The cast is inside the try, so a non-array argument comes back as a COMException
                // naming InvalidCastException.
                Object[] pArreglo = (Object[]) pArrPrograma;
                com.BuscarPathProgramaArreglo(pArreglo, pStParams, pStTipUsua, pStCodUsua, out pDatoSalida);
                pDataOUT = pDatoSalida;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// The input is cast to object[] inside the try; the server's integer result is returned
        /// unchanged.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            // Sección de Reconexión
            try
            {
                Object[] pDatosEntrada = (Object[]) pDataIN;
                return com.GenerarRMT(pDatosEntrada);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Like GenerarRMT, with no result. A communication error is reported, not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            // Sección de Reconexión
            try
            {
                Object[] pDatosEntrada = (Object[])pDataIN;
                com.AsignaEmpresa(pDatosEntrada);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public Int32 EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError)
        {
            // Sección de Reconexión

            try
            {
                // Unlike AS_DataRequest and Generic, DBNull is not converted here. It fails this
                // cast and is reported as a COMException.
                Object[] pDatosEntrada = (Object[])pDataIN;
                Object[] pDatosSalida;
                Int32 val = com.EjecutarSQL(pDatosEntrada, out pDatosSalida, out pStError);
                pDataOUT = pDatosSalida;
                return val;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the input is cast again because the locals from the try
                // block are out of scope here. The statement is then sent a second time.
                InicializaServer();
                Object[] pDatosEntrada = (Object[])pDataIN;
                Object[] pDatosSalida;
                Int32 val = com.EjecutarSQL(pDatosEntrada, out pDatosSalida, out pStError);
                pDataOUT = pDatosSalida;
                return val;
            }
            catch (TimeoutException m)
            {
                // The server may already have run the statement, so it is not sent again.
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// A faulted channel must be aborted, because calling Close on it throws, and so must one
        /// whose connection has dropped unnoticed, on which Close fails. com is left set, so a
        /// later call on this object uses the closed channel.
        /// </summary>
        public void Dispose()
        {
            // With no channel yet, as on the first Set_Appserver, there is nothing to release.
            if (com != null)
            {
                // The cast requires the channel object in com to also implement IClientChannel
                // alongside the contract.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    // A channel that is not faulted is closed in an orderly way. If Close raises a
                    // CommunicationException, the channel is aborted instead.
                    try { channel.Close(); }
                    catch (CommunicationException) { channel.Abort(); }
                }
            }
        }
        #endregion
    }
}
