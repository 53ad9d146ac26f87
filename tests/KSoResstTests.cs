/*
 * Runs KSoResst against the ServidorAplicacion test server over net.tcp on localhost and checks
 * what each call sends and gets back. Servidor starts one host on a free port and is shared by the
 * tests of KSoResstTests as a class fixture. Those tests open their sessions through Conectar, and
 * the test class's Dispose closes them after each test so sessions do not pile up on the host. The
 * server echoes most calls as a text line built from their arguments, so most asserts compare that
 * line, while Llamadas reads the server's static log for calls that return nothing.
 * SesionPerdidaTests builds its own Servidor so that restarting its host does not disturb the
 * shared one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using AppServer;
using KSoResstBD;
using Xunit;

//EL System.Configuration DE MONO FALLA SI SE CREAN A LA VEZ HOSTS Y CANALES EN VARIOS HILOS
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    //SERVIDOR DE APLICACION DE PRUEBA EN UN PUERTO LIBRE DE localhost
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Chosen once in the constructor and reused by Reiniciar, so clients keep the same address
        /// across restarts.
        /// </summary>
        public readonly int Puerto;
        /// <summary>
        /// Replaced by Reiniciar; Dispose closes whichever host is current.
        /// </summary>
        public ServiceHost Host;
        //EL SERVICEHOST DE MONO ATIENDE A LO MAS 10 SESIONES A LA VEZ: LA SIGUIENTE ESPERA SIN FIN
        readonly List<KSoResst> sesiones = new List<KSoResst>();

        /// <summary>
        /// Binding a listener to port 0 lets the operating system pick a free loopback port; the
        /// port is read and released before the ServiceHost opens on it.
        /// </summary>
        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Host = ServidorAplicacion.Iniciar(Puerto);
        }

        /// <summary>
        /// Logs in with the password "clave"; ProgramLogin must return 0 and echo the user back as
        /// a one-element array. The session is kept so that CerrarSesiones can dispose it.
        /// </summary>
        public KSoResst Conectar(string usuario)
        {
            KSoResst ksoresst = new KSoResst();
            ksoresst.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, ksoresst.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error));
            Assert.Equal(new object[] { usuario }, datos);
            sesiones.Add(ksoresst);
            return ksoresst;
        }

        /// <summary>
        /// Closing and reopening the host on the same port drops every server-side session while
        /// clients still hold their old channels.
        /// </summary>
        public void Reiniciar()
        {
            Host.Close();
            Host = ServidorAplicacion.Iniciar(Puerto);
        }

        /// <summary>
        /// Clearing after disposing keeps a session from being disposed a second time after a later
        /// test.
        /// </summary>
        public void CerrarSesiones()
        {
            sesiones.ForEach(sesion => sesion.Dispose());
            sesiones.Clear();
        }

        /// <summary>
        /// Takes the same lock that Registrar takes to append, so the copy is never made while a
        /// service thread is adding a line. The log is static and keeps the calls of every test run
        /// in the process, which is why tests use Assert.Contains on it.
        /// </summary>
        public static string[] Llamadas()
        {
            lock (ServidorAplicacion.Llamadas)
                return ServidorAplicacion.Llamadas.ToArray();
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// xUnit builds one Servidor for all tests of this class and a new instance of the class for
    /// each test, so Dispose below runs after every test.
    /// </summary>
    public class KSoResstTests : IClassFixture<Servidor>, IDisposable
    {
        readonly Servidor servidor;

        public KSoResstTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        public void Dispose()
        {
            servidor.CerrarSesiones();
        }

        /// <summary>
        /// The first client logs in as "ana" and is disposed at once; the second sends an empty
        /// password and gets 1 with the server's message.
        /// </summary>
        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidorOSuError()
        {
            servidor.Conectar("ana").Dispose();
            KSoResst ksoresst = new KSoResst();
            ksoresst.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(1, ksoresst.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void Lectura_PorProveedor()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            Assert.Equal("AS_GetProviderNames()", ksoresst.AS_GetProviderNames());
            object ownerData = "o1";
            Assert.Equal("AS_GetParams(Empleados, o1)", ksoresst.AS_GetParams("Empleados", ref ownerData));
            int recsOut;
            object parametros = new object[] { "p1", 2 };
            // The server formats each argument with Texto, so the array { "p1", 2 } appears as
            // "[p1, 2]".
            Assert.Equal("AS_GetRecords(Empleados, 5, 1, select 1, [p1, 2], o1)",
                         ksoresst.AS_GetRecords("Empleados", 5, out recsOut, 1, "select 1", ref parametros, ref ownerData));
            // The server sets RecsOut to the Count it received, 5 here.
            Assert.Equal(5, recsOut);
            // The server replaced OwnerData with the session user, so "ana" rather than "o1" comes
            // back and is what AS_RowRequest then sends.
            Assert.Equal("ana", ownerData);
            // The server leaves Params untouched, yet the test expects it back as an empty string
            // rather than the array that was sent.
            Assert.Equal("", parametros);
            Assert.Equal("AS_RowRequest(Empleados, fila, 3, ana)", ksoresst.AS_RowRequest("Empleados", "fila", 3, ref ownerData));
        }

        [Fact]
        public void Escritura_PorProveedor()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            int errores;
            object ownerData = "o1";
            // The server returns null, and the client is expected to turn it into DBNull.Value.
            Assert.Equal(DBNull.Value, ksoresst.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // OwnerData holds the server's echo line, where Texto formats the byte array { 1, 2 }
            // as "[1, 2]" because it handles any Array.
            Assert.Equal("AS_ApplyUpdates(Empleados, [1, 2], 0, o1)", ownerData);
            object parametros = "p1";
            ownerData = "o2";
            ksoresst.AS_Execute("Empleados", "delete", ref parametros, ref ownerData);
            Assert.Equal("AS_Execute(Empleados, delete, p1, o2)", ownerData);
        }

        [Fact]
        public void DataRequestYGeneric_EnvianElArregloYDevuelvenLaRespuesta()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            Assert.Equal("AS_DataRequest(Empleados, [a, 1])", ksoresst.AS_DataRequest("Empleados", new object[] { "a", 1 }));
            object datos;
            // The server's Generic returns the length of the array it received, 2 here, and wraps
            // its echo line in a one-element array.
            Assert.Equal(2, ksoresst.Generic(new object[] { "g1", "g2" }, out datos));
            Assert.Equal(new object[] { "Generic([g1, g2])" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            DateTime fecha = servidor.Conectar("ana").BuscarFechaServidor();
            // The server answers with its local DateTime.Now; the one-minute margin covers the
            // round trip on the same machine.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void ProgramaYEmpresa_LleganAlServidor()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            ksoresst.ActualizarSalidas("PRG01");
            ksoresst.AsignaEmpresa(new object[] { "EMP1", 7 });
            object datos;
            ksoresst.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "par", "A", "U1", out datos);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo([PRG01, PRG02], par, A, U1)" }, datos);
            // ActualizarSalidas and AsignaEmpresa return nothing, so their arrival can only be
            // checked in the server's log.
            Assert.Contains("ActualizarSalidas(PRG01)", Servidor.Llamadas());
            Assert.Contains("AsignaEmpresa([EMP1, 7])", Servidor.Llamadas());
        }

        [Fact]
        public void GenerarRMTYEjecutarSQL_EnvianLosDatosYDevuelvenLaRespuesta()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            // GenerarRMT returns the length of the array it received: three items give 3.
            Assert.Equal(3, ksoresst.GenerarRMT(new object[] { "r1", "r2", "r3" }));
            Assert.Contains("GenerarRMT([r1, r2, r3])", Servidor.Llamadas());
            object datos;
            string error;
            Assert.Equal(0, ksoresst.EjecutarSQL(new object[] { "select 2" }, out datos, out error));
            Assert.Equal(new object[] { "EjecutarSQL([select 2])" }, datos);
        }

        [Fact]
        public void Ejemplo_TerminaEn1SiEjecutarSQLFalla()
        {
            // Runs the Example program's Main through reflection with the arguments host, port,
            // user, password, provider, command. "select 5" leads to 0, and an empty command makes
            // the server's EjecutarSQL answer 1, so Main returns 1.
            MethodInfo main = Assembly.Load("Example").EntryPoint;
            Assert.Equal(0, main.Invoke(null, new object[] { new[] { "localhost", servidor.Puerto.ToString(), "ana", "clave", "prov", "select 5" } }));
            Assert.Equal(1, main.Invoke(null, new object[] { new[] { "localhost", servidor.Puerto.ToString(), "ana", "clave", "prov", "" } }));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            KSoResst ksoresst = new KSoResst();
            ksoresst.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            // Without ProgramLogin the server's Registrar throws a FaultException; the test
            // expects KSoResst to raise it as a COMException with the same message.
            System.Runtime.InteropServices.COMException e = Assert.Throws<System.Runtime.InteropServices.COMException>(() => ksoresst.Generic(new object[] { "g" }, out datos));
            Assert.Equal("La sesion no ha iniciado con ProgramLogin", e.Message);
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            ksoresst.Dispose();
            // BuscarFechaServidor skips the server's login check, so the expected COMException can
            // only come from the closed session.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => ksoresst.BuscarFechaServidor());
        }

        [Fact]
        public void NulosDelCliente_LleganComoVacios()
        {
            KSoResst ksoresst = servidor.Conectar("ana");
            int recsOut;
            object parametros = DBNull.Value;
            object ownerData = "o1";
            // The empty slot shows that a null command text reaches the server as an empty string,
            // because Texto would print "null" for a real null. DBNull.Value in Params arrives as
            // an empty array, shown as [].
            Assert.Equal("AS_GetRecords(Nulos, 1, 0, , [], o1)",
                         ksoresst.AS_GetRecords("Nulos", 1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal("AS_DataRequest(Nulos, [])", ksoresst.AS_DataRequest("Nulos", DBNull.Value));
            object datos;
            Assert.Equal(1, ksoresst.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "Generic([])" }, datos);
        }
    }

    public class SesionPerdidaTests
    {
        [Fact]
        public void SesionPerdida_ReconectaYVuelveAIngresar()
        {
            using (Servidor servidor = new Servidor())
            {
                KSoResst ksoresst = servidor.Conectar("luis");
                // The restart discards the "luis" session, so AS_GetRecords only succeeds if
                // KSoResst reconnects and logs in again. The OwnerData of "luis" shows that the
                // new session knows the user.
                servidor.Reiniciar();
                int recsOut;
                object parametros = null;
                // A null Params arrives as [null], unlike DBNull.Value, which arrives as [].
                object ownerData = null;
                Assert.Equal("AS_GetRecords(Empleados, 2, 0, select 3, [null], null)",
                             ksoresst.AS_GetRecords("Empleados", 2, out recsOut, 0, "select 3", ref parametros, ref ownerData));
                Assert.Equal("luis", ownerData);
                // A second restart checks that the same recovery also works for EjecutarSQL.
                servidor.Reiniciar();
                object datos;
                string error;
                Assert.Equal(0, ksoresst.EjecutarSQL(new object[] { "select 4" }, out datos, out error));
                Assert.Equal(new object[] { "EjecutarSQL([select 4])" }, datos);
            }
        }
    }
}
