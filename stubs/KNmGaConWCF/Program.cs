// Stand-in for the Kactus application server, which cannot be had here: a plain ServiceHost of
// IKNmGaConWCF over net.tcp, one instance per session, answering from what the session received.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using KNmGaConBD.ServiceReference;

namespace KNmGaConWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKNmGaConWCF
    {
        public static readonly ConcurrentDictionary<string, object> Proveedores = new ConcurrentDictionary<string, object>();
        public static string UltimaSalida;

        private string usuario;
        private object empresa;

        private void ValidaSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("No hay un usuario autenticado en la sesión");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidaSesion();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidaSesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidaSesion();
            string sentencia = pDataIN[0] as string;
            if (string.IsNullOrEmpty(sentencia))
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { empresa, sentencia };
            pStError = "";
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidaSesion();
            UltimaSalida = pStCodProg;
            Console.WriteLine("Salida de " + pStCodProg + " (" + usuario + ")");
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidaSesion();
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidaSesion();
            Proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidaSesion();
            object datos;
            Proveedores.TryGetValue(ProviderName, out datos);
            RecsOut = datos == null ? 0 : 1;
            // OwnerData vuelve con el comando y los parámetros tal como llegaron
            OwnerData = CommandText.Trim() + "(" + string.Join(",", Params) + ")";
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidaSesion();
            return ProviderName + ":" + string.Join(",", Data.Select(d => d.ToString()));
        }

        public object AS_GetProviderNames()
        {
            ValidaSesion();
            return string.Join(";", Proveedores.Where(p => p.Value != null).Select(p => p.Key).OrderBy(n => n));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidaSesion();
            return ProviderName + ":" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidaSesion();
            return ProviderName + ":" + Row + ":" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidaSesion();
            Proveedores[ProviderName] = CommandText;
        }
    }

    public static class Program
    {
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicaciones));
            host.AddServiceEndpoint(typeof(IKNmGaConWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/IKNmGaConWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Abrir(puerto);
            Console.WriteLine("KNmGaConWCF escuchando en net.tcp://127.0.0.1:" + puerto + "/IKNmGaConWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
