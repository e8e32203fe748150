/*
 * Sends and receives 8 kHz mono PCM frames between simulator instances over one of three
 * transports: UDP broadcast on the LAN, UDP unicast to a named host, or a public MQTT broker.
 * Start picks the transport and Stop tears everything down, so any restart runs Stop first. UDP
 * frames carry a magic header, the sender's instance id and the room name, and are filtered on
 * receipt. MQTT frames are AES-GCM encrypted with a key derived from the room and pass through a
 * bounded queue drained by a background sender. Both paths deliver decoded samples through
 * AudioReceived.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MQTTnet;

namespace CbSimulator;

/// <summary>
/// Collegamento tra simulatori. Tre trasporti (scelta dell'utente):
///  • LAN: UDP broadcast — ogni host sulla stessa rete.
///  • Internet manuale: "cerca connessione" + IP/host del peer (UDP unicast).
///  • Relay pubblico automatico: MQTT su un broker pubblico (default broker.hivemq.com:8883, TLS).
///    Il canale è identificato da un topic derivato dal nome della "Stanza" (nessun server da installare):
///    mettono la stessa Stanza anche colleghi non in LAN.
/// Sul relay il flusso e crittografato con AES-GCM e chiave derivata dalla Stanza.
/// Ogni pacchetto ha un identificativo istanza per scartare l'eco; su MQTT non usiamo retain e verifichiamo
/// l'autenticazione AES-GCM, cosi un relay pubblico non e trattato come fonte audio valida.
/// </summary>
public sealed class CbNetwork : IDisposable
{
    public const int DefaultPort = 47800;
    public const string PublicBroker = "broker.hivemq.com";
    public const int PublicPort = 8883;

    // ---------- stato ----------
    private volatile int mode;            // 0 off, 1 host, 2 client UDP, 3 mqtt(relay)
    private volatile string room = "";    // Stanza = topic per il relay
    /// <summary>
    /// Random per instance; both transports embed it in every frame so a receiver can drop its own
    /// echoes.
    /// </summary>
    private readonly uint id = (uint)Random.Shared.Next(); // id istanza per l'anti-eco
    public volatile string Error = "";    // ultimo errore (mostrabile in UI)

    // ---------- UDP ----------
    private UdpClient? udp;
    private Thread? thr;
    private volatile bool run;
    private IPEndPoint? dest;                       // peer in modalità client
    private System.Threading.Timer? keep;           // re-join periodico del client (ogni 2 s)

    // ---------- MQTT ----------
    private IMqttClient? mqtt;
    private CancellationTokenSource? cts;
    private Channel<(string topic, byte[] data)>? outQ;
    private string subTopic = "";                   // topic cui siamo sottoscritti ("" = nessuno)
    private readonly SemaphoreSlim subLock = new(1, 1);
    /// <summary>
    /// Cache of the topic and key for the last room asked for, swapped in whole so readers on other
    /// threads see a consistent record.
    /// </summary>
    private volatile RoomKeys? keys;
    private static readonly byte[] Magic = "CBS1"u8.ToArray();

    private sealed record RoomKeys(string Room, string Topic, byte[] Key);

    public NetMode Mode => (NetMode)mode;
    /// <summary>
    /// In the UDP modes a started socket counts as connected; in relay mode only a live broker
    /// connection does.
    /// </summary>
    public bool Connected => mode == 3 ? (mqtt?.IsConnected == true) : (mode != 0);
    /// <summary>
    /// Null is stored as empty; in client mode a room change sends a join at once instead of
    /// waiting for the next timer tick.
    /// </summary>
    public string Room { get => room; set { value ??= ""; if (value == room) return; room = value; if (mode == 2) SendJoin(); } }
    public event Action<short[]>? AudioReceived;

    // ---------- avvio / arresto ----------
    // m: 1 LAN host, 2 Internet manuale (client UDP), 3 relay MQTT automatico.
    public void Start(int m, string host, int port)
    {
        // Stop runs first so a restart never leaves an old socket, timer or MQTT task running.
        Stop();
        Error = "";
        if (m == 0) return;
        try
        {
            // Relay mode needs no UDP socket and returns early; its tasks set mode themselves.
            if (m == 3) { StartMqtt(host, port); return; }
            udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { udp.Client.IOControl(unchecked((int)0x9800000C), new byte[] { 0 }, null); } catch { }
            if (m == 1)
            {
                udp.EnableBroadcast = true;
                // The host binds the fixed port so broadcasts from peers on the same port reach
                // it.
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                dest = new IPEndPoint(IPAddress.Broadcast, port);
            }
            else
            {
                // Port 0 lets the OS choose a local port; the client only needs replies to come
                // back to it.
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                // Only the first IPv4 address is used; if the name has none, First throws and the
                // catch below records the error.
                var addr = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                dest = new IPEndPoint(addr, port);
            }
            // mode is set only after the socket and destination exist, so SendAudio never sees a
            // half-built session.
            mode = m; run = true;
            thr = new Thread(Loop) { IsBackground = true };
            thr.Start();
            // Keepalive del client: join immediato alla partenza, poi periodico.
            if (m == 2) keep = new System.Threading.Timer(_ => SendJoin(), null, 0, 2000);
        }
        catch (Exception ex) { Stop(); Error = ex.Message; }
    }

    public void Stop()
    {
        run = false; mode = 0;
        // Cancelling the MQTT token ends both the connect loop and the sender task.
        keep?.Dispose(); keep = null;
        try { udp?.Close(); } catch { }
        udp = null; dest = null; thr = null;
        try { cts?.Cancel(); } catch { }
        cts = null;
        var m = mqtt; mqtt = null;
        outQ = null;
        subTopic = "";
        if (m != null)
        {
            // Disconnect runs in the background so Stop does not block the caller on network I/O.
            _ = Task.Run(async () =>
            {
                try { await m.DisconnectAsync(); } catch { }
                try { m.Dispose(); } catch { }
            });
        }
    }

    // ============================================================
    // UDP
    // ============================================================
    private byte[] Build(byte type, short[]? pcm)
    {
        // Layout: 4 magic bytes, 1 type byte, 4 id bytes, 1 room-length byte, room bytes, then
        // PCM. For room "abc" and 160 samples that is 10 + 3 + 320 = 333 bytes.
        var rb = Encoding.UTF8.GetBytes(room);
        // The room length must fit the single byte at offset 9.
        if (rb.Length > 200) rb = rb[..200];
        int plen = pcm == null ? 0 : pcm.Length * 2;
        var p = new byte[10 + rb.Length + plen];
        Magic.CopyTo(p, 0);
        p[4] = type;
        BitConverter.GetBytes(id).CopyTo(p, 5);
        p[9] = (byte)rb.Length;
        rb.CopyTo(p, 10);
        if (pcm != null) Buffer.BlockCopy(pcm, 0, p, 10 + rb.Length, plen);
        return p;
    }

    private void SendJoin()
    {
        try
        {
            // Type 2 marks a join, type 1 audio.
            var p = Build(2, null);
            udp?.Send(p, p.Length, dest);
        }
        catch { }
    }

    // Invia un frame audio (8 kHz mono).
    public void SendAudio(short[] pcm8k)
    {
        int m = mode;
        // In relay mode frames go to the encrypted queue; in the UDP modes they are sent directly.
        if (m == 3) { SendMqtt(pcm8k); return; }
        if (udp == null || dest == null || m == 0) return;
        try
        {
            var p = Build(1, pcm8k);
            udp.Send(p, p.Length, dest);
        }
        catch { }
    }

    private void Loop()
    {
        var ep = new IPEndPoint(IPAddress.Any, 0);
        // This session's own socket: after Stop and a new Start, run is true again but this one is closed.
        var u = udp!;
        while (run)
        {
            byte[] p;
            try { p = u.Receive(ref ep); }
            catch (SocketException) { if (!run) break; Thread.Sleep(20); continue; }
            catch { break; }
            // Packets shorter than the header or without the magic are ignored.
            if (p.Length < 10 || p[0] != Magic[0] || p[1] != Magic[1] || p[2] != Magic[2] || p[3] != Magic[3]) continue;
            uint from = BitConverter.ToUInt32(p, 5);
            if (from == id) continue;                       // anti-eco
            int rlen = p[9];
            // The length check makes sure the stated room bytes are really present; joins and
            // other non-audio types are dropped.
            if (p.Length < 10 + rlen || p[4] != 1) continue; // solo audio
            string r = Encoding.UTF8.GetString(p, 10, rlen);
            // Room names match case-insensitively.
            if (!string.Equals(r, room, StringComparison.OrdinalIgnoreCase)) continue;
            int poff = 10 + rlen;
            // An odd trailing byte is ignored; a packet with only a header gives no samples and is
            // skipped.
            int n = (p.Length - poff) / 2;
            if (n <= 0) continue;
            var pcm = new short[n];
            Buffer.BlockCopy(p, poff, pcm, 0, n * 2);
            AudioReceived?.Invoke(pcm);
        }
    }

    // ============================================================
    // MQTT relay automatico
    // ============================================================
    private RoomKeys GetKeys(string r)
    {
        var k = keys;
        // The cache is keyed on the raw room string, while the derivation uses the trimmed,
        // lower-cased form, so " Abc" and "abc" give the same topic and key.
        if (k != null && k.Room == r) return k;
        var rn = r.Trim().ToLowerInvariant();
        // The topic is the first 32 hex characters of a SHA-256 over a fixed prefix plus the room,
        // and the key is a different hash; with different prefixes the topic does not expose the
        // key.
        var topic = "cbsimulator/v1/" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("cbsim-topic|" + rn))).Substring(0, 32).ToLowerInvariant();
        // SHA-256 yields 32 bytes, so AES-GCM runs with a 256-bit key.
        var key = SHA256.HashData(Encoding.UTF8.GetBytes("cbsim-key|" + rn));
        return keys = new RoomKeys(r, topic, key);
    }

    private void StartMqtt(string host, int port)
    {
        if (string.IsNullOrWhiteSpace(host)) host = PublicBroker;
        if (port <= 0) port = PublicPort;
        mode = 3;
        cts = new CancellationTokenSource();
        // The queue holds at most 64 frames; when full the oldest is dropped, so a stalled
        // connection bounds latency instead of growing memory.
        outQ = Channel.CreateBounded<(string topic, byte[] data)>(new BoundedChannelOptions(64) { FullMode = BoundedChannelFullMode.DropOldest, SingleReader = true });
        var ct = cts.Token;
        var q = outQ;
        _ = Task.Run(() => MqttLoop(host, port, ct));
        _ = Task.Run(() => MqttSender(q, ct));
    }

    private async Task MqttLoop(string host, int port, CancellationToken ct)
    {
        IMqttClient? cl = null;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                if (cl == null)
                {
                    // The client is created once and reused across reconnects; publishing it in
                    // mqtt lets the sender task and Stop reach it.
                    cl = new MqttClientFactory().CreateMqttClient();
                    cl.ApplicationMessageReceivedAsync += e =>
                    {
                        try { OnMqtt(e.ApplicationMessage.Payload.ToArray()); } catch { }
                        return Task.CompletedTask;
                    };
                    mqtt = cl;
                }
                if (!cl.IsConnected)
                {
                    var b = new MqttClientOptionsBuilder()
                        .WithTcpServer(host, port).WithClientId("cbsim-" + id.ToString("x") + "-" + Random.Shared.Next(1000, 9999))
                        .WithCleanSession(true).WithKeepAlivePeriod(TimeSpan.FromSeconds(20));
                    // Every port except 1883 is treated as TLS.
                    if (port != 1883) b = b.WithTlsOptions(o => o.UseTls()); // TLS tipico delle porte 8883/443
                    await cl.ConnectAsync(b.Build(), ct);
                    // A clean session keeps no subscriptions, so the cached topic is cleared to
                    // force a fresh subscribe below.
                    subTopic = ""; // niente iscrizioni su una nuova connessione
                    Error = "";
                }
                await SyncSubscription(cl, ct);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) { Error = "relay pubblico: " + ex.Message; }
            // A connected client rechecks the room every 500 ms; after a failure the retry waits 3
            // s.
            try { await Task.Delay(cl?.IsConnected == true ? 500 : 3000, ct); } catch { break; }
        }
    }

    // Mantiene l'iscrizione allineata alla Stanza (serializzata: niente unsubscribe/subscribe concorrenti).
    private async Task SyncSubscription(IMqttClient cl, CancellationToken ct)
    {
        await subLock.WaitAsync(ct);
        try
        {
            // An empty room means no subscription at all.
            string want = room.Length > 0 ? GetKeys(room).Topic : "";
            if (want == subTopic) return;
            if (subTopic.Length > 0)
            {
                // Unsubscribe errors are ignored, but a subscribe error propagates, leaving
                // subTopic unchanged so the next loop pass retries.
                try { await cl.UnsubscribeAsync(subTopic, ct); } catch { }
            }
            if (want.Length > 0)
                await cl.SubscribeAsync(want, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce, ct);
            subTopic = want;
        }
        finally { subLock.Release(); }
    }

    private async Task MqttSender(Channel<(string topic, byte[] data)> q, CancellationToken ct)
    {
        var r = q.Reader;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var (t, d) = await r.ReadAsync(ct);
                // Frames dequeued while disconnected are discarded instead of being queued again.
                var cl = mqtt;
                if (cl != null && cl.IsConnected)
                    await cl.PublishBinaryAsync(t, d, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce, false, ct);
            }
            catch (OperationCanceledException) { break; }
            catch { }
        }
    }

    private void SendMqtt(short[] pcm)
    {
        var q = outQ;
        // Nothing is sent before Start in relay mode or without a room.
        if (q == null || pcm.Length == 0 || room.Length == 0) return;
        try
        {
            var k = GetKeys(room);
            var clear = new byte[pcm.Length * 2];
            Buffer.BlockCopy(pcm, 0, clear, 0, clear.Length);
            // Each frame gets a fresh random 12-byte nonce, which AES-GCM needs to stay secure
            // when the key is reused.
            var nonce = RandomNumberGenerator.GetBytes(12);
            var enc = new byte[clear.Length];
            var tag = new byte[16];
            using (var a = new AesGcm(k.Key, 16)) a.Encrypt(nonce, clear, enc, tag);
            // Frame: 4-byte id, 12-byte nonce, 16-byte tag, ciphertext. 160 samples give 32 + 320
            // = 352 bytes.
            var frame = new byte[32 + enc.Length];
            BitConverter.GetBytes(id).CopyTo(frame, 0);
            nonce.CopyTo(frame, 4);
            tag.CopyTo(frame, 16);
            enc.CopyTo(frame, 32);
            q.Writer.TryWrite((k.Topic, frame));
        }
        catch { }
    }

    private void OnMqtt(byte[] d)
    {
        // 34 bytes is the 32-byte header plus one 16-bit sample.
        if (d.Length < 34 || BitConverter.ToUInt32(d, 0) == id) return; // anti-eco
        // Decryption uses the current room's key, so frames from another room fail authentication
        // and are discarded.
        var k = GetKeys(room);
        var nonce = d[4..16];
        var tag = d[16..32];
        var cipher = d[32..];
        var clear = new byte[cipher.Length];
        try { using var a = new AesGcm(k.Key, 16); a.Decrypt(nonce, cipher, tag, clear); }
        catch { return; } // chiave/stanza diversa o relay pubblico malevolo: scarta
        int n = clear.Length / 2;
        if (n <= 0) return;
        var pcm = new short[n];
        Buffer.BlockCopy(clear, 0, pcm, 0, n * 2);
        AudioReceived?.Invoke(pcm);
    }

    /// <summary>
    /// Dispose only calls Stop.
    /// </summary>
    public void Dispose() => Stop();
}
