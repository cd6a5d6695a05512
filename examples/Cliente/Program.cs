// Example: plays the COM client's part against the application server at HOST:PORT.
// Use: mono Cliente.exe HOST PORT USER
using System;
using KEd3rcopBD;

namespace Cliente
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Set_Appserver takes the host and the port as strings, straight from args[0] and
            // args[1]; with fewer than three arguments the program stops with
            // IndexOutOfRangeException before it connects.
            KEd3rcop servidor = new KEd3rcop();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A nonzero return means the login was refused; error then holds the server's message,
            // and the program stops before it makes any other call.
            if (servidor.ProgramLogin(new object[] { args[2] }, out datos, out error) != 0)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("Fecha del servidor: {0}", servidor.BuscarFechaServidor());
            servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out datos, out error);
            // Values after the statement fill its ? marks in order, so 1 and "Ana" become codigo
            // and nombre.
            servidor.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?)", 1, "Ana" }, out datos, out error);
            servidor.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?)", 2, "Luis" }, out datos, out error);
            Console.WriteLine("Proveedores: {0}", servidor.AS_GetProviderNames());
            int registros;
            object parametros = System.DBNull.Value;
            object propietario = null;
            // Count -1 sets no row limit, and registros receives the number of rows returned, at
            // least 2 once both inserts succeed.
            object filas = servidor.AS_GetRecords("clientes", -1, out registros, 0, "", ref parametros, ref propietario);
            Console.WriteLine("Registros de clientes: {0}", registros);
            // The result is cast to object[] and each element to object[], one per row; any other
            // shape throws InvalidCastException.
            foreach (object[] fila in (object[])filas)
            {
                Console.WriteLine(string.Join(" | ", fila));
            }
            servidor.Dispose();
        }
    }
}
