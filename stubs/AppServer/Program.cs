// Stand-in for the application server: starts it on the port given as the one argument (default 8090).
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(args.Length > 0 ? int.Parse(args[0]) : 8090);
            servidor.Iniciar();
            Console.WriteLine("Servidor de aplicaciones escuchando en el puerto " + servidor.Puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
