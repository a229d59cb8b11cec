/*
 * Exposes a COM-visible class that forwards each COM call to a session-based WCF service channel
 * and converts most failures into COMException. Set_Appserver builds the channel from a host and
 * port, and ProgramLogin opens the session. Both remember their inputs so that InicializaServer
 * can rebuild the channel and log in again. Most AS_ methods and EjecutarSQL handle a
 * CommunicationException by reconnecting and retrying the call once. The other methods only
 * convert the error. Callers must run Set_Appserver and then ProgramLogin before any other method,
 * and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KSoEfepoBD
{
    /// <summary>
    /// Early-bound COM contract for the class. Registered clients bind to this Guid and to the
    /// member order, so changing either breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("E624C283-5DB9-4CE2-8FFD-E88930C09B77")]
    public interface IKSoEfepo
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// COM clients pass their arrays as object. Each implementation casts them to object[]
        /// because the service contract takes typed arrays.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The Guid and ProgId are how COM clients create this class. AutoDual also publishes a class
    /// interface whose layout follows the public members.
    /// </summary>
    [ComVisible(true)]
    [Guid("56F2AB7F-78CB-4C1B-A45F-D8AEF8884B59"),
    ProgId("KSoEfepoBD.KSoEfepo"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoEfepo : IKSoEfepo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy shared by every call and replaced on each Set_Appserver. While it is null, any
        /// forwarded call throws NullReferenceException, which the generic catch reports as a
        /// COMException naming that type.
        /// </summary>
        ServiceReference.IKSoEfepoWCF com;

        /// <summary>
        /// Last login input, kept so InicializaServer can replay the same login after the session
        /// drops. The two fields below receive that replay's output.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port kept for the same replay.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Inactivity text appended to the exception type name when a call fails for timeout or
        /// lost connection. It asks the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KSoEfepo()
        {
        }

        /// <summary>
        /// Reconnect sequence used inside catch blocks. It builds a new channel and then logs in
        /// with the stored input, because the service contract requires a session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Any nonzero login result aborts the recovery. For example, a login timeout returns
            // -1 and its message becomes this COMException.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Every call creates a fresh channel, and that is what makes a reconnect possible
            // after the old session fails.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKSoEfepoWCF>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vResult;
            try
            {
                vResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result goes back as DBNull.Value so the COM caller receives a Null
                // variant instead of nothing.
                if (vResult == null)
                    return DBNull.Value;
                return vResult;
            }
            catch (FaultException fault)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one. Otherwise server-side faults would trigger a reconnect and
                // retry.
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and one retry. The retry runs inside the catch block, so if it
                // fails again, that exception leaves this method without being converted.
                InicializaServer();
                vResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vResult == null)
                    return DBNull.Value;
                return vResult;
            }
            catch (TimeoutException toe)
            {
                // After a timeout the session is rebuilt but the updates are not resent, so the
                // caller sees a failure and must apply them again.
                InicializaServer();
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes COM inputs before the call. For example, DBNull Params becomes a
            // one-element array holding "", and a scalar 5 becomes { 5 }. An array passes through
            // unchanged.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] dataPar;
            if (Params is object[])
                dataPar = (object[])Params;
            else
            {
                dataPar = new Object[1];
                dataPar[0] = Params;
            }

            object vResult;
            try
            {
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataPar, ref OwnerData);
                // The caller's Params is always reset to "", so parameter values returned by the
                // service through dataPar are discarded.
                Params = "";
                return vResult;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataPar, ref OwnerData);
                Params = "";
                return vResult;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also reconnects and retries the read
                // once.
                InicializaServer();
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataPar, ref OwnerData);
                Params = "";
                return vResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataPar;
            // This cast runs before the try block, so a non-array, non-DBNull value throws
            // InvalidCastException to the caller without the COMException wrapping.
            if (!(Data is DBNull))
                dataPar = (object[])Data;
            else
            {
                dataPar = new Object[1];
                dataPar[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, dataPar);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on a rebuilt session. A second failure is not converted.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataPar);
            }
            catch (TimeoutException toe)
            {
                // A timeout is only reported, with no reconnect.
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry. The provider list is read-only, so repeating
                // the call is harmless.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Single reconnect and retry, with OwnerData passed again by reference.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Single reconnect and retry for the row request.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                // Execute never retries after a lost connection, so a command is not sent twice;
                // the error goes straight back to COM.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so later reconnects replay it even when
                // this login fails or returns nonzero.
                g_data_in = p_data_in;

                // A non-array input throws InvalidCastException here. The generic catch turns it
                // into a COMException carrying only the message.
                object[] dataIn = (object[])p_data_in;
                object[] dataOUT;

                int vResult = com.ProgramLogin(dataIn, out dataOUT, out p_txtError);
                p_data_out = dataOUT;

                return vResult;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException toe)
            {
                // A timeout is reported through the return value instead of an exception. The
                // output becomes a boxed 0 rather than an array, and the error text holds the
                // timeout message.
                p_data_out = 0;
                p_txtError = toe.Message;
                return -1;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel has to be aborted, because Close on a faulted WCF channel
                // throws. A healthy channel is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // DBNull input becomes a one-element array holding "" so the service always receives
            // an array. Any other non-array value fails the cast and throws before the try block.
            if (pDataIN is DBNull)
            {
                dataIn = new Object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;

            try
            {
                object[] dataOUT;

                int vResult = com.Generic(dataIn, out dataOUT);
                pDataOUT = dataOUT;

                return vResult;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic does not reconnect. A lost connection only produces the inactivity
                // message, so the caller must log in again.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server date and the methods below never reconnect. Every failure becomes a
                // COMException that joins the type name and the text with two spaces.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code unchanged. Any failure is converted only.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array input surfaces as a
                // COMException naming InvalidCastException.
                object[] dataIn = (object[])pArrPrograma;
                object[] dataOUT;

                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out dataOUT);

                pDataOUT = dataOUT;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast-inside-try rule, and the service's integer result is returned
                // unchanged.
                object[] dataIn = (object[])pDataIN;

                return com.GenerarRMT(dataIn);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Forwards the array with no reply. Any failure is converted only.
                object[] dataIn = (object[])pDataIN;

                com.AsignaEmpresa(dataIn);

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                object[] dataOUT;

                int vResult = com.EjecutarSQL(dataIn, out dataOUT, out pStError);
                pDataOUT = dataOUT;

                return vResult;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the session, then repeats the cast and the call once. Out parameters
                // are assigned again from the retry, and a failure there propagates unconverted.
                InicializaServer();

                object[] dataIn = (object[])pDataIN;
                object[] dataOUT;

                int vResult = com.EjecutarSQL(dataIn, out dataOUT, out pStError);
                pDataOUT = dataOUT;

                return vResult;
            }
            catch (TimeoutException toe)
            {
                // Reconnects for later calls but does not resend the SQL, so a statement whose
                // outcome is unknown is never run twice.
                InicializaServer();
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
