using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds the channel to the application server at net.tcp://{host}:{port}/. The contract
    /// requires a session, which NetTcpBinding gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
