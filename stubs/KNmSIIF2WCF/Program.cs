// Stand-in for the WCF application server, which can't be had here: it serves IKNmSIIF2WCF
// on net.tcp and answers each call from the call's own input.
using System;
using System.ServiceModel;
using System.Threading;
using KNmSIIF2BD.ServiceReference;

namespace KNmSIIF2WCF
{
    public static class Program
    {
        static void Main(string[] args)
        {
            string[] providers = new string[args.Length - 1];
            Array.Copy(args, 1, providers, 0, providers.Length);
            Open(int.Parse(args[0]), providers);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/KNmSIIF2WCF, serving the given providers.
        /// </summary>
        public static ServiceHost Open(int port, params string[] providers)
        {
            AppServer.Providers = providers;
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmSIIF2WCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmSIIF2WCF");
            host.Open();
            Console.WriteLine("KNmSIIF2WCF listening on port " + port);
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    class AppServer : IKNmSIIF2WCF
    {
        public static string[] Providers = new string[0];

        private bool loggedIn;

        /// <summary>
        /// Prints the call, and refuses it while the session has not logged in.
        /// </summary>
        private void Log(string operation, params object[] args)
        {
            string[] texts = Array.ConvertAll(args, arg => arg is object[] ? "{ " + Join(arg) + " }" : Convert.ToString(arg));
            Console.WriteLine(operation + "(" + string.Join(", ", texts) + ")");
            if (!loggedIn && operation != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private static string Join(object list)
        {
            return list == null ? "" : string.Join(",", (object[])list);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Join(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Join(Data);
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return Join(Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave inválidos";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            loggedIn = true;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
