// Stand-in for the Kactus application server (a whole ERP back end, not rebuilt here): it answers the
// WCF contract IKSoEfepoWCF over net.tcp on localhost so that KSoEfepoBD can run. Not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoEfepoBD.ServiceReference;

namespace KSoEfepoServer
{
    // Mono sends a thrown FaultException's message to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSoEfepoWCF
    {
        // Paquetes de datos por proveedor, para toda la vida del proceso.
        private static readonly Dictionary<string, object> paquetes = new Dictionary<string, object>();
        private bool logueado;

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKSoEfepoWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KSoEfepoWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("KSoEfepoServer escuchando en net.tcp://localhost:" + args[0] + "/KSoEfepoWCF (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        private static string Texto(object valor)
        {
            if (valor is byte[])
                return "byte[" + ((byte[])valor).Length + "]";
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            return Convert.ToString(valor);
        }

        private void Llamada(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (!logueado && operacion != "ProgramLogin")
                throw new FaultException("Sesión sin login: llame primero a ProgramLogin");
        }

        // 0 con los datos recibidos de vuelta, o 1 con el error cuando el primer dato está vacío.
        private static int Responder(object[] pDataIN, string error, out object[] pDataOUT, out string pStError)
        {
            bool vacio = string.IsNullOrEmpty(Convert.ToString(pDataIN[0]));
            pDataOUT = vacio ? null : pDataIN;
            pStError = vacio ? error : "";
            return vacio ? 1 : 0;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("ProgramLogin", (object)pDataIN);
            int resultado = Responder(pDataIN, "Usuario no informado", out pDataOUT, out pStError);
            logueado |= resultado == 0;
            return resultado;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (paquetes)
                paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object paquete;
            lock (paquetes)
                if (!paquetes.TryGetValue(ProviderName, out paquete))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
            RecsOut = 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (paquetes)
                return string.Join(",", paquetes.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = ProviderName + ": " + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)("programas/" + programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", (object)pDataIN);
            return Responder(pDataIN, "Sentencia SQL vacía", out pDataOUT, out pStError);
        }
    }
}
