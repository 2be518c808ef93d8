using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel of contract T to the application server at the given host and port,
    /// over net.tcp, which carries the session the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress($"net.tcp://{host}:{port}/KNmBeltefen"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
