// Stand-in for the application server: the service object of one session, computed only from
// what it is sent. The records are kept in memory, one store for the whole server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiEntprBD.ServiceReference;

namespace KBiEntprServer
{
    class Service : IKBiEntprWCF
    {
        static readonly Dictionary<string, List<object>> Records = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, (string CommandText, object Params)> Commands = new Dictionary<string, (string, object)>();
        static int sessions;

        readonly int number = Interlocked.Increment(ref sessions);
        bool loggedIn;
        internal string Program;
        internal object Company;

        void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("The session " + number + " is not logged in");
            }
        }

        List<object> Rows(string providerName)
        {
            CheckLogin();
            if (!Records.TryGetValue(providerName, out List<object> rows))
            {
                Records[providerName] = rows = new List<object>();
            }
            return rows;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (user == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pStError = "User and password are required";
                return 1;
            }
            loggedIn = true;
            pStError = "";
            pDataOUT = new object[] { user, number };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Records)
            {
                Rows(ProviderName).AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Records)
            {
                List<object> rows = Rows(ProviderName);
                object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Records)
            {
                return string.Join(",", Records.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            lock (Records)
            {
                return Commands.TryGetValue(ProviderName, out var command) ? command.Params : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Records)
            {
                return Rows(ProviderName)[Convert.ToInt32(Row)];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            lock (Records)
            {
                Commands[ProviderName] = (CommandText, Params);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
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
            Program = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)("programs/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            Company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            string statement = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (statement == "")
            {
                pStError = "The statement is empty";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { statement, Company };
            return 0;
        }
    }
}
