/*
 * Builds a client proxy for contract T over net.tcp without security, addressed by the contract's
 * simple type name, which the server must use as its endpoint path.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    //ABRE UN CANAL DEL CONTRATO T HACIA net.tcp://<host>:<puerto>/<nombre de T>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string puerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + puerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
