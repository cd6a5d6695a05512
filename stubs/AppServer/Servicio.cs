// Part of the application server's stand-in: the service behind IKEd3rcopWCF, one instance per session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KEd3rcopBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// A provider is a table of the one in-memory database, shared by every session under a lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKEd3rcopWCF
    {
        private static readonly object candado = new object();
        private static readonly SqliteConnection conexion = Abrir();
        private string usuario;
        private string empresa;
        private List<string> salidas = new List<string>();

        private static SqliteConnection Abrir()
        {
            SqliteConnection nueva = new SqliteConnection("Data Source=:memory:");
            nueva.Open();
            return nueva;
        }

        /// <summary>
        /// Runs sql with valores as its parameters in order; returns the rows (each an object[],
        /// NULL as null) where the statement returns columns, else { rows affected }.
        /// </summary>
        private static object[] Ejecutar(string sql, IEnumerable<object> valores)
        {
            lock (candado)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    foreach (object valor in valores)
                    {
                        comando.Parameters.Add(new SqliteParameter { Value = valor ?? System.DBNull.Value });
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        if (lector.FieldCount == 0)
                        {
                            return new object[] { lector.RecordsAffected };
                        }
                        List<object> filas = new List<object>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is System.DBNull ? null : v).ToArray());
                        }
                        return filas.ToArray();
                    }
                }
            }
        }

        private static string[] Tablas()
        {
            return Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name", new object[0])
                .Select(f => (string)((object[])f)[0]).ToArray();
        }

        /// <summary>
        /// The provider's table name, quoted for a statement, once it is found in sqlite_master.
        /// </summary>
        private static string Proveedor(string nombre)
        {
            if (!Tablas().Contains(nombre))
            {
                throw new FaultException("Proveedor desconocido: " + nombre);
            }
            return Citar(nombre);
        }

        private static string Citar(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columnas(string tabla)
        {
            return Ejecutar("PRAGMA table_info(" + tabla + ")", new object[0]).Select(f => ((object[])f)[1]).ToArray();
        }

        private void VerificarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = (pDataIN == null || pDataIN.Length == 0) ? "" : Convert.ToString(pDataIN[0]);
            if (nombre == "")
            {
                pDataOUT = null;
                pStError = "Se necesita un usuario para iniciar la sesión";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificarSesion();
            pStError = "";
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1));
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            VerificarSesion();
            return string.Join(",", Tablas());
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificarSesion();
            // SQLite takes a negative LIMIT as no limit.
            object[] filas = Ejecutar("SELECT * FROM " + Proveedor(ProviderName) + " ORDER BY rowid LIMIT ?", new object[] { Count });
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificarSesion();
            string tabla = Proveedor(ProviderName);
            List<object> rechazadas = new List<object>();
            foreach (object fila in (object[])Delta)
            {
                object[] valores = (object[])fila;
                try
                {
                    Ejecutar("INSERT INTO " + tabla + " VALUES (" + string.Join(", ", valores.Select(v => "?")) + ")", valores);
                }
                catch (SqliteException)
                {
                    rechazadas.Add(fila);
                }
            }
            ErrorCount = rechazadas.Count;
            return rechazadas.Count == 0 ? null : rechazadas.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificarSesion();
            return Columnas(Proveedor(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificarSesion();
            string tabla = Proveedor(ProviderName);
            string primera = Citar((string)Columnas(tabla)[0]);
            object[] filas = Ejecutar("SELECT * FROM " + tabla + " WHERE " + primera + " = ? ORDER BY rowid LIMIT 1", new object[] { ((object[])Row)[0] });
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificarSesion();
            Params = Ejecutar(CommandText, Params as object[] ?? new object[] { Params })[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificarSesion();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            VerificarSesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificarSesion();
            empresa = Convert.ToString(pDataIN[0]);
            Console.WriteLine("{0}: empresa asignada {1}", usuario, empresa);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificarSesion();
            salidas.Add(pStCodProg);
            Console.WriteLine("{0}: salida del programa {1}", usuario, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificarSesion();
            string carpeta = Path.GetDirectoryName(typeof(Servicio).Assembly.Location);
            pDataOUT = pArrPrograma.Select(c => (object)(Path.Combine(carpeta, c + ".exe") + " " + pStParams)).ToArray();
            Console.WriteLine("{0}: rutas de {1} programas", usuario, pDataOUT.Length);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificarSesion();
            Console.WriteLine("{0}: RMT generado con {1} elementos", usuario, pDataIN.Length);
            return pDataIN.Length;
        }
    }
}
