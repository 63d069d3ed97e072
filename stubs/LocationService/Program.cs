// Stand-in for the outside location services (a small local server): answers api.wipmania.com and
// ipinfo.io/country for the game, which reaches it through http_proxy=http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;

namespace LocationService;

public static class Program
{
    // dotnet run --project stubs/LocationService -- [--port 8080] 127.0.0.1=DE [addr=CC ...]
    public static int Main(string[] args)
    {
        int port = 8080;
        var countries = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=');
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[++i], out port))
            {
                continue;
            }
            if (pair.Length != 2 || pair[0].Length == 0 || pair[1].Length != 2)
            {
                Console.Error.WriteLine("usage: LocationService [--port 8080] 127.0.0.1=DE [addr=CC ...]");
                return 2;
            }
            countries[pair[0]] = pair[1].ToUpperInvariant();
        }
        using (var server = new LocationServer(port, countries))
        {
            server.Start();
            Console.WriteLine("LocationService listening on 127.0.0.1:" + server.Port + " (http_proxy=http://127.0.0.1:"
                + server.Port + "), " + countries.Count + " caller address(es) mapped");
            Console.In.ReadToEnd(); // until end of standard input (Ctrl+C ends the process)
        }
        return 0;
    }
}
