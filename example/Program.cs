// Hace la parte del cliente Delphi: KSoEfepo como IKSoEfepo y como IAppServer de MIDAS.
// Uso: Example.exe HOST PUERTO USUARIO
using System;
using KSoEfepoBD;

class Program
{
    /// <summary>
    /// Expects host, port and user name in args[0..2], and returns 1 when the login is rejected.
    /// </summary>
    static int Main(string[] args)
    {
        KSoEfepo server = new KSoEfepo();
        // Host and port go in before any other call, as the tests also do.
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // The password is fixed; with Servidor only an empty user name gets a nonzero result, with
        // error "Usuario no informado".
        if (server.ProgramLogin(new object[] { args[2], "clave" }, out dataOut, out error) != 0)
        {
            Console.WriteLine("Login rechazado: " + error);
            return 1;
        }
        Console.WriteLine("Login aceptado");
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        server.AsignaEmpresa(new object[] { "01" });
        Console.WriteLine("AsignaEmpresa: 01");

        // The same ownerData goes by ref through every provider call, so what AS_Execute writes
        // into it can be printed at the end.
        object ownerData = "";
        int errorCount, recsOut;
        // Servidor keeps these four bytes as the "Clientes" package and reports 0 errors.
        object result = server.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3, 4 }, -1, out errorCount, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: " + result + ", errores " + errorCount);
        object parametros = DBNull.Value;
        // This must follow AS_ApplyUpdates: Servidor faults on a provider with no stored package,
        // and the byte[] cast needs the 4 stored bytes back (1 record).
        result = server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parametros, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + ((byte[])result).Length + " bytes, " + recsOut + " registros");
        Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
        Console.WriteLine("AS_GetParams: " + server.AS_GetParams("Clientes", ref ownerData));
        Console.WriteLine("AS_RowRequest: " + server.AS_RowRequest("Clientes", "fila 1", 0, ref ownerData));
        Console.WriteLine("AS_DataRequest: " + server.AS_DataRequest("Clientes", new object[] { "dato" }));
        // Reset because AS_GetRecords passes it by ref.
        parametros = "";
        // Servidor sets ownerData to "Clientes: REFRESH".
        server.AS_Execute("Clientes", "REFRESH", ref parametros, ref ownerData);
        Console.WriteLine("AS_Execute: " + ownerData);

        Console.WriteLine("Generic: " + server.Generic(new object[] { "a", "b" }, out dataOut));
        // Servidor maps each name to "programas/<name>.exe".
        server.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "U", args[2], out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + ((object[])dataOut)[0]);
        server.ActualizarSalidas("NOM001");
        Console.WriteLine("ActualizarSalidas: NOM001");
        Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "2026", "12" }));
        Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + " " + error);
        // The tests expect calls after Dispose to throw COMException.
        server.Dispose();
        return 0;
    }
}
