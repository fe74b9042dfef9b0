/*
 * Connects the KNmSIIF2 facade to the application server named by HOST and PORT and logs in with
 * USER and PASSWORD. After a login that does not return 1, it prints the provider names, all
 * records of PROVIDER and the server's date. The exit code is 1 for a refused login and 0
 * otherwise.
 */
using System;
using KNmSIIF2BD;

namespace Example
{
    /// <summary>
    /// Plays the COM client: Example.exe HOST PORT USER PASSWORD PROVIDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KNmSIIF2 server = new KNmSIIF2())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                // Only a result of 1 counts as a refused login here, so any other non-zero result
                // still goes on to the record calls.
                if (result == 1)
                    return 1;

                Console.WriteLine("Providers: " + server.AS_GetProviderNames());
                int recsOut;
                object parameters = 1;
                object ownerData = null;
                Console.WriteLine("Records: " + server.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Console.WriteLine("Server date: " + server.BuscarFechaServidor());
                return 0;
            }
        }
    }
}
