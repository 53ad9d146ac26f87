// Does the part of the Delphi client that loads KSoResstBD through COM (the host, which does not exist here):
// Example <host> <puerto> <usuario> <clave> <proveedor> <texto del comando>
using System;
using KSoResstBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Joins an array reply with ", " so that the one-element login reply prints just the user;
        /// any other value goes through Convert.ToString.
        /// </summary>
        static string Texto(object valor)
        {
            return valor is object[] ? string.Join(", ", (object[])valor) : Convert.ToString(valor);
        }

        /// <summary>
        /// Expects six arguments in the order host, port, user, password, provider, command text,
        /// and returns 1 as soon as ProgramLogin or EjecutarSQL reports 1, otherwise 0.
        /// </summary>
        static int Main(string[] args)
        {
            KSoResst servidor = new KSoResst();
            servidor.Set_Appserver(args[0], args[1]);
            object datosSalida;
            string error;
            // Login comes first because the server refuses every logged call of a session that has
            // no user yet.
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Texto(datosSalida));
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            int recsOut;
            // DBNull.Value reaches the server as an empty parameter array, and the Count of -1
            // comes back unchanged in recsOut.
            object parametros = DBNull.Value;
            object ownerData = null;
            object registros = servidor.AS_GetRecords(args[4], -1, out recsOut, 0, args[5], ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Texto(registros));
            // The same command text is sent again here; an empty one makes the server answer 1, so
            // the program ends with 1.
            if (servidor.EjecutarSQL(new object[] { args[5] }, out datosSalida, out error) == 1)
            {
                Console.WriteLine("EjecutarSQL: " + error);
                return 1;
            }
            Console.WriteLine("EjecutarSQL: " + Texto(datosSalida));
            servidor.Dispose();
            return 0;
        }
    }
}
