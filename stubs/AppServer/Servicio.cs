// Stand-in for the application server's service: each operation of IAppServerWcf worked out on the
// stand-in's SQLite database. One instance per connection, holding the user who logged in on it.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmBeltefenBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servicio : IAppServerWcf
    {
        private readonly SqliteConnection db;

        public Servicio(SqliteConnection db)
        {
            this.db = db;
        }

        public string Usuario { get; private set; }

        /// <summary>Runs one statement with its parameters bound as @p1, @p2, ...; database nulls come back as null.</summary>
        private List<object[]> Consultar(string sql, params object[] parametros)
        {
            lock (db)
            {
                using (SqliteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < parametros.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), parametros[i] ?? DBNull.Value);
                    List<object[]> filas = new List<object[]>();
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while (lector.Read())
                            filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
                    }
                    return filas;
                }
            }
        }

        /// <summary>The column names of the provider's table; an unknown table has none and is refused.</summary>
        private object[] Columnas(string proveedor)
        {
            object[] columnas = Consultar("select name from pragma_table_info(@p1)", proveedor).Select(f => f[0]).ToArray();
            if (columnas.Length == 0)
                throw new ArgumentException("Proveedor desconocido: " + proveedor);
            return columnas;
        }

        private List<object[]> Sentencia(object[] pDataIN)
        {
            return Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] columnas = Columnas(ProviderName);
            string sql = $"insert or replace into \"{ProviderName}\" values ({string.Join(", ", columnas.Select((c, i) => "@p" + (i + 1)))})";
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors)
                    break;
                try
                {
                    Consultar(sql, fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText))
            {
                Columnas(ProviderName);
                CommandText = $"select * from \"{ProviderName}\"";
            }
            List<object[]> filas = Consultar(CommandText, Params ?? new object[0]);
            object[] registros = (Count >= 0 ? filas.Take(Count) : filas).ToArray<object>();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            object clave = Columnas(ProviderName)[0];
            string sql = $"select count(*) from \"{ProviderName}\"";
            return "".Equals(Data[0]) ? Consultar(sql)[0][0] : Consultar(sql + $" where \"{clave}\" = @p1", Data[0])[0][0];
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table' order by name").Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object clave = Columnas(ProviderName)[0];
            return Consultar($"select * from \"{ProviderName}\" where \"{clave}\" = @p1", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Consultar("select CODIGO, TIPO, EMPRESA from USUARIOS where CODIGO = @p1 and CLAVE = @p2", pDataIN[0], pDataIN[1]).FirstOrDefault();
            if (pDataOUT == null)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pStError = "";
            Usuario = (string)pDataOUT[0];
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Sentencia(pDataIN).ToArray<object>();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("update PROGRAMAS set SALIDAS = SALIDAS + 1 where CODIGO = @p1", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => Consultar("select RUTA || ' ' || @p2 from PROGRAMAS where CODIGO = @p1", codigo, pStParams).Select(f => f[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return (int)(long)Consultar("insert into RMT (DATOS) values (@p1) returning ID", string.Join("|", pDataIN))[0][0];
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Consultar("update USUARIOS set EMPRESA = @p1 where CODIGO = @p2", pDataIN[0], Usuario);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Sentencia(pDataIN).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
