// Plays the COM client: dotnet run --project example -- <host> <port> <user> <password>
using System;
using System.Linq;
using KBiEntprBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Expects args as host, port, user and password. Everything after the login runs only when
        /// ProgramLogin returns 0.
        /// </summary>
        static void Main(string[] args)
        {
            var entpr = new KBiEntpr();
            entpr.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            // The credentials go as one object[] of {user, password}, and data and error receive
            // the server's reply.
            int login = entpr.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(data) + " " + error);
            if (login == 0)
            {
                object owner = null;
                int errorCount;
                // Each inner array is one row. The KBiEntprServer Service stores them as two
                // records under "clientes".
                object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                entpr.AS_ApplyUpdates("clientes", rows, 0, out errorCount, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");

                object parameters = DBNull.Value;
                int recsOut;
                // Count -1 asks for every record, and recsOut gets the number returned.
                object records = entpr.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));

                int sql = entpr.EjecutarSQL(new object[] { "SELECT NOMBRE FROM CLIENTES" }, out data, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + Show(data) + " " + error);

                Console.WriteLine("BuscarFechaServidor: " + entpr.BuscarFechaServidor());
            }
            entpr.Dispose();
        }

        /// <summary>
        /// Prints nested arrays recursively in braces, for example {{1, Ana}, {2, Luis}}. Any other
        /// value goes through Convert.ToString, which turns null into "".
        /// </summary>
        static string Show(object value) =>
            value is object[] items ? "{" + string.Join(", ", items.Select(Show)) + "}" : Convert.ToString(value);
    }
}
