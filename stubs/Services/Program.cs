// Stands in for the game's web services and master server, on this machine: the URLs of ShManager
// (VersionURL, NewsURL, ServerlistSourceURL, MasterHostURL; the game reads them under LANVATOR_WEBSITE)
// over one HttpListener, and the master (ShManager.MasterPort) as an ENet host that logs what each game
// server sends (Utility/Networking/MasterPacket) and lists the connected ones.
//   LanvaTor.Services [--http-port 8090] [--master-port 5555] [--news TEXT]
using ENet;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

const string localHost = "127.0.0.1";
const string listPath = "/servers.json";

// The game's own values: the version a client must match and the master's port
var game = new ShManager();
string version = game.Version;
ushort httpPort = 8090;
ushort masterPort = game.MasterPort;
string news = "Welcome to LanvaTor.";

for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--http-port":
            httpPort = ushort.Parse(args[i + 1]);
            break;
        case "--master-port":
            masterPort = ushort.Parse(args[i + 1]);
            break;
        case "--news":
            news = args[i + 1];
            break;
        default:
            Console.Error.WriteLine("Usage: LanvaTor.Services [--http-port 8090] [--master-port 5555] [--news TEXT]");
            return 1;
    }
}

// Each connected game server's latest data, for the list
var servers = new Dictionary<Peer, ServerData>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://{localHost}:{httpPort}/");
listener.Start();
Console.WriteLine($"[WEB] Listening on http://{localHost}:{httpPort}/ (version {version})");

new Thread(() =>
{
    while (true)
    {
        var context = listener.GetContext();
        string text;
        string type = "text/plain; charset=utf-8";
        // The game adds ?r=<random> to each URL: only the path counts
        switch (context.Request.Url.AbsolutePath)
        {
            case "/version.txt":
                text = version;
                break;
            case "/news.txt":
                text = news;
                break;
            case "/serverlist.txt":
                // ServersMenu's first hop: the URL of the list itself
                text = context.Request.Url.GetLeftPart(UriPartial.Authority) + listPath;
                break;
            case "/master.txt":
                // SvManager.MasterLoop: the master's host; the port is ShManager.MasterPort
                text = localHost;
                break;
            case listPath:
                lock (servers)
                {
                    text = JsonConvert.SerializeObject(servers.Values.ToList());
                }
                type = "application/json; charset=utf-8";
                break;
            default:
                context.Response.StatusCode = 404;
                text = "Not found";
                break;
        }

        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentType = type;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}) { IsBackground = true }.Start();

Library.Initialize();
var address = new Address { Port = masterPort };
address.SetHost(localHost);
var host = new Host();
host.Create(address, (int)Library.maxPeers);
Console.WriteLine($"[MASTER] Listening on {localHost}:{masterPort}");

while (true)
{
    if (host.Service(15, out var netEvent) == 0)
        continue;

    var peer = netEvent.Peer;
    switch (netEvent.Type)
    {
        case ENet.EventType.Connect:
            Console.WriteLine($"[MASTER] {peer.IP} connected");
            break;
        case ENet.EventType.Disconnect:
        case ENet.EventType.Timeout:
            Console.WriteLine($"[MASTER] {peer.IP} {(netEvent.Type == ENet.EventType.Timeout ? "timed out" : "disconnected")}");
            lock (servers)
            {
                servers.Remove(peer);
            }
            break;
        case ENet.EventType.Receive:
            var packet = netEvent.Packet;
            var data = new byte[packet.Length];
            packet.CopyTo(data);
            packet.Dispose();

            // SvManager.SendToMaster: the opcode byte, then the text as BinaryWriter writes a string
            byte opcode;
            string text;
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                opcode = reader.ReadByte();
                text = reader.ReadString();
            }

            lock (servers)
            {
                servers.TryGetValue(peer, out var server);
                switch (opcode)
                {
                    case MasterPacket.Info:
                        Console.WriteLine($"[MASTER] {peer.IP} info: {text}");
                        server = JsonConvert.DeserializeObject<ServerData>(text);
                        // The server does not know the address it is reached at: the master fills it in
                        server.Ip = peer.IP;
                        servers[peer] = server;
                        break;
                    case MasterPacket.PlayerCount:
                        Console.WriteLine($"[MASTER] {peer.IP} players: {text}");
                        if (server != null)
                            server.PlayerCount = JsonConvert.DeserializeObject<List<string>>(text).Count;
                        break;
                    case MasterPacket.ServerDescription:
                        Console.WriteLine($"[MASTER] {peer.IP} description: {text}");
                        if (server != null)
                            server.ServerInfo.Description = text;
                        break;
                    default:
                        Console.WriteLine($"[MASTER] {peer.IP} unknown opcode {opcode}");
                        break;
                }
            }
            break;
    }
}
