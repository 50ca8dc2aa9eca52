/*
 * Exposes a WCF service contract to COM callers. Each public method forwards to the channel held
 * in com and turns most failures into COMException. Set_Appserver must run first, since it builds
 * the channel and stores the two values needed to rebuild it. ProgramLogin should run next, since
 * it stores the login data a reconnect resends. On a lost connection or timeout, some methods call
 * InicializaServer and then either repeat the call once (the AS_ read methods) or rethrow
 * (AS_ApplyUpdates and EjecutarSQL). DBNull and single values from COM are wrapped into the object
 * arrays the contract takes.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using AppServerBridge.ServiceReference;
using Midas;

namespace AppServerBridge
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("88C5D40B-5C86-4A7C-AB08-2CEB8D161207")]
    [ProgId("KNmDncmoBD.KNmDncmo")]
    public class AppServerComClient : IAppServerComClient, IAppServer, IDisposable
    {
        /// <summary>
        /// User-facing text placed after the exception type name when timeouts, and in the custom
        /// methods lost connections, are reported to the COM caller in place of the exception's own
        /// message.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Null until Set_Appserver runs, so any earlier call throws a NullReferenceException,
        /// which the general catch of that method turns into a COMException.
        /// </summary>
        private IAppServerWcf com;

        //Variables globales para reconectarse en caso de perder la conexión con el servidor
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the repeated login in InicializaServer; a boxed int here marks a
        /// login that never reached the server.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text of the repeated login, used as the message of the COMException that
        /// InicializaServer throws.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Copies of the Set_Appserver arguments, used to rebuild the channel on reconnect.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        public AppServerComClient()
            : base()
        {
        }

        #region "OVERRIDE"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first in
            // every method; otherwise a server-side fault would be treated as a lost connection
            // and trigger a reconnect.
            try
            {
                var d = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop hands over as a
                // null variant, not an empty one.
                if (d == null)
                    return DBNull.Value;
                return d;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // Reconnects with the address values and login data saved earlier, but does not
                // repeat the update: the server may already have applied the delta, as in
                // AS_Execute. The failure comes back as a COMException.
                InicializaServer();
                throw new COMException(c.GetType().FullName + c.Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + t.Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string, and a DBNull Params becomes an empty
            // string so the wrapping below turns it into [""].
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] x;
            // The contract takes Params as object[]: an array goes through as is, and any other
            // value is wrapped in a one-element array, so 5 becomes [5].
            if ((Params is object[]) && !(Params is System.DBNull))
                x = (object[])Params;
            else
            {
                x = new object[1];
                x[0] = Params;
            }
            try
            {
                var d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref x, ref OwnerData);
                // The caller's Params is reset to an empty string; what the server returns in x is
                // not copied back to it.
                Params = "";
                return d;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // Reconnects and repeats the read once with the same x. An exception from the
                // second call leaves the method as thrown, because sibling catch clauses do not
                // handle exceptions raised inside a catch block.
                InicializaServer();
                var d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref x, ref OwnerData);
                Params = "";
                return d;
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                var d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref x, ref OwnerData);
                Params = "";
                return d;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] x = null;
            try
            {
                // DBNull becomes [""]; any other value is cast to object[], so a non-array throws
                // InvalidCastException, and the general catch turns it into a COMException.
                if (!(Data is System.DBNull))
                    x = (object[])Data;
                else
                {
                    x = new object[1];
                    x[0] = "";
                }
                return com.AS_DataRequest(ProviderName, x);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // A lost connection gets one reconnect and retry with the prepared array; a
                // timeout is only reported.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, x);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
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
                return com.AS_GetProviderNames();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // Same pattern as AS_DataRequest: one reconnect and retry on a lost connection,
                // the Message text on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // One reconnect and retry, as in AS_GetProviderNames.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // One reconnect and retry, as in AS_GetProviderNames.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            //No se reintenta conectar por que no sabemos si en la segunda transaccion ya se ejecutó el anterior comando
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // The channel is not rebuilt here; the caller gets the exception message without
                // its type name.
                throw new COMException(c.Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        //NUEVOS
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast so InicializaServer can resend the same login data; it
                // stays saved even if the cast or the call then fails.
                g_data_in = p_data_in;
                var pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int status = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return status;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // Lost connections and timeouts do not throw. The method returns 0, puts a boxed 0
                // in p_data_out and the exception message in p_txtError, and InicializaServer
                // detects that int.
                p_data_out = 0;
                p_txtError = c.Message;
                return 0;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] x;
            // DBNull becomes [""], and any other value is cast to object[]. The cast sits outside
            // the try, so a non-array reaches the COM caller as an InvalidCastException, not a
            // COMException.
            if (pDataIN is System.DBNull)
            {
                x = new object[1];
                x[0] = "";
            }
            else
                x = (object[])pDataIN;
            try
            {
                object[] a;
                int t = com.Generic(x, out a);
                pDataOUT = a;
                return t;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // Neither failure is retried or followed by a reconnect; both report the Message
                // text.
                throw new COMException(c.GetType().FullName + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region "CUSTOM"
        //Método para reintentar conectarse al servidor
        private void InicializaServer()
        {
            // Rebuilds the channel from the values saved by Set_Appserver and logs in again with
            // the data saved by ProgramLogin, so both must have run before. A login status of 1,
            // or an int left in g_data_out, makes it throw a COMException with the saved error
            // text. Otherwise it returns, and the caller decides whether to repeat its call.
            Set_Appserver(g_valueA, g_valueB);
            //Se vuelve a conectar
            //Un login que no llega al servidor devuelve 0 y deja 0 en los datos de salida
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so a later reconnect uses the same values.
            g_valueA = valueA;
            g_valueB = valueB;
            //Se libera el canal anterior, que ya no se usará
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept; it is cast to IClientChannel whenever it has to
            // be aborted or closed.
            var dsc = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(valueA, valueB);
            com = dsc.Channel;
        }

        /// <summary>
        /// This method and the custom methods after it up to AsignaEmpresa never reconnect. Every
        /// failure becomes a COMException made of the exception type name and, for lost connections
        /// and timeouts, the Message text, joined by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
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
                // A non-array value fails this cast, and the general catch reports it.
                var x = (object[])pArrPrograma;
                object[] t;
                //No hay necesidad de pasar los parametros por ref, 
                //ya que como modifiquen alguno lo deben enviar como return
                com.BuscarPathProgramaArreglo(x, pStParams, pStTipUsua, pStCodUsua, out t);
                pDataOUT = t;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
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
                // A null pDataIN passes the cast as null; a non-array value fails it and reaches
                // the caller through the general catch.
                var x = (object[])pDataIN;
                return com.GenerarRMT(x);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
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
                // A non-array value fails this cast and is reported through the general catch.
                var x = (object[])pDataIN;
                com.AsignaEmpresa(x);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A non-array pDataIN fails this cast and is reported through the general catch,
                // before anything reaches the server.
                var d = (object[])pDataIN;
                object[] g;
                int h = com.EjecutarSQL(d, out g, out pStError);
                pDataOUT = g;
                return h;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException c)
            {
                // A timeout or lost connection triggers one reconnect, but the statement is not
                // run again, because the server may already have run it.
                InicializaServer();
                throw new COMException(c.GetType().FullName + "  " + c.Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + "  " + t.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}
