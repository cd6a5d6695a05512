// Stand-in for the application server that KEd3rcop talks to: it hosts the session contract
// IKEd3rcopWCF on net.tcp and computes every answer from what it is sent, over an in-memory SQLite database.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KEd3rcopBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// Opens the host on net.tcp://127.0.0.1:puerto/IKEd3rcopWCF.
        /// </summary>
        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKEd3rcopWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/IKEd3rcopWCF");
            TiposConocidosBehavior.Aplicar(endpoint.Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en {0} (Ctrl+C para terminar)", host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
