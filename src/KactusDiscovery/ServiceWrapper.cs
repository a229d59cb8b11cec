using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia el servidor de aplicaciones Kactus: net.tcp://HOST:PUERTO/<contrato sin la I inicial>.
    // Seguridad de transporte (credenciales Windows, cifrado y firma) en .NET Framework; Mono 6.8 no la aplica.
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            string address = "net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress(address));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
