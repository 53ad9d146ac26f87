using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using KSoResstBD;
using Xunit;

namespace Tests
{
    //SERVIDOR DE APLICACION DE PRUEBA EN UN PUERTO LIBRE DE localhost
    public class Servidor : IDisposable
    {
        public readonly int Puerto;
        public ServiceHost Host;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Host = ServidorAplicacion.Iniciar(Puerto);
        }

        public KSoResst Conectar(string usuario)
        {
            KSoResst ksoresst = new KSoResst();
            ksoresst.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, ksoresst.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error));
            Assert.Equal(new object[] { usuario }, datos);
            return ksoresst;
        }


        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KSoResstTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KSoResstTests(Servidor servidor)
        {
            this.servidor = servidor;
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
            Assert.Equal("AS_GetRecords(Empleados, 5, 1, select 1, [p1, 2], o1)",
                         ksoresst.AS_GetRecords("Empleados", 5, out recsOut, 1, "select 1", ref parametros, ref ownerData));
            Assert.Equal(5, recsOut);
            Assert.Equal("ana", ownerData);
            Assert.Equal("", parametros);
            Assert.Equal("AS_RowRequest(Empleados, fila, 3, ana)", ksoresst.AS_RowRequest("Empleados", "fila", 3, ref ownerData));
        }
    }
}
