/*
 * Makes a WCF service client usable from COM callers. Each public method passes its arguments to
 * the channel held in com. On the way it turns COM values such as DBNull or single values into the
 * object arrays the contract takes, and it turns WCF faults and other errors into COMExceptions.
 * Set_Appserver must run first to build the channel, and ProgramLogin next; both store values that
 * InicializaServer replays to rebuild the channel and log in again. After a
 * CommunicationException, the AS_ data methods except AS_Execute, and also EjecutarSQL, repeat
 * their call once on the new channel, and AS_GetRecords does the same after a timeout.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using KactusDiscovery;

namespace KEd3rcopBD
{
    [Guid("8CE53570-24E0-4467-928B-BCC3A225CB7A")]
    [ComVisible(true)]
    public interface IKEd3rcop 
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// COM-creatable client, found through its ProgId. Every member except the constructor and
    /// Dispose needs com, so Set_Appserver has to run before any call.
    /// </summary>
    [Guid("8FE80612-F97D-48C8-884C-C8062728AD23")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KEd3rcopBD.KEd3rcop")]
    public class KEd3rcop : IKEd3rcop, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before then fails with
        /// NullReferenceException, which the general catch clauses rethrow as a COMException.
        /// </summary>
        private ServiceReference.IKEd3rcopWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so that InicializaServer can log in
        /// again with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Filled only by the replayed login in InicializaServer; nothing in this class reads it
        /// afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        
        /// <summary>
        /// Sends a delta to the service. A null result is returned as DBNull.Value, which COM
        /// interop hands to the caller as a null variant instead of an empty object reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if ( ret == null)
                {
                    return (System.DBNull.Value);
                }
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel and logs in, then sends the same delta once more. An
                // exception from the repeated call reaches the caller unwrapped, because sibling
                // catch clauses don't cover code inside this catch block.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return (System.DBNull.Value);
                }
                return ret;
            }
            catch (System.TimeoutException e)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                // Example: calling before Set_Appserver gives the text
                // "System.NullReferenceException" followed directly by the exception's message,
                // with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments before the call. A null CommandText is sent as "". DBNull
        /// Params becomes {""}, an object array is passed through as it is, and any other value,
        /// say 5, is wrapped as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // Setting "" here is what makes a DBNull Params reach the service as a one-element
                // array holding an empty string.
                Params = "";
            }
            object[] myparams;
            if ((Params is Object[]) && (!(Params is DBNull)) )
            {
                myparams = (Object[])Params;
            }
            else
            {
                myparams = new Object[1];
                myparams[0] = Params;
            }
            try
            {              
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myparams, ref OwnerData);
                // After a successful call the caller receives "" in Params; the array the service
                // returns through myparams is not passed back.
                Params = "";
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myparams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.TimeoutException)
            {
                // This is the only wrapper that also repeats its call after a timeout, again on a
                // new channel with a new login.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myparams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object array; DBNull is sent as {""}. The cast runs before the
        /// try block, so a cast failure reaches the caller as an InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data )
        {
            object[] mydata;
            if (!(Data is DBNull))
            {
                mydata = (Object[])Data;
            }
            else
            {
               mydata = new Object[1];
               mydata[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, mydata);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, mydata);
            }
            catch (System.TimeoutException e)
            {
                // The exception's type name is joined directly to the inactivity text in Message,
                // with no space and without the exception's own message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_DataRequest: faults pass on their message, and a communication
        /// failure leads to one repeat after a new login.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed through by reference, so whatever the service returns in it reaches
        /// the COM caller, including on the repeated call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {   
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row is forwarded unchanged, without the DBNull or array conversion that the other AS_
        /// methods apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is not repeated; it surfaces
        /// as a COMException carrying only the exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);      
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// User-facing text saying the inactivity time was exceeded and asking the user to log in
        /// again. It is used for timeouts everywhere and, from Generic onward, for communication
        /// failures too.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Leaves every field null, so creating the object alone opens no connection.
        /// </summary>
        public KEd3rcop()
        {

        }

        /// <summary>
        /// Needs Set_Appserver and then ProgramLogin to have run before, since it replays the
        /// server, port and login input that those calls stored.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A return of 1 from the service login is treated as failure and surfaced with the
            // service's error text. A communication or timeout failure inside ProgramLogin returns
            // 1 too, with the exception's text, so no retry proceeds without a successful login.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            } 
        }

        public void Set_Appserver(String valueA, String valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;
            // Aborts the previous channel, which a retry finds broken, and replaces it; after this,
            // every wrapper method talks to the new endpoint.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // A new channel under this session-required contract starts a fresh session, which is
            // why InicializaServer logs in again right after this call.
            com = new ServiceWrapper<ServiceReference.IKEd3rcopWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted channel is aborted, because closing a faulted WCF channel throws; any other
        /// channel is closed gracefully. com keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

        /// <summary>
        /// g_data_in is stored before the service call, so even a login that fails is what
        /// InicializaServer will replay later. p_data_in must be an object array; a cast failure
        /// falls to the general catch, whose COMException carries only the message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] myD_out;
                int ret = com.ProgramLogin((object[])p_data_in, out myD_out, out p_txtError);
                p_data_out = myD_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Connection loss and timeout are reported through the return value and out
                // parameters instead of a COM error: as a failed login, which InicializaServer's
                // check against 1 throws for.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                // On failure p_data_out holds a boxed 0, not an array, so callers must check the
                // return value before reading it.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as {""}, and any other value must be an object array.
        /// Communication failures and timeouts are not repeated; both report the type name followed
        /// by the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] myD; 
            if (pDataIN is DBNull)
            {
                myD = new Object[1];
                myD[0] = "";
            }
            else
            {
                myD = (object[])pDataIN;
            }
            try
            {
                
                object[] myD_out;
                int ret = com.Generic(myD, out myD_out);
                pDataOUT = myD_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// From here on the error texts put two spaces between the type name and the message. None
        /// of these methods repeat a failed call.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Forwards the program code unchanged; there is no result to convert.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast inside the try block, so a non-array gives a COMException reading
        /// "System.InvalidCastException", two spaces, then the exception's message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] myD_out;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out myD_out);
                pDataOUT = myD_out;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer as it is; pDataIN must be an object array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// pDataIN must be an object array; the call returns nothing, so only failures reach the
        /// caller.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Only a communication failure is repeated; faults, timeouts and other errors are rethrown
        /// as COMExceptions.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] myD_out;            
            int ret;

            // The retry casts pDataIN again and overwrites pStError and pDataOUT.
            try
            {
                ret = com.EjecutarSQL((object[])pDataIN, out myD_out, out pStError);
                pDataOUT = myD_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If InicializaServer's login fails it throws a COMException, and the statement is
                // not sent a second time.
                InicializaServer();
                ret = com.EjecutarSQL((object[])pDataIN, out myD_out, out pStError);
                pDataOUT = myD_out;
                return ret;
            }
            catch (System.TimeoutException e)
            {
                // The server may have run the statement already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
