using System;
using System.Text;
using AppServerBridge;

namespace Example
{
    /// <summary>
    /// Does the COM host's part, as the Delphi client does after creating the COM object.
    /// Usage: mono Example.exe HOST PORT USER PASSWORD PROVIDER TEXT
    /// </summary>
    class Program
    {
        static int Main(String[] args)
        {
            var client = new AppServerComClient();
            client.Set_Appserver(args[0], args[1]);
            Object dataOut;
            String error;
            if (client.ProgramLogin(new Object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Providers: " + client.AS_GetProviderNames());
            int errorCount;
            Object ownerData = null;
            client.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(args[5]), -1, out errorCount, ref ownerData);
            int recsOut;
            Object parameters = DBNull.Value;
            var records = (byte[])client.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("Records: " + Encoding.UTF8.GetString(records) + " (RecsOut " + recsOut + ")");
            Console.WriteLine("Server date: " + client.BuscarFechaServidor());
            client.Dispose();
            return 0;
        }
    }
}
