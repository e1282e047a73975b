// Stand-in for the application server's service: each provider is a table of one in-memory
// SQLite database that all sessions share, and a session must log in before any other call.
// Each call prints a line with its arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        static readonly SqliteConnection Db = Open();
        string user;

        static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? (value ?? "null").ToString() : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        void Enter(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != "ProgramLogin")
            {
                throw new FaultException("Not logged in");
            }
        }

        static SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, Db);
            foreach (object value in values ?? new object[0])
            {
                command.Parameters.Add(new SqliteParameter { Value = value });
            }
            return command;
        }

        static object[] Rows(string sql, object[] values, int count = -1)
        {
            List<object> rows = new List<object>();
            lock (Db)
            {
                using (SqliteCommand command = Command(sql, values))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while ((count < 0 || rows.Count < count) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
            }
            return rows.ToArray();
        }

        static int Execute(string sql, object[] values)
        {
            lock (Db)
            {
                using (SqliteCommand command = Command(sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The provider's column names; a FaultException names a provider that does not exist.</summary>
        static object[] Columns(string provider)
        {
            object[] columns = Rows("SELECT name FROM pragma_table_info(?)", new object[] { provider }).Select(r => ((object[])r)[0]).ToArray();
            if (columns.Length == 0)
            {
                throw new FaultException("Provider " + provider + " does not exist");
            }
            return columns;
        }

        /// <summary>Adds a row to a table, made with columns c1..cN when new.</summary>
        static void Insert(string table, object[] row)
        {
            lock (Db)
            {
                Execute("CREATE TABLE IF NOT EXISTS " + Quote(table) + " (" + string.Join(", ", row.Select((v, i) => "c" + (i + 1))) + ")", null);
                Execute("INSERT INTO " + Quote(table) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Enter("ProgramLogin", pDataIN);
            string name = Convert.ToString(pDataIN[0]);
            string password;
            if (Users.TryGetValue(name, out password) && pDataIN.Length > 1 && password == Convert.ToString(pDataIN[1]))
            {
                user = name;
                pDataOUT = new object[] { name };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Wrong user or password for " + name;
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Enter("BuscarFechaServidor");
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Enter("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Insert(ProviderName, row);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Enter("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            if (CommandText == "")
            {
                Columns(ProviderName);
                CommandText = "SELECT * FROM " + Quote(ProviderName);
                Params = null;
            }
            object[] rows = Rows(CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_GetProviderNames()
        {
            Enter("AS_GetProviderNames");
            return string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(r => ((object[])r)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Enter("AS_GetParams", ProviderName, OwnerData);
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Enter("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            object[] rows = Rows("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = ?", new[] { Row }, 1);
            return rows.FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Enter("AS_DataRequest", ProviderName, Data);
            string first = Quote((string)Columns(ProviderName)[0]);
            return Rows("SELECT * FROM " + Quote(ProviderName) + " WHERE " + first + " IN (" + string.Join(", ", Data.Select(v => "?")) + ")", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Enter("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Columns(ProviderName);
            OwnerData = Execute(CommandText, Params as object[] ?? new[] { Params });
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Enter("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Enter("ActualizarSalidas", pStCodProg);
            Insert("Salidas", new object[] { user, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Enter("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Enter("GenerarRMT", pDataIN);
            lock (Db)
            {
                Insert("RMT", new object[] { user, string.Join(" ", pDataIN) });
                return Convert.ToInt32(((object[])Rows("SELECT last_insert_rowid()", null)[0])[0]);
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Enter("AsignaEmpresa", pDataIN);
            Insert("Empresas", new object[] { user, pDataIN[0] });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Enter("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
