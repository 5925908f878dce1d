using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// An OA client on the pipe "SVCCOaPipe", framing as the README states: a 4-byte little-endian
    /// length, then that many bytes of UTF-8 XML.
    /// </summary>
    internal sealed class OAClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe = new NamedPipeClientStream(".", "SVCCOaPipe", PipeDirection.InOut);

        public OAClient()
        {
            _pipe.Connect(5000);
        }

        /// <summary>
        /// Sends a command with (name, type, value) parameters and returns the reply's parameters.
        /// </summary>
        public XElement Send(string name, params string[][] parameters)
        {
            XElement command = new XElement("command", new XAttribute("name", name),
                parameters.Select(p => new XElement("parameter", new XAttribute("name", p[0]), new XAttribute("type", p[1]), p[2])));
            byte[] body = Encoding.UTF8.GetBytes(command.ToString());
            _pipe.Write(BitConverter.GetBytes(body.Length), 0, 4);
            _pipe.Write(body, 0, body.Length);
            return Receive();
        }

        public XElement Receive()
        {
            byte[] body = new byte[BitConverter.ToInt32(Read(4), 0)];
            body = Read(body.Length);
            return XElement.Parse(Encoding.UTF8.GetString(body));
        }

        /// <summary>
        /// The value of a reply parameter, or null.
        /// </summary>
        public static string Value(XElement reply, string parameterName)
        {
            return reply.Elements("parameter").FirstOrDefault(p => (string)p.Attribute("name") == parameterName)?.Value;
        }

        /// <summary>
        /// The reply's detail code, else its result.
        /// </summary>
        public static string Outcome(XElement reply)
        {
            return Value(reply, "VC_CMD_PARAM_RETURN_DETAILS") ?? Value(reply, "VC_CMD_PARAM_RETURN_RESULT");
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = _pipe.Read(buffer, done, count - done);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
