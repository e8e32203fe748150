// Stand-in for the CbRelay server, which is not in this repository: a small UDP relay for
// CbNetwork's "custom UDP server" mode, written from the packets that CbNetwork sends.
// Start: dotnet run --project stubs/CbRelay [port]   (default 47800)
// Packet: "CBS1", 1 type byte (1 audio, 2 join), 4-byte instance id, 1 room-length byte, the room
// in UTF-8, then 16-bit PCM.
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 47800;
using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
Console.WriteLine($"CbRelay stand-in: listening on UDP port {port}");

// Every sender's endpoint, with its room and the time it was last heard.
var seen = new Dictionary<IPEndPoint, (string Room, DateTime Last)>();
var ep = new IPEndPoint(IPAddress.Any, 0);
while (true)
{
    byte[] p;
    // A client that went away can make the next receive fail; the relay goes on.
    try { p = udp.Receive(ref ep); } catch (SocketException) { continue; }
    if (p.Length < 10 || p[0] != 'C' || p[1] != 'B' || p[2] != 'S' || p[3] != '1') continue;
    if ((p[4] != 1 && p[4] != 2) || p.Length < 10 + p[9]) continue;
    string room = Encoding.UTF8.GetString(p, 10, p[9]);
    var now = DateTime.UtcNow;
    seen[ep] = (room, now);
    if (p[4] != 1) continue;
    // Audio goes out unchanged to everyone else heard in the last 10 s in the same room.
    foreach (var (to, (r, last)) in seen)
        if (!to.Equals(ep) && now - last < TimeSpan.FromSeconds(10) && string.Equals(r, room, StringComparison.OrdinalIgnoreCase))
            try { udp.Send(p, p.Length, to); } catch (SocketException) { }
}
