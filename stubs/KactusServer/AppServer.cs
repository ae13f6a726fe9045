// Stand-in for the Kactus application server: one instance a session, holding its user and company.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmMpfieBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IAppServerContract
    {
        string user;
        string company;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (Program.Users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("La sesion no ha iniciado: ingrese nuevamente");
        }

        // Runs sql for a logged-in session; SQLite's errors go back as faults.
        List<object[]> Query(string sql, object[] args = null, List<string> columns = null)
        {
            CheckLogin();
            try
            {
                return Program.Query(sql, args, columns);
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = null;
            try
            {
                pDataOUT = Program.Query((string)pDataIN[0], null).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Query(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText);
            if (Count >= 0 && rows.Count > Count)
                rows.RemoveRange(Count, rows.Count - Count);
            RecsOut = rows.Count;
            return rows.ToArray<object>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(",", row.Select(v => "?")) + ")", row);
                }
                catch (FaultException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var columns = new List<string>();
            Query("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0", null, columns);
            return columns.ToArray<object>();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var key = Row is object[] ? ((object[])Row)[0] : Row;
            var columns = (object[])AS_GetParams(ProviderName, ref OwnerData);
            return Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)columns[0]) + " = ?", new[] { key }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[]);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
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

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = (string)pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO salidas VALUES (?, ?, ?)", new object[] { pStCodProg, user, company });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => Query("SELECT ruta FROM programas WHERE codigo = ?", new[] { codigo })
                .Select(r => r[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }
    }
}
