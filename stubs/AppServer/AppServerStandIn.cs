// Stand-in for the application server, which can't be had here. It hosts IAppServerWcf on
// net.tcp://localhost:PORT/ and answers each call from what it is sent; it runs no SQL.
// Usage: mono AppServer.exe PORT PROVIDER...
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own reason only with IncludeExceptionDetailInFaults
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IAppServerWcf
    {
        // One line per call received, for code in the same process
        public static readonly List<String> Calls = new List<String>();

        private static String[] providers;
        // Data packets kept by AS_ApplyUpdates, for all sessions
        private static readonly Dictionary<String, byte[]> data = new Dictionary<String, byte[]>();

        private bool loggedIn;

        public static ServiceHost Open(int port, params String[] providerNames)
        {
            providers = providerNames;
            var host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static void Main(String[] args)
        {
            Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private static String Show(object value)
        {
            if (value == null)
                return "null";
            if (value is String)
                return "\"" + value + "\"";
            if (value is object[])
                return "[" + String.Join(", ", ((object[])value).Select(Show)) + "]";
            return value.ToString();
        }

        // Records the call, then refuses it before login or for a provider it was not started with
        private void Receive(String call, String provider, params object[] args)
        {
            String line = call + "(" + String.Join(", ", args.Select(Show)) + ")";
            lock (Calls)
                Calls.Add(line);
            Console.WriteLine(line);
            if (call != "ProgramLogin" && !loggedIn)
                throw new FaultException(call + ": the session has not logged in");
            if (provider != null && !providers.Contains(provider))
                throw new FaultException("Unknown provider: " + provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Receive("ProgramLogin", null, pDataIN);
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 1 || String.IsNullOrEmpty(pDataIN[0] as String))
                pStError = "The user is missing";
            else if (pDataIN.Length < 2 || String.IsNullOrEmpty(pDataIN[1] as String))
                pStError = "The password is missing";
            else
            {
                loggedIn = true;
                pDataOUT = new object[] { pDataIN[0] };
                return 0;
            }
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Receive("AS_ApplyUpdates", ProviderName, ProviderName, Delta, MaxErrors, OwnerData);
            lock (data)
                data[ProviderName] = (byte[])Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Receive("AS_GetRecords", ProviderName, ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            lock (data)
                return data.ContainsKey(ProviderName) ? data[ProviderName] : new byte[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Receive("AS_DataRequest", ProviderName, ProviderName, Data);
            return String.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Receive("AS_GetProviderNames", null);
            return String.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Receive("AS_GetParams", ProviderName, ProviderName, OwnerData);
            object sent = OwnerData;
            OwnerData = ProviderName;
            return sent;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Receive("AS_RowRequest", ProviderName, ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Receive("AS_Execute", ProviderName, ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Receive("Generic", null, pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Receive("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Receive("ActualizarSalidas", null, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Receive("BuscarPathProgramaArreglo", null, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Receive("GenerarRMT", null, pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Receive("AsignaEmpresa", null, pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Receive("EjecutarSQL", null, pDataIN);
            pDataOUT = null;
            pStError = "";
            if (String.IsNullOrEmpty(pDataIN[0] as String))
            {
                pStError = "The statement is empty";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
