// Stand-in for the outside location services MyAds.GetIpCountry calls (a small local server, reached
// through http_proxy): "http://api.wipmania.com/" answers "<caller ip><br><CC>", "http://ipinfo.io/country"
// answers "<CC>\n", with CC from the table of caller addresses ("XX" if absent); anything else is 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LocationService;

public class LocationServer : IDisposable
{
    private readonly Dictionary<string, string> _countryByCallerAddress;
    private readonly TcpListener _listener;
    private Task _acceptLoop;

    public LocationServer(int port, IDictionary<string, string> countryByCallerAddress)
    {
        _countryByCallerAddress = new Dictionary<string, string>(countryByCallerAddress, StringComparer.OrdinalIgnoreCase);
        _listener = new TcpListener(IPAddress.Loopback, port);
        // On Linux .NET itself sets SO_REUSEADDR, so a stopped server's port is free at once; setting
        // ReuseAddress here would also set SO_REUSEPORT on Linux and let two servers share one port.
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _acceptLoop = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    TcpClient client = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Handle(client));
                }
            }
            catch (Exception)
            {
                // listener stopped by Dispose
            }
        });
    }

    public void Dispose()
    {
        _listener.Stop();
        _acceptLoop?.Wait(1000);
    }

    private void Handle(TcpClient client)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 5000;
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
                string target = requestLine.Length >= 2 ? requestLine[1] : string.Empty;
                string host = string.Empty;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    host = line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase) ? line.Substring(5).Trim().Split(':')[0] : host;
                }
                if (Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && uri.Scheme == "http")
                {
                    host = uri.Host; // proxy form: GET http://host/path HTTP/1.1
                    target = uri.AbsolutePath;
                }
                string caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                string country = _countryByCallerAddress.TryGetValue(caller, out string cc) ? cc : "XX";
                (string status, string type, string body) = (host.ToLowerInvariant() + target.Split('?')[0]) switch
                {
                    "api.wipmania.com/" => ("200 OK", "text/html", caller + "<br>" + country),
                    "ipinfo.io/country" => ("200 OK", "text/plain", country + "\n"),
                    _ => ("404 Not Found", "text/plain", "Not Found\n"),
                };
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type
                    + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
            }
            catch (Exception)
            {
                // caller went away or timed out; nothing to answer
            }
        }
    }
}
