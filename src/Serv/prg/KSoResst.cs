/*
 * Exposes a COM-visible object that relays each call from a COM client to a WCF service, over a
 * channel that ServiceWrapper builds from a host and port. Set_Appserver must run first to create
 * that channel, and ProgramLogin then records its input so that InicializaServer can rebuild the
 * channel and log in again with the same data. Object arguments from COM are shaped into the
 * object[] parameters the WCF contract expects, and service errors are turned into COMException.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL rebuild and retry once after a communication
 * failure or a timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest retry
 * only after a communication failure, and the remaining methods never retry.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;


namespace KSoResstBD
{

    #region INTERFAZ KSoResst
    //INTERFAZ DE LA CLASE
    [ComVisible(true), Guid("18364DB7-049A-4E23-95A1-FDB763D2FCC7")]
    public interface IKSoResst
    {
        /// <summary>
        /// Must be called before any other member, because every call goes through the channel it
        /// creates; until then the channel field is null, and calls made earlier fail.
        /// </summary>
        void Set_Appserver(string host, string puerto);
        /// <summary>
        /// Parameters are typed Object so COM clients can pass variants; the implementation casts
        /// p_data_in to an object array before sending it.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams,
                                       String pStTipUsua, String pStCodUsua,
                                       out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
    #endregion

    /// <summary>
    /// AutoDual exposes the class interface to COM clients for both early and late binding, and the
    /// ProgId is the name they use to create the object. The AS_ members of Midas.IAppServer are
    /// relayed to the matching service operations.
    /// </summary>
    [ComVisible(true), Guid("8293016D-ECF1-43B0-B6F1-B272DB905D3D"), ProgIdAttribute("KSoResstBD.KSoResst"),
    ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    public class KSoResst : IKSoResst, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. Each Set_Appserver call replaces it, and Dispose closes or
        /// aborts it.
        /// </summary>
        ServiceReference.IKSoResstWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer when the channel is
        /// rebuilt.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These two fields receive the outputs of that replayed login. Only g_Txterror is read, as
        /// the message of the COMException thrown when the login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        String g_host;
        String g_puerto;
        public KSoResst()
        { }

        /// <summary>
        /// Appended to the exception's type name, in place of the exception's own message, in the
        /// COMException raised on a timeout and, in several methods, on a communication failure.
        /// </summary>
        private readonly String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Called from the catch blocks that retry. It rebuilds the channel and logs in again,
        /// using whatever host, port and login input were last stored.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_puerto);
            // A result of 1 counts as a failed login. ProgramLogin returns 0 instead of throwing
            // on a communication failure or timeout, so such a failure here does not stop the
            // caller's retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string puerto)
        {
            // Host and port are stored before the channel is built, so InicializaServer can
            // rebuild the channel later from the same values.
            g_host = host;
            g_puerto = puerto;
            ServiceWrapper<ServiceReference.IKSoResstWCF> wrapper = new ServiceWrapper<ServiceReference.IKSoResstWCF>(host, puerto);
            com = wrapper.Channel;

        }

        #region INTERFACE IAppServer

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Object Datos;
            try
            {
                // A null result is mapped to DBNull.Value, so the COM caller receives a Null
                // variant instead of nothing.
                Datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Datos == null)
                    return System.DBNull.Value;
                else
                    return Datos;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must come
                // first. Otherwise a fault reported by the service would be retried instead of
                // passed on with the service's own message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once. The repeat sits
                // outside the try, so an exception from it reaches the caller as is.
                InicializaServer();
                Datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Datos == null)
                    return System.DBNull.Value;
                else
                    return Datos;
            }
            catch (TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch to get the same rebuild-and-retry.
                InicializaServer();
                Datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Datos == null)
                    return System.DBNull.Value;
                else
                    return Datos;
            }
            catch (Exception e)
            {
                // Any other error becomes a COMException whose message is the exception's full
                // type name directly followed by its message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Object[] misParams;
            Object Datos;
            if (CommandText == null)
                CommandText = "";
            // The contract takes Params as object[], so it is normalised. DBNull becomes an empty
            // string and is then wrapped, giving [""]. An object[] is sent as is, and any other
            // value is wrapped too, so Params = 5 is sent as [5].
            if (Params is System.DBNull)
                Params = "";
            if ((Params is object[]) && (!(Params is System.DBNull)))
                misParams = (Object[])Params;
            else
            {
                misParams = new object[1];
                misParams[0] = Params;
            }
            try
            {
                Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref misParams, ref OwnerData);

                // Whatever the service hands back through misParams is dropped, and the caller's
                // Params always comes back as an empty string.
                Params = String.Empty;

                return Datos;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same retry as AS_ApplyUpdates, reusing the already normalised misParams and
                // command text.
                Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref misParams, ref OwnerData);
                Params = String.Empty;
                return Datos;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref misParams, ref OwnerData);
                Params = String.Empty;
                return Datos;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, object Data)
        {
            Object[] myData;

            // DBNull is replaced by [""]. The cast of any other value runs before the try, so a
            // value that is not an object[] throws InvalidCastException straight to the caller,
            // without conversion.
            if (!(Data is System.DBNull))
                myData = (Object[])Data;
            else
            {
                myData = new object[1];
                myData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, myData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here. A timeout is reported with the
                // Message text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, myData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_DataRequest: one rebuild-and-retry after a communication
        /// failure, and a timeout reported with the Message text.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so the caller receives whatever value the
                // service returns in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are forwarded unchanged. Errors are handled as in AS_GetParams.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never retries.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure ends in a COMException carrying the original exception
                // message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region PROPIA
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so InicializaServer can repeat the login
                // even when this call fails.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // A p_data_in that is not an object array makes this cast throw inside the try,
                // and the last catch turns that into a COMException with the bare message.
                int iRet = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return iRet;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure does not throw. p_data_out becomes a boxed 0, the error
                // text comes back in p_txtError and the result is 0, which InicializaServer does
                // not treat as a failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                // A timeout is handled the same way as a communication failure: boxed 0 out, error
                // text out, result 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] data;
            // DBNull is sent as [""]. Any other value is cast before the try, so a non-array
            // throws InvalidCastException directly to the caller.
            if (pDataIN is System.DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
                data = (object[])pDataIN;
            try
            {
                object[] pDataOUT2;
                int iRet = com.Generic(data, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return iRet;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // There is no retry here. Communication failures and timeouts both report the
                // exception type name followed by the Message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime. From here on, the COMException messages put two spaces
        /// between the type name and the text, and no method retries.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection and a timeout give the same message, so the COM caller cannot
                // tell them apart.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program code is forwarded unchanged and nothing is returned. Errors are mapped as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams,
                                       String pStTipUsua, String pStCodUsua,
                                       out Object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                // pArrPrograma must be an object array. The cast is inside the try, so any other
                // value ends in a COMException through the last catch.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                // The service's object[] result is handed back as a plain Object for the COM
                // caller.
                pDataOUT = pDataOUT2;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // Returns the service's integer result unchanged. The cast of pDataIN is inside
                // the try, so a non-array input becomes a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Sends pDataIN as an object array and returns nothing. Errors are mapped the same
                // way as in GenerarRMT.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                // pStError is an out parameter, so the service's error text reaches the caller on
                // success and on the retried paths.
                int iRet = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iRet;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Like AS_ApplyUpdates, a communication failure rebuilds the channel, logs in
                // again and sends the SQL once more. An exception from this repeat is outside the
                // try and reaches the caller unconverted.
                InicializaServer();
                object[] pDataOUT2;
                int iRet = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iRet;
            }
            catch (TimeoutException)
            {
                // A timeout takes the same rebuild-and-retry path as a communication failure.
                InicializaServer();
                object[] pDataOUT2;
                int iRet = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iRet;
            }
            catch (Exception e)
            {
                // Other errors, including a failed cast of pDataIN, become a COMException carrying
                // the type name and message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // The channel exists only after Set_Appserver has run, so Dispose does nothing before
            // that.
            if (com != null)
            {
                // The channel is cast to IClientChannel to read its state. A faulted WCF channel
                // must be aborted, because Close on it throws; a channel in any other state is
                // closed so it can shut down gracefully.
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
    }
}
