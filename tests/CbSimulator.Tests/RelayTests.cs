/*
 * Launches the relay as a child process on a fixed port, then checks that an over from a networked
 * controller reaches a second controller only once both are on the same channel. The relay process
 * tree is killed in the finally block even when an assertion fails.
 */
using System.Diagnostics;

namespace CbSimulator.Tests;

public class RelayTests
{
    const int Port = 47810;

    /// <summary>Starts the CbRelay stand-in as users do, and waits for its start line.</summary>
    static Process StartRelay()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "CbSimulator.slnx"))) root = Path.GetDirectoryName(root)!;
        var p = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project {Path.Combine(root, "stubs", "CbRelay")} -- {Port}")
        { RedirectStandardOutput = true })!;
        // Reading the first output line blocks until the relay prints its port, so controllers
        // connect only after it has started.
        Assert.Contains(Port.ToString(), p.StandardOutput.ReadLine());
        return p;
    }

    [Fact]
    public void Two_stations_talk_through_the_server()
    {
        using var relay = StartRelay();
        try
        {
            using var a = Rig.Controller(s => { s.NetMode = 2; s.NetHost = "127.0.0.1"; s.NetPort = Port; s.RogerBeep = true; });
            using var b = new CbController();
            b.Channel = 2;
            Thread.Sleep(200);
            Rig.Over(a);
            Assert.False(Rig.Hears(b), "another channel hears nothing");

            b.Channel = 1;
            Thread.Sleep(200);
            Rig.Over(a);
            Assert.True(Rig.Hears(b));
            // Checks that the status text names the relay host and the channel group.
            Assert.StartsWith("network 127.0.0.1 · channel «gruppo 1/1»", b.NetStatus);
        }
        finally { relay.Kill(true); }
    }
}
