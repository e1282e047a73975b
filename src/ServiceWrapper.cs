using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: net.tcp://{valueA}:{valueB}/, where valueA
    /// is the server's host name or address and valueB its port. The contract requires a
    /// session, which NetTcpBinding gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
