// Stand-in for the Enyim.Caching package, which no registry here serves: the one member that this
// library calls, read from a real memcached server over its text protocol.
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Enyim.Caching
{
    public interface IMemcachedClient
    {
        object Get(string key);
    }

    public class MemcachedClient : IMemcachedClient
    {
        private readonly string _host;
        private readonly int _port;

        public MemcachedClient(string host, int port)
        {
            _host = host;
            _port = port;
        }

        /// <summary>
        /// The data stored under key, as a string, or null on a miss.
        /// </summary>
        public object Get(string key)
        {
            using (var client = new TcpClient(_host, _port))
            {
                var stream = client.GetStream();
                var request = Encoding.ASCII.GetBytes("get " + key + "\r\n");
                stream.Write(request, 0, request.Length);

                // Latin1 keeps one char per byte, so the length in the header counts chars.
                var reader = new StreamReader(stream, Encoding.Latin1);
                var header = reader.ReadLine().Split(' '); // VALUE <key> <flags> <bytes>, or END

                if (header[0] != "VALUE")
                    return null;

                var data = new char[int.Parse(header[3])];
                reader.ReadBlock(data, 0, data.Length);
                return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(data));
            }
        }
    }
}
