// Stand-in for the application server: a net.tcp listener that speaks the .NET Message Framing
// protocol and the binary session encoding, as NetTcpBinding(SecurityMode.None) does, and
// dispatches each request to the IKBiEntprWCF operation whose Action it carries.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Xml;
using KBiEntprBD.ServiceReference;

namespace KBiEntprServer
{
    public class Listener
    {
        const string Ns = "http://kactus";
        const string EndpointNotFound = "http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound";
        readonly TcpListener listener;
        readonly int idleSeconds;

        /// <summary>
        /// Listens on 127.0.0.1 at port (0 takes a free one). A session idle for longer than
        /// idleSeconds is aborted with a reset; 0 means never.
        /// </summary>
        public Listener(int port, int idleSeconds)
        {
            this.idleSeconds = idleSeconds;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Stop() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }

        /// <summary>One connection is one session, with its own encoder and service object.</summary>
        void Serve(TcpClient client)
        {
            client.ReceiveTimeout = idleSeconds * 1000;
            NetworkStream stream = client.GetStream();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            var service = new Service();
            try
            {
                while (true)
                {
                    int record = ReadByte(stream);
                    switch (record)
                    {
                        // The version, mode and encoding values are read and discarded without any
                        // check. A WCF net.tcp listener instead answers an unsupported version,
                        // mode or encoding with a fault record.
                        case 0x00: // version
                            ReadBytes(stream, 2);
                            break;
                        case 0x01: // mode
                        case 0x03: // known encoding
                            ReadByte(stream);
                            break;
                        case 0x02: // via
                            string via = Encoding.UTF8.GetString(ReadBytes(stream, ReadSize(stream)));
                            if (new Uri(via).AbsolutePath != "/KBiEntprWCF")
                            {
                                WriteRecord(stream, 0x08, Encoding.UTF8.GetBytes(EndpointNotFound), 0, EndpointNotFound.Length);
                                client.Close();
                                return;
                            }
                            break;
                        case 0x0C: // preamble end
                            stream.WriteByte(0x0B);
                            break;
                        case 0x06: // sized envelope
                            Message request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(stream, ReadSize(stream))), buffers);
                            ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                            WriteRecord(stream, 0x06, reply.Array, reply.Offset, reply.Count);
                            buffers.ReturnBuffer(reply.Array);
                            break;
                        case 0x07: // end
                            stream.WriteByte(0x07);
                            client.Close();
                            return;
                        default:
                            throw new IOException("Unknown framing record " + record);
                    }
                }
            }
            catch (IOException)
            {
                // Idle for too long, or the client went away: abort the session with a reset.
                client.LingerState = new LingerOption(true, 0);
                client.Close();
            }
        }

        static Message Dispatch(Service service, Message request)
        {
            MethodInfo method = typeof(IKBiEntprWCF).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
            {
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            }
            Console.WriteLine(method.Name + " " + Show(args.FirstOrDefault()));

            Message reply;
            try
            {
                object result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new ResponseWriter(method, result, args));
            }
            catch (Exception ex)
            {
                // Any exception's message is returned as the fault reason. With WCF's default
                // setting (IncludeExceptionDetailInFaults off), exceptions other than
                // FaultException get a generic reason instead.
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), ex.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });

        static string Show(object value) =>
            value is object[] items ? "{" + string.Join(", ", items.Select(Show)) + "}" : Convert.ToString(value);

        /// <summary>Writes {Operation}Response: {Operation}Result, then each out and ref parameter.</summary>
        class ResponseWriter : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ResponseWriter(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                }
                writer.WriteEndElement();
            }
        }

        static int ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return value;
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        /// <summary>Sizes are 7-bit variable-length integers, low bits first.</summary>
        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int value = ReadByte(stream);
                size |= (value & 0x7F) << shift;
                if ((value & 0x80) == 0)
                {
                    return size;
                }
            }
        }

        static void WriteRecord(Stream stream, byte record, byte[] bytes, int offset, int count)
        {
            stream.WriteByte(record);
            for (uint size = (uint)count; ; size >>= 7)
            {
                if (size < 0x80)
                {
                    stream.WriteByte((byte)size);
                    break;
                }
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.Write(bytes, offset, count);
        }
    }
}
