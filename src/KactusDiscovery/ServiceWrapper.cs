using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel of contract T to the application server at host valueA and port valueB,
    /// over net.tcp, which carries the session the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress($"net.tcp://{valueA}:{valueB}/KNmBeltefen"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
