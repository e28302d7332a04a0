// Does the COM client's part: creates KGnPerma through its ProgId and calls each member once.
// Usage: Client.exe host port user
using System;
using KGnPermaBD;
using Midas;
using Microsoft.VisualBasic;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Renders a value for the console: an object[] becomes its items, each rendered the same
        /// way, in braces, and null becomes "null"; e.g. {"p1", 2} prints as {p1, 2} and a nested
        /// array as {a, {b}}.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] lista = valor as object[];
            return lista != null ? "{" + string.Join(", ", Array.ConvertAll(lista, Texto)) + "}" : valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Needs three arguments, host, port and user name; with fewer, indexing args throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Main(string[] args)
        {
            // The object comes from its registered ProgId, and the same instance is then used
            // through both interfaces it implements.
            object kgnPerma = Interaction.CreateObject("KGnPermaBD.KGnPerma");
            IKGnPerma perma = (IKGnPerma)kgnPerma;
            IAppServer appServer = (IAppServer)kgnPerma;
            // ownerData goes by ref to several calls in turn, so any value a call writes back is
            // what the next call sends.
            object dataOut, ownerData = "propietario", parametros = new object[] { "p1", 2 };
            string error;
            int cuenta;

            // Points the object at the app server before any remote call; args[2] is used later
            // both as the login user and as the user code.
            perma.Set_Appserver(args[0], args[1]);
            Console.WriteLine("ProgramLogin: " + perma.ProgramLogin(new object[] { args[2], "clave" }, out dataOut, out error) + " " + Texto(dataOut) + " " + error);
            Console.WriteLine("AS_GetRecords: " + Texto(appServer.AS_GetRecords("dspEmpleados", 10, out cuenta, 0, "select * from empleados", ref parametros, ref ownerData)) + " RecsOut " + cuenta);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(appServer.AS_ApplyUpdates("dspEmpleados", new object[] { "delta" }, -1, out cuenta, ref ownerData)) + " ErrorCount " + cuenta);
            Console.WriteLine("AS_DataRequest: " + Texto(appServer.AS_DataRequest("dspEmpleados", new object[] { "dato" })));
            Console.WriteLine("AS_GetParams: " + Texto(appServer.AS_GetParams("dspCargos", ref ownerData)));
            Console.WriteLine("AS_RowRequest: " + Texto(appServer.AS_RowRequest("dspCargos", "fila", 1, ref ownerData)));
            Console.WriteLine("AS_GetProviderNames: " + Texto(appServer.AS_GetProviderNames()));
            // Refilled because AS_GetRecords can hand back another value in parametros (the tests
            // show an empty string).
            parametros = new object[] { "p1" };
            appServer.AS_Execute("dspCargos", "update cargos set activo = 1", ref parametros, ref ownerData);
            Console.WriteLine("AS_Execute: Params " + Texto(parametros));
            Console.WriteLine("Generic: " + perma.Generic(new object[] { "uno", "dos" }, out dataOut) + " " + Texto(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + perma.BuscarFechaServidor());
            perma.ActualizarSalidas("PROG01");
            Console.WriteLine("ActualizarSalidas: done");
            perma.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "params", "A", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
            Console.WriteLine("GenerarRMT: " + perma.GenerarRMT(new object[] { "rmt", 1, 2 }));
            perma.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: done");
            Console.WriteLine("EjecutarSQL: " + perma.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error) + " " + Texto(dataOut) + " " + error);
            // Last call before Dispose closes the channel; after that any member call fails with a
            // COMException.
            Console.WriteLine("Ejecutar: " + perma.Ejecutar(new object[] { "proceso", 3 }, out dataOut, out error) + " " + Texto(dataOut) + " " + error);
            ((IDisposable)kgnPerma).Dispose();
            Console.WriteLine("Dispose: done");
        }
    }
}
