// Stand-in for the Kactus app server, which can't be had here: it hosts KPnParmeBD's own contract
// IKPnParmeWCF over net.tcp and answers every call from what it was given, with tables kept in memory.
using KactusDiscovery;
using KPnParmeBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class KactusAppServer : IKPnParmeWCF
    {
        static readonly Dictionary<string, List<object[]>> tables = new Dictionary<string, List<object[]>>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        bool loggedIn;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Open(port);
            Console.WriteLine("Kactus app server stand-in listening on net.tcp://127.0.0.1:{0}/IKPnParmeWCF", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KactusAppServer));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKPnParmeWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/IKPnParmeWCF"));
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            return array != null ? "{" + string.Join(", ", array.Select(Show)) + "}" : value == null ? "null" : value.ToString();
        }

        void Call(string operation, params object[] args)
        {
            Console.WriteLine("{0}({1})", operation, string.Join(", ", args.Select(Show)));
            if (!loggedIn && operation != "ProgramLogin" && operation != "BuscarFechaServidor")
                throw new FaultException("The session has not logged in");
        }

        static string First(object[] values)
        {
            return values != null && values.Length > 0 ? values[0] as string : null;
        }

        static List<object[]> Table(string provider)
        {
            lock (tables)
            {
                if (!tables.ContainsKey(provider))
                    throw new FaultException("Unknown provider " + provider);
                return tables[provider];
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            string user = First(pDataIN);
            loggedIn = !string.IsNullOrEmpty(user);
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "A user is needed to log in";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errors = new List<object>();
            lock (tables)
            {
                if (!tables.ContainsKey(ProviderName))
                    tables[ProviderName] = new List<object[]>();
                foreach (object item in (object[])Delta)
                    if (item is object[])
                        tables[ProviderName].Add((object[])item);
                    else
                        errors.Add(item);
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<object[]> table = Table(ProviderName);
            lock (tables)
            {
                object[] rows = (Count < 0 ? table : table.Take(Count)).ToArray<object>();
                RecsOut = rows.Length;
                return rows;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (tables)
                return tables.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            lock (tables)
                return parameters.ContainsKey(ProviderName) ? parameters[ProviderName] : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            List<object[]> table = Table(ProviderName);
            lock (tables)
                return table.FirstOrDefault(row => Equals(row[0], ((object[])Row)[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (tables)
                parameters[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(pStCodUsua + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            string statement = First(pDataIN);
            bool empty = string.IsNullOrEmpty(statement);
            pDataOUT = empty ? new object[0] : new object[] { statement };
            pStError = empty ? "The statement is empty" : "";
            return empty ? 1 : 0;
        }
    }
}
