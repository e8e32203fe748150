using System.Diagnostics;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CbSimulator.Tests;

/// <summary>Builds controllers the way the program does, on settings saved in a temporary folder.</summary>
static class Rig
{
    static Rig()
    {
        // ApplicationData follows XDG_CONFIG_HOME on Linux.
        var dir = Path.Combine(Path.GetTempPath(), "cbsim-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
    }

    /// <summary>Saves fresh settings (no audio devices: winmm does not exist here), then starts a controller on them.</summary>
    public static CbController Controller(Action<AppSettings>? set = null)
    {
        var s = new AppSettings { RxIn = "Nessuno", RxOut = "Nessuno", TxIn = "Nessuno", TxOut = "Nessuno" };
        set?.Invoke(s);
        s.Save();
        return new CbController();
    }

    public static bool Until(Func<bool> ok, int ms = 4000)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < ms) { if (ok()) return true; Thread.Sleep(10); }
        return ok();
    }

    /// <summary>Whether the station's engine hears network audio at any moment within ms.</summary>
    public static bool Hears(CbController c, int ms = 1500) => Until(() => c.Engine.NetActive, ms);

    /// <summary>PTT pressed and released: with the roger beep on, the release sends the beep.</summary>
    public static void Over(CbController c) { c.SetPtt(true); c.SetPtt(false); }
}
