// Stand-in for the program's update server. frm_Update's WebClient reaches it through
// http_proxy, so each request line names the full address; it answers by the name after
// /download/ with the files packed as .EBE: Data0.EBE (the program's files and the list
// of data files) and DataN_V<version>.EBE (one data file). Usage:
//   UpdateServer <port> <program folder> <data folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    Match m = Regex.Match(request, @"/download/((Data\d+)_V\d+\.EBE|Data0\.EBE) ");
                    string dataFile = Path.Combine(args[2], m.Groups[2].Value);
                    byte[] body = null;
                    if (File.Exists(dataFile))
                        body = Pack(DataFile(dataFile));
                    else if (m.Groups[1].Value == "Data0.EBE")
                        body = Pack(Data0(args[1], args[2]));
                    byte[] head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK")
                        + "\r\nContent-Length: " + (body ?? new byte[0]).Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    if (body != null) stream.Write(body, 0, body.Length);
                }
            }
        }

        static byte[] Data0(string programFolder, string dataFolder)
        {
            var data = new MemoryStream();
            foreach (string name in new[] { "Substation Simulator.exe", "up.exe", "Substation Simulator.exe.config" })
                Put(data, File.ReadAllBytes(Path.Combine(programFolder, name)));
            string list = "";
            for (int n = 1; File.Exists(Path.Combine(dataFolder, "Data" + n)); n++)
                list += "Data" + n + "_V" + Version(Path.Combine(dataFolder, "Data" + n)) + ".EBE*#*";
            Put(data, Encoding.UTF8.GetBytes(list));
            return data.ToArray();
        }

        // the version, the file's bytes, then the name that frm_Update's fun_Read looks for
        static byte[] DataFile(string path)
        {
            var data = new MemoryStream();
            data.Write(BitConverter.GetBytes(Version(path)), 0, 4);
            Put(data, File.ReadAllBytes(path));
            byte[] name = Encoding.UTF8.GetBytes(Path.GetFileName(path) + ".EBE");
            data.Write(name, 0, name.Length);
            return data.ToArray();
        }

        static int Version(string path)
        {
            return (int)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        static void Put(Stream data, byte[] bytes)
        {
            data.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            data.Write(bytes, 0, bytes.Length);
        }

        // The inverse of frm_Update's decoder: each 512-byte block carries 250 bytes as
        // (position + value, value) pairs from byte 3 (byte 0 even), and its number in 503..505.
        static byte[] Pack(byte[] data)
        {
            int count = (data.Length + 249) / 250;
            byte[] packed = new byte[count * 512];
            for (int block = 0; block < count; block++)
            {
                for (int p = 0; p < 250; p++)
                {
                    byte value = block * 250 + p < data.Length ? data[block * 250 + p] : (byte)0;
                    packed[block * 512 + 3 + 2 * p] = (byte)(p + value);
                    packed[block * 512 + 4 + 2 * p] = value;
                }
                packed[block * 512 + 503] = (byte)block;
                packed[block * 512 + 504] = (byte)(block >> 8);
                packed[block * 512 + 505] = (byte)(block >> 16);
            }
            return packed;
        }
    }
}
