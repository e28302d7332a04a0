// Plain stand-in of the WCF app server that KGnPerma talks to: it answers each call from its own arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KGnPermaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KGnPermaWCF : IKGnPermaWCF
    {
        private string usuario;
        private readonly List<string> proveedores = new List<string>();

        /// <summary>
        /// Writes the call's log line and refuses it while the session is not logged in.
        /// </summary>
        private void Registrar(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (usuario == null)
            {
                throw new FaultException("Sesión sin ingreso: llame primero a ProgramLogin");
            }
        }

        private static string Texto(object valor)
        {
            object[] lista = valor as object[];
            return lista != null ? "{" + string.Join(", ", lista.Select(Texto)) + "}" : valor == null ? "null" : valor.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string v_usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(v_usuario))
            {
                pDataOUT = null;
                pStError = "Usuario vacío: no se pudo ingresar";
                return 1;
            }
            usuario = v_usuario;
            pDataOUT = new object[] { "Bienvenido " + usuario }.Concat(pDataIN.Skip(1)).ToArray();
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            proveedores.Add(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            proveedores.Add(ProviderName);
            RecsOut = Count;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            proveedores.Add(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return string.Join(",", proveedores.Distinct());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            proveedores.Add(ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            proveedores.Add(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            proveedores.Add(ProviderName);
            Params = new object[] { CommandText, Params };
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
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
            Registrar("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int Ejecutar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Registrar("Ejecutar", (object)pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Hosts the stand-in at net.tcp://localhost:{port}/IKGnPermaWCF.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KGnPermaWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKGnPermaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKGnPermaWCF");
            KnownTypesSerializerBehavior.AddTo(endpoint);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("App server stand-in listening on port " + args[0] + "; Enter stops it.");
            Console.ReadLine();
            host.Close();
        }
    }
}
