using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmZalberexBD.Tests
{
    /// <summary>
    /// Drives KNmZalberex as the COM caller does, against the stand-in server hosted in-process on
    /// a free loopback port.
    /// </summary>
    public class KNmZalberexTests : IDisposable
    {
        /// <summary>
        /// The tests match only the end of this message with EndsWith, because what comes before it
        /// may vary.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmZalberex kn = new KNmZalberex();

        public KNmZalberexTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped before the server
            // binds to that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorAplicacion.Iniciar(puerto, Usuarios("secreto"));
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open sessions to finish.
            host.Abort();
        }

        private static Dictionary<string, string> Usuarios(string clave)
        {
            return new Dictionary<string, string> { { "juan", clave } };
        }

        private int Ingresar(string clave, out object salida, out string error)
        {
            // The server is set before every login, so a login after a restart or a timeout uses
            // the same port again.
            kn.Set_Appserver("localhost", puerto.ToString());
            return kn.ProgramLogin(new object[] { "juan", clave }, out salida, out error);
        }

        private void Ingresar()
        {
            object salida;
            string error;
            Assert.Equal(0, Ingresar("secreto", out salida, out error));
        }

        /// <summary>
        /// Closes the host and opens a new one on the same port, so the class's channel is lost.
        /// </summary>
        private void Reiniciar(string clave)
        {
            host.Close();
            host = ServidorAplicacion.Iniciar(puerto, Usuarios(clave));
        }

        /// <summary>
        /// Cuts the timeout of the class's current channel to one second.
        /// </summary>
        private void AgotarTiempo()
        {
            ((IContextChannel)typeof(KNmZalberex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(kn)).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void LlamadaAntesDeSetAppserverLanzaCOMException()
        {
            // No server has been set yet, so the call fails as a COMException.
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginAceptaLaClaveYRechazaOtra()
        {
            object salida;
            string error;
            Assert.Equal(0, Ingresar("secreto", out salida, out error));
            Assert.Equal(new object[] { "juan" }, salida);
            Assert.Equal(1, Ingresar("mala", out salida, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void LlamadasDeProveedor()
        {
            Ingresar();
            object owner = null, param = DBNull.Value;
            int cuenta;
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("EMPLEADOS", "ana;1\nbeto;2\ncarla;3", -1, out cuenta, ref owner));
            // A null CommandText matches every row, and Count -1 takes all of them. param comes
            // back as "".
            Assert.Equal("ana;1\nbeto;2\ncarla;3", kn.AS_GetRecords("EMPLEADOS", -1, out cuenta, 0, null, ref param, ref owner));
            Assert.Equal(3, cuenta);
            Assert.Equal("", param);
            param = new object[] { "x" };
            // Count 1 keeps only "ana;1". Even an array sent in param comes back as "".
            Assert.Equal("ana;1", kn.AS_GetRecords("EMPLEADOS", 1, out cuenta, 0, "", ref param, ref owner));
            Assert.Equal("", param);
            Assert.Contains("EMPLEADOS", ((string)kn.AS_GetProviderNames()).Split('\n'));
            Assert.Equal(3, kn.AS_GetParams("EMPLEADOS", ref owner));
            // Rows are zero-based, so row 1 is "beto;2".
            Assert.Equal("beto;2", kn.AS_RowRequest("EMPLEADOS", 1, 0, ref owner));
            Assert.Equal("a|b", kn.AS_DataRequest("EMPLEADOS", new object[] { "a", "b" }));
            // DBNull as Data gives "".
            Assert.Equal("", kn.AS_DataRequest("EMPLEADOS", DBNull.Value));
            // Removes every row containing "beto", which leaves two rows.
            kn.AS_Execute("EMPLEADOS", "beto", ref param, ref owner);
            Assert.Equal("ana;1\ncarla;3", kn.AS_GetRecords("EMPLEADOS", -1, out cuenta, 0, "", ref param, ref owner));
        }

        [Fact]
        public void FallaDelServidorLlegaComoCOMExceptionConSuMensaje()
        {
            Ingresar();
            object owner = null, param = null;
            COMException lExce = Assert.Throws<COMException>(() => kn.AS_Execute("NADA", "", ref param, ref owner));
            // The message of the server's FaultException reaches the caller as the COMException
            // message.
            Assert.Equal("Proveedor desconocido: NADA", lExce.Message);
        }

        [Fact]
        public void AsignaEmpresaYGeneric()
        {
            object salida;
            Ingresar();
            kn.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(2, kn.Generic(new object[] { "a", "b" }, out salida));
            Assert.Equal(new object[] { "juan", "EMP01", "a", "b" }, salida);
            // DBNull as input arrives as a single empty item, so the count is 1 and the output
            // ends with "".
            Assert.Equal(1, kn.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "juan", "EMP01", "" }, salida);
        }

        [Fact]
        public void SalidasRmtRutasSqlYFecha()
        {
            object salida, owner = null, param = DBNull.Value;
            string error;
            int cuenta;
            Ingresar();
            kn.ActualizarSalidas("NOM001");
            // ActualizarSalidas stored the row "juan|NOM001" under SALIDAS, and the filter
            // "NOM001" finds it.
            Assert.Equal("juan|NOM001", kn.AS_GetRecords("SALIDAS", -1, out cuenta, 0, "NOM001", ref param, ref owner));
            Assert.Equal(3, kn.GenerarRMT(new object[] { "1", "2", "3" }));
            kn.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-v", "A", "juan", out salida);
            Assert.Equal(new object[] { System.IO.Path.Combine(Environment.CurrentDirectory, "nomina.exe") + " -v" }, salida);
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1", 5 }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1", 1 }, salida);
            // A tolerance of one minute allows for the time taken between the server and the test.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ConexionPerdidaReconectaOInformaSegunLaLlamada()
        {
            object salida, owner = null, param = DBNull.Value;
            int cuenta;
            Ingresar();
            kn.AS_ApplyUpdates("CARGOS", "jefe", -1, out cuenta, ref owner);
            Reiniciar("secreto");
            Assert.Equal("jefe", kn.AS_GetRecords("CARGOS", -1, out cuenta, 0, "", ref param, ref owner));
            Reiniciar("nueva");
            Assert.Equal("Usuario o clave no válidos",
                Assert.Throws<COMException>(() => kn.AS_GetRecords("CARGOS", -1, out cuenta, 0, "", ref param, ref owner)).Message);
            Reiniciar("nueva");
            Assert.EndsWith(Inactividad,
                Assert.Throws<COMException>(() => kn.Generic(new object[] { "a" }, out salida)).Message);
        }

        [Fact]
        public void TiempoAgotadoEnCambiosOSQLSeInformaSinRepetir()
        {
            object salida, owner = null, param = DBNull.Value;
            string error;
            int cuenta;
            // Locking this static store from the test blocks every server call that waits in
            // Proveedor.
            object proveedores = typeof(ServidorAplicacion).GetField("proveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Ingresar();
            // Holding the stand-in's store makes the server take each call and finish it only
            // after the client has timed out.
            lock (proveedores)
            {
                AgotarTiempo();
                Assert.EndsWith(Inactividad, Assert.Throws<COMException>(
                    () => kn.AS_ApplyUpdates("BONOS", "uno", -1, out cuenta, ref owner)).Message);
                // The next call needs a new login, and AgotarTiempo must then be applied to the
                // new channel.
                Ingresar();
                AgotarTiempo();
                Assert.EndsWith(Inactividad, Assert.Throws<COMException>(
                    () => kn.EjecutarSQL(new object[] { "UPDATE BONOS SET monto = 2" }, out salida, out error)).Message);
                Ingresar();
            }
            // Once the lock is released, the held calls finish, and each row appears exactly once,
            // which shows neither call was repeated.
            Assert.Equal("uno", kn.AS_GetRecords("BONOS", -1, out cuenta, 0, "", ref param, ref owner));
            Assert.Equal("UPDATE BONOS SET monto = 2", kn.AS_GetRecords("SQL", -1, out cuenta, 0, "BONOS", ref param, ref owner));
        }

        [Fact]
        public void LlamadaDespuesDeDisposeLanzaCOMException()
        {
            Ingresar();
            kn.Dispose();
            // Once disposed, any call fails as a COMException.
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }
    }
}
