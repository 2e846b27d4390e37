// Stand-in for the application server, another program that can't be had here. It serves the
// IAppServerWcf contract over net.tcp so that KNmTipop can run: users come from the command line,
// providers are kept in memory, and there is no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmTipopBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StandIn : IAppServerWcf
    {
        private class Provider
        {
            public List<object[]> Rows = new List<object[]>();
            public object Params = new object[0];
        }

        private static IDictionary<string, string> users = new Dictionary<string, string>();
        private static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        private string user, company;

        /// <summary>Opens the server on a TCP port for the given user and password pairs.</summary>
        public static ServiceHost Open(int port, IDictionary<string, string> logins)
        {
            users = logins;
            ServiceHost host = new ServiceHost(typeof(StandIn));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            KnownTypesBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]), args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private Provider Find(string name)
        {
            CheckLogin();
            if (!providers.TryGetValue(name, out Provider provider))
            {
                throw new FaultException("Proveedor desconocido: " + name);
            }
            return provider;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length > 1 && users.TryGetValue(pDataIN[0] + "", out string password) && password == pDataIN[1] + "")
            {
                user = pDataIN[0] + "";
                pDataOUT = new object[] { user };
                pStError = "";
                return -1;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0] + "";
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Código de programa vacío");
            }
            Console.WriteLine("Salida de " + pStCodProg + " por " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            if (string.IsNullOrWhiteSpace(pDataIN[0] + ""))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 0;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (providers)
            {
                if (!providers.TryGetValue(ProviderName, out Provider provider))
                {
                    providers[ProviderName] = provider = new Provider();
                }
                provider.Rows.AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (providers)
            {
                return providers.Keys.ToArray<object>();
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider provider = Find(ProviderName);
                object[] rows = provider.Rows.Take(Count < 0 ? provider.Rows.Count : Count).ToArray<object>();
                RecsOut = rows.Length;
                provider.Params = Params;
                return rows;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers)
            {
                return Find(ProviderName).Params;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (providers)
            {
                return Find(ProviderName).Rows.FirstOrDefault(r => Equals(r[0], Row));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (providers)
            {
                return Find(ProviderName).Rows.Count;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider provider = Find(ProviderName);
                object[] keys = (object[])Params;
                provider.Rows.RemoveAll(r => keys.Contains(r[0]));
                provider.Params = Params;
            }
        }
    }
}
