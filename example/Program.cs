/*
 * Drives AppServerClient from the command line as a COM client would: arguments 0 and 1 give the
 * server host and port, 2 and 3 the user and password, and an optional fifth argument a SQL
 * statement. After a successful login it stores a three-byte packet under the provider "Ejemplo",
 * reads it back through Midas.IAppServer and prints the server date. It prints each result and
 * returns 0, or 1 on a rejected login or a COMException. The finally block disposes the client on
 * every return or throw.
 */
using System;
using System.Runtime.InteropServices;
using AppServerBridge;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: Example.exe HOST PORT USER PASSWORD [STATEMENT].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppServerClient cliente = new AppServerClient();
            try
            {
                cliente.Set_Appserver(args[0], args[1]);
                object salida;
                string error;
                // A code other than 0 means the server refused the login, and the program stops
                // there with exit code 1.
                int codigo = cliente.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
                Console.WriteLine("ProgramLogin: " + codigo + " " + error + " " + Texto(salida));
                if (codigo != 0)
                {
                    return 1;
                }

                // The same client object is called through the Midas interface, which is how the
                // AS_ members are reached.
                Midas.IAppServer proveedor = cliente;
                object propietario = null;
                int errores, registros;
                byte[] guardado = { 1, 2, 3 };
                proveedor.AS_ApplyUpdates("Ejemplo", guardado, 0, out errores, ref propietario);
                Console.WriteLine("AS_ApplyUpdates: " + BitConverter.ToString(guardado));
                object parametros = DBNull.Value;
                object paquete = proveedor.AS_GetRecords("Ejemplo", -1, out registros, 0, null, ref parametros, ref propietario);
                // The cast expects the packet stored under "Ejemplo" just above to come back as a
                // byte array.
                Console.WriteLine("AS_GetRecords: " + BitConverter.ToString((byte[])paquete));

                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                // EjecutarSQL runs only when a fifth argument is given.
                if (args.Length > 4)
                {
                    codigo = cliente.EjecutarSQL(new object[] { args[4] }, out salida, out error);
                    Console.WriteLine("EjecutarSQL: " + codigo + " " + error + " " + Texto(salida));
                }
                return 0;
            }
            catch (COMException e)
            {
                Console.WriteLine("COMException: " + e.Message);
                return 1;
            }
            finally
            {
                cliente.Dispose();
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            // Arrays print as "{a, b}" and anything else through Convert.ToString, so a one-item
            // login reply of "ana" prints as "{ana}".
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo) + "}";
        }
    }
}
