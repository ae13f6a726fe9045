using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a WCF channel to a Kactus application server service, named as a DCOM
    // connection named it: the server's computer (may carry the port) and the service.
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + service));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
