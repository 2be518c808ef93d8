// The host's part: what the Delphi MIDAS client does with KNmBeltefen, which it creates through COM.
using System;
using System.Runtime.InteropServices;
using KNmBeltefenBD;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmBeltefen servidor = new KNmBeltefen();
            try
            {
                // args[0] and args[1] go to Set_Appserver as host and port, the same way the tests
                // pass them.
                servidor.Set_Appserver(args[0], args[1]);
                // args[2] and args[3] are the user and password. A result of 1 means the login
                // failed, and error holds the reason.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Usuario: " + string.Join(", ", (object[])datos));
                Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
                Console.WriteLine("Proveedores: " + servidor.AS_GetProviderNames());
                if (args.Length > 4)
                {
                    object parametros = DBNull.Value, dueno = null;
                    // An optional fifth argument names a provider. Count -1 fetches every row, and
                    // an empty CommandText makes the server read the whole table.
                    object[] filas = (object[])servidor.AS_GetRecords(args[4], -1, out int registros, 0, "", ref parametros, ref dueno);
                    foreach (object[] fila in filas)
                        Console.WriteLine(string.Join(" | ", fila));
                    Console.WriteLine(registros + " registros");
                }
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // This runs on every path, including both early returns and a caught COMException.
                servidor.Dispose();
            }
        }
    }
}
