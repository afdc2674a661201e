// Plain stand-in for the application server, which can't be had here. It serves the contract
// ServiceReference.IKNmZalberexWCF over net.tcp without security and keeps everything in memory:
// the users given at start and one store of providers, each a list of text rows. EjecutarSQL keeps
// each statement it runs in the provider SQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmZalberexBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKNmZalberexWCF
    {
        private static IDictionary<string, string> usuarios;
        private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();

        private string usuario;
        private object empresa;

        /// <summary>
        /// Opens the host at net.tcp://localhost:puerto/IKNmZalberexWCF for the given user and
        /// password pairs. The store of providers is kept across hosts of the same process.
        /// </summary>
        public static ServiceHost Iniciar(int puerto, IDictionary<string, string> pUsuarios)
        {
            usuarios = pUsuarios;
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKNmZalberexWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/" + typeof(IKNmZalberexWCF).Name);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]), args.Skip(1).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(a => a[0], a => a[1]));
            Console.WriteLine("Servidor en el puerto " + args[0] + ". Enter para terminar.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        private void Validar()
        {
            if (usuario == null)
                throw new FaultException("Debe iniciar sesión");
        }

        /// <summary>
        /// Runs accion on the provider's rows under the store's lock; crear adds a missing provider.
        /// </summary>
        private T Proveedor<T>(string nombre, bool crear, Func<List<string>, T> accion)
        {
            Validar();
            lock (proveedores)
            {
                List<string> filas;
                if (!proveedores.TryGetValue(nombre, out filas))
                {
                    if (!crear)
                        throw new FaultException("Proveedor desconocido: " + nombre);
                    proveedores[nombre] = filas = new List<string>();
                }
                return accion(filas);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[] lineas = ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Proveedor(ProviderName, true, filas => { filas.AddRange(lineas); return 0; });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<string> encontradas = Proveedor(ProviderName, false, filas => filas.Where(f => f.Contains(CommandText ?? "")).ToList());
            if (Count >= 0)
                encontradas = encontradas.Take(Count).ToList();
            RecsOut = encontradas.Count;
            return string.Join("\n", encontradas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Proveedor(ProviderName, false, filas => string.Join("|", Data));
        }

        public object AS_GetProviderNames()
        {
            Validar();
            lock (proveedores)
                return string.Join("\n", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Proveedor(ProviderName, false, filas => filas.Count);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Proveedor(ProviderName, false, filas => filas[Convert.ToInt32(Row)]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName, false, filas => filas.RemoveAll(f => f.Contains(CommandText ?? "")));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (usuarios.TryGetValue((string)pDataIN[0], out clave) && clave == (string)pDataIN[1])
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Proveedor("SALIDAS", true, filas => { filas.Add(usuario + "|" + pStCodProg); return 0; });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(Environment.CurrentDirectory, p + ".exe")
                + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Proveedor("RMT", true, filas => { filas.Add(string.Join("|", pDataIN)); return 0; });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Proveedor("SQL", true, filas => { filas.Add(Convert.ToString(pDataIN[0])); return 0; });
            pDataOUT = new object[] { pDataIN[0], pDataIN.Length - 1 };
            pStError = "";
            return 0;
        }
    }
}
