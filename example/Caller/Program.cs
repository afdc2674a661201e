/*
 * Reads calls from standard input, one a line, and runs each against a single KNmZalberex object
 * until the input ends. Each line is split on '|'. Llamar uses the first item to choose the method
 * and passes the rest as positional arguments, using Arreglo where the method takes an array.
 * Mostrar prints the return value, then the out and ref values. A COMException from one line is
 * printed and the next line is read, and the object is disposed once the input is exhausted.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Caller
{
    /// <summary>
    /// Does the COM caller's part: creates KNmZalberexBD.KNmZalberex, makes one call a line of
    /// standard input (Name|arg|arg…) and prints what came back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // A COM caller reaches the class by its ProgId, KNmZalberexBD.KNmZalberex; here it is made directly.
            object objeto = new KNmZalberexBD.KNmZalberex();
            // Both casts refer to the one object, so a login made through kn on one line and an
            // AS_ call made through app on a later line reach the same instance.
            KNmZalberexBD.IKNmZalberex kn = (KNmZalberexBD.IKNmZalberex)objeto;
            Midas.IAppServer app = (Midas.IAppServer)objeto;
            string linea;
            // ReadLine gives null at the end of the input, which ends the loop. An empty line
            // splits into {""} and reaches the default case.
            while ((linea = Console.ReadLine()) != null)
            {
                // "AS_GetRecords|EMPLEADOS|-1" gives {"AS_GetRecords", "EMPLEADOS", "-1"}, with no
                // trimming of the items.
                string[] p = linea.Split('|');
                try
                {
                    Llamar(kn, app, p);
                }
                catch (COMException e)
                {
                    // Only COMException is caught here, so the message is printed under the call's
                    // name and the loop continues.
                    Console.WriteLine(p[0] + " -> Error: " + e.Message);
                }
            }
            ((IDisposable)objeto).Dispose();
        }

        /// <summary>
        /// p[0] names the method and the items after it are its arguments in order. The out values
        /// are collected in salida, error and cuenta and handed to Mostrar after the return value.
        /// </summary>
        private static void Llamar(KNmZalberexBD.IKNmZalberex kn, Midas.IAppServer app, string[] p)
        {
            // owner and param start out null on every line, and AS_Execute receives param as null.
            object salida, owner = null, param = null;
            string error;
            int cuenta;
            switch (p[0])
            {
                case "Set_Appserver": kn.Set_Appserver(p[1], p[2]); Mostrar(p[0], "ok"); break;
                case "ProgramLogin": Mostrar(p[0], kn.ProgramLogin(Arreglo(p, 1), out salida, out error), salida, error); break;
                case "Generic": Mostrar(p[0], kn.Generic(Arreglo(p, 1), out salida), salida); break;
                case "BuscarFechaServidor": Mostrar(p[0], kn.BuscarFechaServidor()); break;
                case "ActualizarSalidas": kn.ActualizarSalidas(p[1]); Mostrar(p[0], "ok"); break;
                // p[1] to p[3] are the three strings, and the program names start at p[4]. For
                // example, "BuscarPathProgramaArreglo|-v|A|juan|nomina" passes the array
                // {"nomina"}.
                case "BuscarPathProgramaArreglo": kn.BuscarPathProgramaArreglo(Arreglo(p, 4), p[1], p[2], p[3], out salida); Mostrar(p[0], "ok", salida); break;
                case "GenerarRMT": Mostrar(p[0], kn.GenerarRMT(Arreglo(p, 1))); break;
                case "AsignaEmpresa": kn.AsignaEmpresa(Arreglo(p, 1)); Mostrar(p[0], "ok"); break;
                case "EjecutarSQL": Mostrar(p[0], kn.EjecutarSQL(Arreglo(p, 1), out salida, out error), salida, error); break;
                case "AS_ApplyUpdates":
                    // A literal \n in the text becomes a real newline, so several rows fit on one
                    // input line. With no third item, Delta is DBNull, and MaxErrors is -1.
                    Mostrar(p[0], app.AS_ApplyUpdates(p[1], p.Length > 2 ? p[2].Replace("\\n", "\n") : (object)DBNull.Value, -1, out cuenta, ref owner), cuenta);
                    break;
                case "AS_GetRecords":
                    param = Arreglo(p, 4);
                    // param comes from the items from p[4] on and is printed after the call,
                    // because it is passed by ref. With no p[3], CommandText is null.
                    Mostrar(p[0], app.AS_GetRecords(p[1], int.Parse(p[2]), out cuenta, 0, p.Length > 3 ? p[3] : null, ref param, ref owner), cuenta, param);
                    break;
                case "AS_DataRequest": Mostrar(p[0], app.AS_DataRequest(p[1], Arreglo(p, 2))); break;
                case "AS_GetProviderNames": Mostrar(p[0], app.AS_GetProviderNames()); break;
                case "AS_GetParams": Mostrar(p[0], app.AS_GetParams(p[1], ref owner)); break;
                case "AS_RowRequest": Mostrar(p[0], app.AS_RowRequest(p[1], int.Parse(p[2]), int.Parse(p[3]), ref owner)); break;
                case "AS_Execute": app.AS_Execute(p[1], p[2], ref param, ref owner); Mostrar(p[0], "ok"); break;
                default: Console.WriteLine(p[0] + " -> llamada desconocida"); break;
            }
        }

        /// <summary>
        /// The items of the line from desde on, or the COM Null when the line gives none.
        /// </summary>
        private static object Arreglo(string[] p, int desde)
        {
            // {"Generic","a","b"} with desde 1 gives {"a","b"}. {"Generic"} with desde 1 gives
            // DBNull rather than an empty array.
            return p.Length > desde ? p.Skip(desde).ToArray<object>() : (object)DBNull.Value;
        }

        /// <summary>
        /// Prints the return value, then each out or ref value, arrays item by item.
        /// </summary>
        private static void Mostrar(string nombre, params object[] valores)
        {
            // Only the first value gets the name prefix. An object[] prints one line per item, so
            // Mostrar("Generic", 2, {"juan","EMP01"}) prints "Generic -> 2", "  juan", "  EMP01".
            for (int i = 0; i < valores.Length; i++)
                foreach (object item in valores[i] as object[] ?? new[] { valores[i] })
                    Console.WriteLine((i == 0 ? nombre + " -> " : "  ") + (item is DBNull ? "Null" : item));
        }
    }
}
