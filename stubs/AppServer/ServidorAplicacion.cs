// Stand-in for KSoResstBD's application server (the product's back end with its database, not rebuilt here).
// It serves the contract KSoResstBD.ServiceReference.IKSoResstWCF over net.tcp, one instance a session, and
// answers every call from the arguments it received: each call is written to the console and kept in Llamadas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using KSoResstBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKSoResstWCF
    {
        public static readonly List<string> Llamadas = new List<string>();
        string usuario;

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKSoResstWCF), new NetTcpBinding(SecurityMode.None),
                                    "net.tcp://localhost:" + puerto + "/IKSoResstWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicacion escuchando en net.tcp://localhost:" + args[0] + "/IKSoResstWCF; Enter termina");
            Console.ReadLine();
            host.Close();
        }

        static string Texto(object valor)
        {
            if (valor is Array)
                return "[" + string.Join(", ", ((Array)valor).Cast<object>().Select(Texto)) + "]";
            return valor == null ? "null" : Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        string Registrar(string operacion, params object[] argumentos)
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha iniciado con ProgramLogin");
            string linea = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            Console.WriteLine(linea);
            lock (Llamadas)
                Llamadas.Add(linea);
            return linea;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string usuarioIN = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(usuarioIN) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string linea = Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            OwnerData = usuario;
            return linea;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Registrar("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Registrar("AS_GetProviderNames");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Registrar("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Registrar("Generic", (object)pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Registrar("EjecutarSQL", (object)pDataIN) };
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "El comando SQL esta vacio";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }
}
