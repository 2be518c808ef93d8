// Stand-in for the application server's host: WCF's server side is not served for .NET, so this
// listens on loopback and speaks the net.tcp framing itself, with the WCF package's binary encoder,
// handing each request to the operation of IAppServerWcf that its Action names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmBeltefenBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        private const string Ns = "http://kactus";
        private readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private TcpListener escucha;

        public Servidor(int puerto)
        {
            Puerto = puerto;
            db.Open();
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.sql"));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The port it listens on; a port of 0 becomes the free port that Iniciar takes.</summary>
        public int Puerto { get; private set; }

        /// <summary>How long each reply waits, once its operation has run, before it is sent.</summary>
        public TimeSpan Demora { get; set; }

        public void Iniciar()
        {
            escucha = new TcpListener(IPAddress.Loopback, Puerto);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            TcpListener actual = escucha;
            new Thread(() => Aceptar(actual)) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and drops every open connection, as a server that goes down.</summary>
        public void Detener()
        {
            escucha.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
                conexiones.Clear();
            }
        }

        private void Aceptar(TcpListener actual)
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = actual.AcceptTcpClient();
                    lock (conexiones)
                        conexiones.Add(cliente);
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Detener stopped the listener.
            }
        }

        private void Atender(TcpClient cliente)
        {
            Servicio servicio = new Servicio(db);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (cliente)
                {
                    Stream red = cliente.GetStream();
                    while (true)
                    {
                        switch (red.ReadByte())
                        {
                            // Version, mode, via and encoding records are read and dropped
                            // unchecked. A WCF service host instead checks them against its
                            // endpoint and answers a mismatch with a fault.
                            case 0x00: Leer(red, 2); break;                  // version
                            case 0x01: case 0x03: Leer(red, 1); break;       // mode, known encoding
                            case 0x02: Leer(red, LeerTamano(red)); break;    // via
                            case 0x0C: red.WriteByte(0x0B); break;           // preamble end
                            case 0x06:                                       // sized envelope
                                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                                ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(pedido, servicio), int.MaxValue, buffers);
                                // This wait before each reply has no counterpart in a WCF host;
                                // the tests set it so that a reply arrives after the client's
                                // timeout.
                                Thread.Sleep(Demora);
                                red.WriteByte(0x06);
                                uint n = (uint)respuesta.Count;
                                for (; n >= 0x80; n >>= 7)
                                    red.WriteByte((byte)(n | 0x80));
                                red.WriteByte((byte)n);
                                red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: red.WriteByte(0x07); return;          // end
                            default: return;                                 // closed by the client
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // Detener closed the connection.
            }
            finally
            {
                lock (conexiones)
                    conexiones.Remove(cliente);
            }
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        private static byte[] Leer(Stream red, int tamano)
        {
            byte[] datos = new byte[tamano];
            red.ReadExactly(datos);
            return datos;
        }

        /// <summary>
        /// Reads the in and ref parameters of the operation named by the Action header, runs it, and
        /// writes the result with the out and ref parameters; an exception goes back as a fault.
        /// </summary>
        private static Message Responder(Message pedido, Servicio servicio)
        {
            MethodInfo op = typeof(IAppServerWcf).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            Type[] conocidos = op.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
            ParameterInfo[] parametros = op.GetParameters();
            object[] args = new object[parametros.Length];
            Message respuesta;
            try
            {
                using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(op.Name, Ns);
                    foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                        args[p.Position] = Serializador(p.ParameterType, p.Name, conocidos).ReadObject(lector);
                }
                if (servicio.Usuario == null && op.Name != nameof(IAppServerWcf.ProgramLogin))
                    throw new InvalidOperationException("No hay un usuario conectado");
                object resultado = op.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, args, null);
                respuesta = Message.CreateMessage(pedido.Version, op.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(op, resultado, args, conocidos));
            }
            catch (Exception ex)
            {
                // Every exception's message is sent back as the fault reason. A WCF host by
                // default replaces it with a generic reason unless exception details are turned
                // on.
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre, Type[] conocidos)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, conocidos);
        }

        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo op;
            private readonly object resultado;
            private readonly object[] args;
            private readonly Type[] conocidos;

            public Cuerpo(MethodInfo op, object resultado, object[] args, Type[] conocidos) : base(true)
            {
                this.op = op;
                this.resultado = resultado;
                this.args = args;
                this.conocidos = conocidos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(op.Name + "Response", Ns);
                if (op.ReturnType != typeof(void))
                    Serializador(op.ReturnType, op.Name + "Result", conocidos).WriteObject(escritor, resultado);
                foreach (ParameterInfo p in op.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(p.ParameterType, p.Name, conocidos).WriteObject(escritor, args[p.Position]);
                escritor.WriteEndElement();
            }
        }
    }
}
