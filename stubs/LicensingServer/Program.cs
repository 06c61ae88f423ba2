// Stand-in for the vendor's licensing service, which can't be had here. It listens on 127.0.0.1
// and answers every request for KeyLicensingHandler.ashx with an Error table, so it always refuses:
// it never hands out a licence. Start: LicensingServer.exe <port> [<responseCode> [<message>]]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace evlaTix.DVBLib.LicensingServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var responseCode = args.Length > 1 ? args[1] : "200";
            var message = args.Length > 2 ? args[2] : "Product key not valid";
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine() ?? string.Empty;
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Console.WriteLine(requestLine);
                    var found = requestLine.Contains("/KeyLicensingHandler.ashx");
                    var body = Encoding.UTF8.GetBytes(!found ? string.Empty : new XElement("NewDataSet",
                        new XElement("Error", new XElement("ResponseCode", responseCode), new XElement("ResponseParameter", message))).ToString());
                    var head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                        found ? "200 OK" : "404 Not Found", body.Length));
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }
    }
}
