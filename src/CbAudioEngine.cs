/*
 * Simulates the audio path of a CB radio on NAudio, using 48 kHz mono 16-bit PCM throughout.
 * Received audio comes from one of three sources: a capture device, the network (8 kHz, upsampled
 * here), or blocks of silence from an idle timer. Each source enters ProcessRx, which holds rxLock
 * while it adds QRM hiss, applies RF gain, squelch, FIL and ANL, and mixes in the echo monitor,
 * roger beep and click before queueing the block to the RX output. Microphone blocks go through
 * OnTx: gain, limiter and optional echo, then to the TX output (or to the RX output in PA mode)
 * and, as 8 kHz packets, to Net. Start opens the devices and the timer, and Stop or Dispose
 * releases them; the public volatile fields are set from other threads and read once per block.
 */
using System.IO;
using System.Net.Sockets;
using NAudio.Wave;

namespace CbSimulator;

public sealed class CbAudioEngine : IDisposable
{
    /// <summary>
    /// Buffer sizes below are derived from this rate, e.g. Rate * 140 / 1000 = 6720 samples of echo
    /// delay.
    /// </summary>
    private const int Rate = 48000;
    /// <summary>
    /// Two bytes per sample, which is why every handler divides BytesRecorded by 2.
    /// </summary>
    private static readonly WaveFormat Fmt = new(Rate, 16, 1);

    private WaveInEvent? rxIn, txIn;
    private WaveOutEvent? rxOut, txOut;
    /// <summary>
    /// Null when the device index was -2 or opening failed; every write uses ?. so a missing output
    /// just drops the block.
    /// </summary>
    private BufferedWaveProvider? rxBuf, txBuf;
    /// <summary>
    /// Used only inside ProcessRx, under rxLock.
    /// </summary>
    private readonly Random rnd = new();

    // filtri e squelch
    private float lpState, hpState;
    /// <summary>
    /// Squelch hang time in ms: set to 200 while the level is above threshold, otherwise reduced by
    /// each block's duration.
    /// </summary>
    private int holdMs;

    // --- simulazione: eco + QRM -------------------------------------------
    public volatile bool Noise = true;          // rumore di fondo continuo
    /// <summary>
    /// Scales both signal and hiss; in ProcessRx 1.0 gives 10^(10/20) ≈ 3.16× on the signal and 0
    /// gives −30 dB.
    /// </summary>
    public volatile float RfGain = 1.0f;        // guadagno RF
    /// <summary>
    /// Mapped in OnTx to 10^((MicGain*30−10)/20); the default 0.6 gives +8 dB, about 2.51×.
    /// </summary>
    public volatile float MicGain = 0.6f;       // guadagno microfono TX
    /// <summary>
    /// 140 ms delay line = 6720 samples.
    /// </summary>
    private readonly float[] ecBuf = new float[Rate * 140 / 1000];
    /// <summary>
    /// Comb lengths in samples, i.e. repeat periods of about 28.9, 37.0 and 41.1 ms at 48 kHz.
    /// </summary>
    private readonly float[][] combs = { new float[1387], new float[1777], new float[1973] };
    private readonly int[] combPos = new int[3];
    private int ecPos;
    /// <summary>
    /// Set while echo is processed; lets OnTx clear the delay lines once after TX ends, so the next
    /// transmission does not start with the old tail.
    /// </summary>
    private bool echoDirty;
    /// <summary>
    /// Filled by PushMonitor on the TX capture thread and drained by ProcessRx; both do so under
    /// rxLock.
    /// </summary>
    private readonly float[] monRing = new float[4800]; // 100 ms, differita fissa
    /// <summary>
    /// monR is the oldest sample; the write slot is derived as (monR + monCount) % length.
    /// </summary>
    private int monR, monCount;
    /// <summary>
    /// Environment.TickCount of the last network packet, written by FeedNetwork and read by
    /// NetActive from the capture and timer threads.
    /// </summary>
    private volatile int lastNetMs;
    /// <summary>
    /// Last 8 kHz sample of the previous packet, so interpolation continues across packet
    /// boundaries.
    /// </summary>
    private float prev8;
    /// <summary>
    /// qrmEnv drifts toward a random qrmTarget in 0..1; qrmHold is the ms left before a new target
    /// is picked.
    /// </summary>
    private float qrmEnv, qrmTarget;
    private int qrmHold;
    private float nLp, nHp;
    /// <summary>
    /// Pending samples mixed into the RX output, with a playhead; null when nothing is pending.
    /// </summary>
    private float[]? beepBuf;
    private int beepPos;
    private float[]? clickBuf;
    private int clickPos;
    /// <summary>
    /// Guards the RX-side mutable state: filter and noise states, QRM, monitor ring, beep/click
    /// buffers, prev8 and rnd.
    /// </summary>
    private readonly object rxLock = new();
    private System.Threading.Timer? idleTimer;
    private readonly System.Diagnostics.Stopwatch idleSw = new();

    /// <summary>
    /// The RX path is audible only when Power &amp;&amp; !Tx; OnTx sends audio only when both are
    /// true.
    /// </summary>
    public volatile bool Power, Tx, Anl, Fil, Pa;
    public volatile float Volume = 0.7f, Squelch = 0.2f;
    /// <summary>
    /// Meters in 0..1, smoothed per block.
    /// </summary>
    public volatile float RxLevel, TxLevel;
    public volatile bool SquelchOpen;

    /// <summary>
    /// When null or in NetMode.Off, nothing is sent to the network.
    /// </summary>
    public CbNetwork? Net;

    // eco (volatili: letti nel thread audio TX ad ogni blocco)
    public volatile bool EchoOn;
    /// <summary>
    /// Also drives echo feedback as 0.15 + 0.45 * amt; the default 0.85 gives 0.5325.
    /// </summary>
    public volatile float EchoAmount = 0.85f;
    /// <summary>
    /// Read on each PlayRogerBeep and resolved under AssetsDir.
    /// </summary>
    public volatile string RogerFile = "roger_alan48.wav"; // assets del carattere corrente

    /// <summary>
    /// Two fixed labels come first, then device product names in NAudio order; InIndex maps a
    /// chosen name back.
    /// </summary>
    public static List<string> InputDevices()
    {
        var l = new List<string> { "Predefinito", "Nessuno" };
        for (int i = 0; i < WaveIn.DeviceCount; i++) l.Add(WaveIn.GetCapabilities(i).ProductName);
        return l;
    }

    public static List<string> OutputDevices()
    {
        var l = new List<string> { "Predefinito", "Nessuno" };
        for (int i = 0; i < WaveOut.DeviceCount; i++) l.Add(WaveOut.GetCapabilities(i).ProductName);
        return l;
    }

    // mappa nome -> indice NAudio (-1 = predefinito, -2 = nessuno)
    public static int InIndex(string name)
    {
        // "Nessuno" maps to -2, which Start skips (it opens only indices >= -1); any other unknown
        // name, including "Predefinito", falls through to -1, the default device; when names
        // repeat, the first match wins.
        if (name == "Nessuno") return -2;
        for (int i = 0; i < WaveIn.DeviceCount; i++) if (WaveIn.GetCapabilities(i).ProductName == name) return i;
        return -1;
    }

    public static int OutIndex(string name)
    {
        // Same mapping as InIndex, over output devices.
        if (name == "Nessuno") return -2;
        for (int i = 0; i < WaveOut.DeviceCount; i++) if (WaveOut.GetCapabilities(i).ProductName == name) return i;
        return -1;
    }

    /// <summary>Restituisce testo errori per i dispositivi che non si sono potuti aprire.</summary>
    public string Start(int rxInDev, int rxOutDev, int txInDev, int txOutDev)
    {
        // Releases any earlier devices, timer and buffers, so Start can be called again to switch
        // devices.
        Stop();
        var errs = new System.Text.StringBuilder();

        // Each device gets its own try, so one failure is reported and the others still open.
        try
        {
            // -1 (default) and real indices pass; -2 skips this output.
            if (rxOutDev >= -1)
            {
                // 400 ms at 96000 bytes/s = 38400 bytes; with DiscardOnBufferOverflow, excess data
                // is dropped instead of throwing.
                rxBuf = new BufferedWaveProvider(Fmt) { DiscardOnBufferOverflow = true, BufferDuration = TimeSpan.FromMilliseconds(400) };
                rxOut = new WaveOutEvent { DeviceNumber = rxOutDev, DesiredLatency = 100 };
                rxOut.Init(rxBuf);
                rxOut.Play();
            }
        }
        catch (Exception ex)
        {
            errs.AppendLine($"Uscita RX: {ex.Message}");
            // Nulled so later ?.AddSamples calls skip this output.
            rxOut = null; rxBuf = null;
        }

        try
        {
            if (txOutDev >= -1)
            {
                txBuf = new BufferedWaveProvider(Fmt) { DiscardOnBufferOverflow = true, BufferDuration = TimeSpan.FromMilliseconds(400) };
                txOut = new WaveOutEvent { DeviceNumber = txOutDev, DesiredLatency = 100 };
                txOut.Init(txBuf);
                txOut.Play();
            }
        }
        catch (Exception ex)
        {
            errs.AppendLine($"Uscita TX: {ex.Message}");
            txOut = null; txBuf = null;
        }

        try
        {
            if (rxInDev >= -1)
            {
                // 30 ms buffers give 1440 samples per callback, which OnTx turns into 240 samples
                // at 8 kHz.
                rxIn = new WaveInEvent { DeviceNumber = rxInDev, WaveFormat = Fmt, BufferMilliseconds = 30 };
                rxIn.DataAvailable += OnRx;
                rxIn.StartRecording();
            }
        }
        catch (Exception ex) { errs.AppendLine($"Ingresso RX: {ex.Message}"); rxIn = null; }

        try
        {
            if (txInDev >= -1)
            {
                txIn = new WaveInEvent { DeviceNumber = txInDev, WaveFormat = Fmt, BufferMilliseconds = 30 };
                txIn.DataAvailable += OnTx;
                txIn.StartRecording();
            }
        }
        catch (Exception ex) { errs.AppendLine($"Ingresso TX (microfono): {ex.Message}"); txIn = null; }

        // Restarted so the first IdleTick measures from now.
        idleSw.Restart();
        // Same 30 ms period as the capture blocks.
        idleTimer = new System.Threading.Timer(_ => IdleTick(), null, 30, 30);
        // An empty string means every requested device opened.
        return errs.ToString().Trim();
    }

    public void Stop()
    {
        // The timer goes first, so IdleTick stops feeding; each disposal swallows its own error so
        // the rest still run.
        try { idleTimer?.Dispose(); } catch { }
        idleTimer = null;
        try { rxIn?.Dispose(); } catch { }
        try { txIn?.Dispose(); } catch { }
        try { rxOut?.Dispose(); } catch { }
        try { txOut?.Dispose(); } catch { }
        rxIn = txIn = null; rxOut = txOut = null; rxBuf = txBuf = null;
        // Meters are zeroed so the UI stops showing stale levels.
        RxLevel = TxLevel = 0; SquelchOpen = false;
    }

    // --- DSP eco ----------------------------------------------------------

    /// <summary>Eco: riga di ritardo ~140 ms con feedback + riverbero a 3 pettini.</summary>
    private float EchoProcess(float x, float amt)
    {
        // Read before write: this slot holds the sample from 6720 calls ago.
        float delayed = ecBuf[ecPos];
        // Feedback 0.15 + 0.45*amt: with amt 0.85 it is 0.5325, so each repeat is about −5.5 dB;
        // it stays below 1 while amt is below about 1.89.
        ecBuf[ecPos] = x + delayed * (0.15f + 0.45f * amt);
        if (++ecPos == ecBuf.Length) ecPos = 0;

        float rev = 0;
        for (int c = 0; c < 3; c++)
        {
            float[] b = combs[c];
            float outp = b[combPos[c]];
            // Fixed comb feedback 0.55, so each comb tail decays independently of amt.
            b[combPos[c]] = x + outp * 0.55f;
            if (++combPos[c] == b.Length) combPos[c] = 0;
            rev += outp;
        }
        // The dry signal is always passed at full level; with amt 0 the output equals x, though
        // the delay lines keep filling.
        return x + delayed * 0.75f * amt + rev * 0.17f * amt;
    }

    private void EchoReset()
    {
        // Clears all delay state so the next echo starts silent.
        Array.Clear(ecBuf);
        foreach (var b in combs) Array.Clear(b);
        ecPos = 0; Array.Clear(combPos);
    }

    private void PushMonitor(float[] s)
    {
        // When the ring is full, the oldest sample is dropped by advancing monR, so it keeps the
        // newest 100 ms.
        lock (rxLock)
            foreach (var v in s)
            {
                if (monCount == monRing.Length) { monR = (monR + 1) % monRing.Length; monCount--; }
                // E.g. monR 4790 and monCount 20 write to index 10.
                monRing[(monR + monCount) % monRing.Length] = v;
                monCount++;
            }
    }

    /// <summary>Vero se la rete ha inviato audio negli ultimi 300 ms.</summary>
    public bool NetActive => Environment.TickCount - lastNetMs < 300;

    private void OnRx(object? s, WaveInEventArgs e)
    {
        // A 30 ms block is 2880 bytes, so n = 1440.
        int n = e.BytesRecorded / 2;
        // While network audio arrived in the last 300 ms, local capture is ignored so both sources
        // do not drive ProcessRx at once.
        if (n <= 0 || NetActive) return;
        var f = new float[n];
        // Little-endian int16 scaled to −1..1.
        for (int i = 0; i < n; i++) f[i] = BitConverter.ToInt16(e.Buffer, i * 2) / 32768.0f;
        ProcessRx(f, false, false);
    }

    /// <summary>Audio ricevuto dalla rete (8 kHz mono): su-campiona a 48 k e instrada nella catena radio.</summary>
    public void FeedNetwork(short[] pcm8k)
    {
        if (pcm8k.Length == 0) return;
        // Computed before lastNetMs is updated.
        bool wasIdle = !NetActive;
        // NetActive subtracts TickCount values in int arithmetic, which still gives the right
        // difference when the counter wraps.
        lastNetMs = Environment.TickCount;
        // 6× upsampling: 8 kHz → 48 kHz.
        var f = new float[pcm8k.Length * 6];
        lock (rxLock)
            for (int i = 0; i < pcm8k.Length; i++)
            {
                float v = pcm8k[i] / 32768.0f;
                // Fractions 1/6..6/6 from prev8 to v, so the sixth output equals v; e.g. prev8 0
                // and v 0.6 give 0.1, 0.2, … 0.6.
                for (int k = 0; k < 6; k++) f[i * 6 + k] = prev8 + (v - prev8) * (k + 1) / 6.0f; // interpolazione lineare
                prev8 = v;
            }
        // carrier true raises the measured level to at least −42 dB, simulating an open carrier.
        ProcessRx(f, true, wasIdle);
    }

    /// <summary>Se nessuna sorgente fornisce audio, alimenta blocchi di silenzio al ritmo del sample rate,
    /// così rumore, beep e clic continuano a essere riprodotti.</summary>
    private void IdleTick()
    {
        // Feeds only when there is no RX capture, an RX output exists and no network audio;
        // otherwise the stopwatch restarts so elapsed time does not pile up.
        if (rxIn != null || rxBuf == null || NetActive) { idleSw.Restart(); return; }
        double ms = idleSw.Elapsed.TotalMilliseconds;
        idleSw.Restart();
        // Samples for the elapsed time, clamped to 48 (1 ms) … 9600 (200 ms); a normal 30 ms tick
        // gives 1440.
        int n = (int)Math.Clamp(ms * Rate / 1000.0, 48, 9600);
        // A silent block still advances QRM, hiss and squelch hang, and drains beep, click and
        // monitor.
        ProcessRx(new float[n], false, false);
    }

    /// <summary>Clic del commutatore di canale,
    /// aggiunto nel blocco audio al prossimo giro di ProcessRx.</summary>
    public void PlayClick()
    {
        // 1440 samples (30 ms).
        var t = new float[Rate * 30 / 1000];
        void Burst(int offset, double amp)
        {
            // 576 samples per burst; samples past the buffer end are cut.
            int len = Rate * 12 / 1000;
            for (int i = 0; i < len && offset + i < t.Length; i++)
            {
                // Decay time constant 2.2 ms (105.6 samples); by 12 ms the envelope is about
                // e^−5.45 ≈ 0.004.
                double env = Math.Exp(-i / (Rate * 2.2 / 1000.0));
                // Random.Shared: rnd belongs to ProcessRx, which uses it under rxLock on another thread.
                double noise = Random.Shared.NextDouble() * 2 - 1;
                double tone = Math.Sin(2 * Math.PI * 1500 * i / Rate);
                double low = Math.Sin(2 * Math.PI * 380 * i / Rate);
                t[offset + i] += (float)((noise * 0.55 + tone * 0.45 + low * 0.35) * env * amp);
            }
        }
        Burst(0, 0.55);
        // The second burst starts at 9 ms (sample 432) and is added over the first burst's tail.
        Burst(Rate * 9 / 1000, 0.28);
        // Replaces any click still playing; ProcessRx starts it on its next block.
        lock (rxLock) { clickBuf = t; clickPos = 0; }
    }

    /// <summary>Campioni roger embedded (48 kHz mono 16-bit), caricati una sola volta.</summary>
    private static float[]? hySample;
    /// <summary>
    /// Set before loading, so a missing or mismatched resource is not retried and later calls
    /// return the cached result, possibly null.
    /// </summary>
    private static bool hyLoaded;
    private static float[]? magSample;
    private static bool magLoaded;

    private static float[]? LoadHySample()
    {
        if (hyLoaded) return hySample;
        hyLoaded = true;
        try
        {
            using var s = typeof(CbAudioEngine).Assembly.GetManifestResourceStream("hygain_roger.wav");
            if (s == null) return null;
            using var r = new WaveFileReader(s);
            // No conversion: only 48 kHz mono 16-bit is accepted.
            if (r.WaveFormat.SampleRate != Rate || r.WaveFormat.Channels != 1 || r.WaveFormat.BitsPerSample != 16)
                return null;
            byte[] raw = new byte[r.Length];
            // The sample count comes from the bytes actually read, not from the buffer size.
            int samples = r.Read(raw, 0, raw.Length) / 2;
            var f = new float[samples];
            for (int i = 0; i < samples; i++) f[i] = BitConverter.ToInt16(raw, i * 2) / 32768.0f;
            hySample = f;
        }
        catch { hySample = null; }
        return hySample;
    }

    private static float[]? LoadMagSample()
    {
        if (magLoaded) return magSample;
        // Same one-shot pattern as LoadHySample, for the magnum resource.
        magLoaded = true;
        try
        {
            using var s = typeof(CbAudioEngine).Assembly.GetManifestResourceStream("magnum_roger.wav");
            if (s == null) return null;
            using var r = new WaveFileReader(s);
            if (r.WaveFormat.SampleRate != Rate || r.WaveFormat.Channels != 1 || r.WaveFormat.BitsPerSample != 16)
                return null;
            byte[] raw = new byte[r.Length];
            int samples = r.Read(raw, 0, raw.Length) / 2;
            var f = new float[samples];
            for (int i = 0; i < samples; i++) f[i] = BitConverter.ToInt16(raw, i * 2) / 32768.0f;
            magSample = f;
        }
        catch { magSample = null; }
        return magSample;
    }

    /// <summary>Risorsa embedded (mono 48 kHz 16-bit); null se assente o in altro formato.</summary>
    private static float[]? LoadEmbedded(string res)
    {
        // Not cached: each call reads and decodes the resource again.
        try
        {
            using var s = typeof(CbAudioEngine).Assembly.GetManifestResourceStream(res);
            if (s == null) return null;
            using var r = new WaveFileReader(s);
            if (r.WaveFormat.SampleRate != Rate || r.WaveFormat.Channels != 1 || r.WaveFormat.BitsPerSample != 16)
                return null;
            byte[] raw = new byte[r.Length];
            int samples = r.Read(raw, 0, raw.Length) / 2;
            var f = new float[samples];
            for (int i = 0; i < samples; i++) f[i] = BitConverter.ToInt16(raw, i * 2) / 32768.0f;
            return f;
        }
        catch { return null; }
    }

    /// <summary>Cartella Assets accanto all'eseguibile.</summary>
    public static string AssetsDir => Path.Combine(AppContext.BaseDirectory, "Assets");

    /// <summary>Scrive in Assets\*.wav i file roger mancanti (da risorse embedded, peewit per l'Hy-Gain, altrimenti beep standard).</summary>
    public static void EnsureRogerFiles()
    {
        // One try covers the whole loop, so an IO error stops writing the remaining files;
        // LoadRoger then falls back to StandardBeepSamples for any that are missing.
        try
        {
        Directory.CreateDirectory(AssetsDir);
        foreach (var file in CbController.RogerFiles)
        {
            string dest = Path.Combine(AssetsDir, file);
            // Existing files are never overwritten, so a replaced WAV is kept.
            if (File.Exists(dest)) continue;
            // The HyGain roger falls back to the synthesized peewit; models with no match, or a
            // failed load, fall through to the standard beep below.
            float[]? src = file == CbController.RogerFileFor(CbModel.HyGainV) ? LoadHySample() ?? PeewitSamples()
                : file == CbController.RogerFileFor(CbModel.MagnumS9) ? LoadMagSample()
                : file == CbController.RogerFileFor(CbModel.HamMultimode3) ? LoadEmbedded("ham_roger.wav")
                : file == CbController.RogerFileFor(CbModel.ElbexMaster34) ? LoadEmbedded("elbex_roger.wav")
                : null;
            src ??= StandardBeepSamples();
            // Disposed per file, which finalizes the WAV header.
            using var wr = new WaveFileWriter(dest, new WaveFormat(Rate, 16, 1));
            var pcm = new short[src.Length];
            for (int i = 0; i < src.Length; i++)
                pcm[i] = (short)(Math.Clamp(src[i], -1f, 1f) * 32767f);
            wr.WriteSamples(pcm, 0, pcm.Length);
        }
        }
        catch { /* assets non scrivibili: roger standard in codice */ }
    }

    /// <summary>
    /// Keyed by file name; null results are cached too, so an unreadable file is not parsed again
    /// until its write time changes.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, (DateTime ts, float[]? samples)> rogerCache = new();

    /// <summary>Roger dagli Assets: mono 48 kHz. Cache per data di modifica; null se assente/non leggibile.</summary>
    private static float[]? LoadRoger(string file)
    {
        try
        {
            string path = Path.Combine(AssetsDir, file);
            if (!File.Exists(path)) return null;
            // Compared exactly, so editing the file invalidates its entry.
            var ts = File.GetLastWriteTimeUtc(path);
            // The lock covers only lookup and store, not decoding; two concurrent callers may both
            // decode, and the last store wins.
            lock (rogerCache)
                if (rogerCache.TryGetValue(file, out var c) && c.ts == ts) return c.samples;
            float[]? s = ReadWavMono48(path);
            lock (rogerCache) rogerCache[file] = (ts, s);
            return s;
        }
        catch { return null; }
    }

    /// <summary>WAV → mono 48 kHz float, max ~3 s.</summary>
    private static float[]? ReadWavMono48(string path)
    {
        // Exceptions propagate to LoadRoger's catch, which returns null.
        using var r = new WaveFileReader(path);
        ISampleProvider sp = r.ToSampleProvider();
        // Stereo is downmixed; more than two channels is rejected.
        if (sp.WaveFormat.Channels == 2) sp = new NAudio.Wave.SampleProviders.StereoToMonoSampleProvider(sp);
        else if (sp.WaveFormat.Channels > 2) return null;
        if (sp.WaveFormat.SampleRate != Rate)
            sp = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(sp, Rate);
        var acc = new System.Collections.Generic.List<float>();
        var buf = new float[4800];
        int n;
        // The 3 s cap (144000 samples) is checked per 4800-sample chunk, so the result can exceed
        // it by up to 4799 samples.
        while ((n = sp.Read(buf, 0, buf.Length)) > 0 && acc.Count < Rate * 3)
            for (int i = 0; i < n; i++) acc.Add(Math.Clamp(buf[i], -1f, 1f));
        // An empty file gives null, so the caller uses the standard beep.
        return acc.Count > 0 ? acc.ToArray() : null;
    }

    private static float[] StandardBeepSamples()
    {
        // 9600 samples.
        const int n = Rate / 5; // 200 ms
        var a = new float[n];
        for (int i = 0; i < n; i++)
        {
            // 240-sample (5 ms) attack, 480-sample (10 ms) release; e.g. i = 120 gives 0.5.
            double env = Math.Min(1.0, Math.Min(i / 240.0, (n - i) / 480.0));
            a[i] = (float)(Math.Sin(2 * Math.PI * 1800 * i / Rate) * env * 0.55);
        }
        return a;
    }

    /// <summary>Fischio a due tratti modulati in frequenza (1→1.5 kHz, poi 1.45→2.95 kHz), 330 ms in totale.</summary>
    private static float[] PeewitSamples()
    {
        // 15840 samples.
        int total = Rate * 330 / 1000;
        var a = new float[total];
        // The phase is accumulated per sample, so the frequency sweep has no phase jumps.
        double phase = 0;
        for (int i = 0; i < total; i++)
        {
            double t = i * 1000.0 / Rate;
            double f = 0, env = 0;
            // Outside 0–120 ms and 145–300 ms, f and env are 0, giving silence with the phase
            // held.
            if (t < 120) { double s = t / 120; f = 1000 + 500 * s; env = Math.Min(1, Math.Min(t / 6, (120 - t) / 14)); }
            else if (t is >= 145 and < 300) { double s = (t - 145) / 155; f = 1450 + 1500 * Math.Pow(s, 1.4); env = Math.Min(1, Math.Min((t - 145) / 6, (300 - t) / 20)); }
            phase += 2 * Math.PI * f / Rate;
            a[i] = (float)(Math.Sin(phase) * env * 0.55);
        }
        return a;
    }

    public void PlayRogerBeep()
    {
        // The TX buffer and Net are captured now; the background task uses these copies.
        var tb = txBuf;          // uscita TX locale
        var net = Net;
        var wav = LoadRoger(RogerFile) ?? StandardBeepSamples();
        // Volume 0.7 gives 0.79; any Volume >= 1 gives 1.0.
        float lv = 0.3f + 0.7f * Math.Min(1f, Volume); // segue il volume
        lock (rxLock)
        {
            // Only the local RX copy is scaled; it replaces any unfinished beep, while TX output
            // and network get the unscaled samples.
            beepBuf = wav.Select(v => v * lv).ToArray();
            beepPos = 0;
        }
        // Fire-and-forget; errors inside are swallowed.
        _ = Task.Run(() =>
            {
                try
                {
                    if (tb != null)
                    {
                        var b = new byte[wav.Length * 2];
                        for (int i = 0; i < wav.Length; i++)
                        {
                            short v = (short)(wav[i] * 32767f);
                            b[i * 2] = (byte)(v & 0xFF); b[i * 2 + 1] = (byte)(v >> 8 & 0xFF);
                        }
                        // Fed as the output drains, since the buffer holds only 400 ms and a roger can be 3 s.
                        for (int o = 0; o < b.Length; o += 2880)
                        {
                            // 2880 bytes = 30 ms; the wait below ends early if txBuf no longer
                            // refers to tb.
                            int n = Math.Min(2880, b.Length - o);
                            while (tb == txBuf && tb.BufferLength - tb.BufferedBytes < n) Thread.Sleep(10);
                            tb.AddSamples(b, o, n);
                        }
                    }
                    // alla rete: stessi campioni ridotti 48 → 8 kHz, a 30 ms/pacchetto
                    if (net != null && net.Mode != NetMode.Off)
                        for (int off = 0; off < wav.Length; off += 1440)
                        {
                            // 240 samples = 30 ms at 8 kHz, taken from 1440 input samples.
                            var pkt = new short[240];
                            for (int i = 0; i < 240; i++)
                            {
                                float acc = 0;
                                for (int k = 0; k < 6; k++)
                                {
                                    int j = off + i * 6 + k;
                                    if (j < wav.Length) acc += wav[j];
                                }
                                // Plain 6-sample average; past the end of wav the missing samples
                                // count as zero.
                                pkt[i] = (short)((acc / 6f) * 32767f);
                            }
                            net.SendAudio(pkt);
                            // One packet per 30 ms, so the remote side receives it at real-time
                            // rate.
                            Thread.Sleep(30); // pacing in tempo reale
                        }
                }
                catch { /* ignora */ }
            });
    }

    /// <summary>
    /// All three RX sources end here; every state change happens under rxLock, and each block is
    /// queued to rxBuf even when squelch is closed, as silence plus any pending mixes.
    /// </summary>
    private void ProcessRx(float[] raw, bool carrier, bool _)
    {
        lock (rxLock)
        {
            int n = raw.Length;
            // Meters, QRM and squelch are still updated when RX is muted.
            bool open = Power && !Tx;

            // evoluzione del QRM (autonoma: avanza anche a blocchi silenziosi)
            float dtMs = 1000f * n / Rate;
            bool noise = Noise;
            // A 30 ms block subtracts 30.
            qrmHold -= (int)dtMs;
            // A new target in 0..1 is picked every 400–2899 ms.
            if (qrmHold <= 0) { qrmTarget = (float)rnd.NextDouble(); qrmHold = 400 + rnd.Next(2500); }
            // Each 30 ms block closes 30/700 ≈ 4.3 % of the gap.
            qrmEnv += (qrmTarget - qrmEnv) * Math.Min(1.0f, dtMs / 700.0f);
            // −52 to −34 dB, plus ±1.5 dB jitter per block.
            float noiseDb = -52f + 18f * qrmEnv + ((float)rnd.NextDouble() - 0.5f) * 3f;
            // At −34 dB the base factor is 0.2; at −52 dB it is 0.2·10^(−18/20) ≈ 0.025, then
            // scaled by 0.4–1.0 from RfGain.
            float noiseAmp = 0.2f * MathF.Pow(10, (noiseDb + 34) / 20f) * (0.4f + 0.6f * RfGain);
            float rfAmp = MathF.Pow(10, (RfGain * 40f - 30f) / 20f);

            var src = new float[n];
            double sum = 0;
            for (int i = 0; i < n; i++) { float v = raw[i] * rfAmp; src[i] = v; sum += v * v; }
            // Every caller passes n ≥ 1 (OnRx and FeedNetwork return on empty input, IdleTick
            // sends at least 48), so the mean is defined.
            float rms = (float)Math.Sqrt(sum / n);
            // The 1e-7 term maps digital silence to −140 dB instead of −∞.
            float db = 20f * MathF.Log10(rms + 1e-7f);
            if (carrier) db = Math.Max(db, -42f);            // simula portante aperta
            // Maps −80..−10 dB onto 0..1.
            float raw01 = Math.Clamp((db + 80f) / 70f, 0f, 1f);
            // The noise floor shows on the meter scaled by 0.6; e.g. −52 dB gives (18/70)·0.6 ≈
            // 0.154.
            if (noise) raw01 = Math.Max(raw01, Math.Clamp((noiseDb + 70f) / 70f * 0.6f, 0f, 1f));
            // Fast rise (0.7 toward the new value), slow fall (0.1 per block).
            RxLevel = open ? (raw01 > RxLevel ? RxLevel * 0.3f + raw01 * 0.7f : RxLevel * 0.9f + raw01 * 0.1f) : 0;
            // Squelch compares against the louder of signal and noise floor.
            float level = noise ? Math.Max(db, noiseDb) : db;

            float sq = Squelch;
            bool sqOpen;
            // Below 0.03 the squelch is fully open, with no hang logic.
            if (sq < 0.03f) sqOpen = true;
            else
            {
                // sq 0.2 gives −72 dB; sq 1.0 gives −20 dB.
                float thr = -85f + sq * 65f;
                if (level > thr) holdMs = 200; else holdMs = Math.Max(0, holdMs - (int)dtMs);
                sqOpen = holdMs > 0;
            }
            // The indicator also needs a signal above −65 dB, so noise alone can pass audio
            // without lighting it.
            SquelchOpen = open && sqOpen && db > -65f;

            // Starts zeroed: when muted the block is silence, and the mixes below add onto it.
            var outb = new byte[n * 2];
            if (open && sqOpen)
            {
                // Volume 0.7 gives 1.96.
                float amp = Volume * Volume * 4f; // curva più sensitiva
                // ANL clips at 2.5× the block RMS, never below 0.02.
                float limit = Math.Max(0.02f, rms * 2.5f);
                bool fil = Fil, anl = Anl;
                // Stronger signals mask hiss: −30 dB or louder gives 0.15; −50 dB or quieter gives
                // 1.
                float hissGain = Math.Clamp((-30f - db) / 20f, 0.15f, 1f);
                for (int i = 0; i < n; i++)
                {
                    float v = src[i];
                    if (fil)
                    {
                        // Low-pass (0.28) minus a slower low-pass (0.03) acts as a band-pass;
                        // states persist across blocks.
                        lpState += 0.28f * (v - lpState);
                        hpState += 0.03f * (lpState - hpState);
                        v = lpState - hpState;
                    }
                    if (anl) v = Math.Clamp(v, -limit, limit);
                    if (noise)
                    {
                        // White noise shaped with the same difference of two one-pole filters.
                        float w = (float)rnd.NextDouble() * 2 - 1;
                        nLp += 0.35f * (w - nLp);
                        nHp += 0.015f * (nLp - nHp);
                        float hiss = (nLp - nHp) * 2.2f * noiseAmp;
                        v += hiss * hissGain;
                    }
                    // Hiss is added before volume, so Volume scales it too.
                    v = Math.Clamp(v * amp, -1f, 1f);
                    short s16 = (short)(v * 32767f);
                    outb[i * 2] = (byte)(s16 & 0xFF); outb[i * 2 + 1] = (byte)(s16 >> 8 & 0xFF);
                }
            }

            // monitor dell'eco con ritardo fisso, mixato all'uscita RX
            if (monCount > 0)
            {
                // Volume 0.7 gives 0.504.
                float mg = 0.6f * Math.Min(1f, Volume * 1.2f);
                // Mixed even during TX, when outb is silent, so the echo tail is heard locally;
                // leftover samples wait for the next block.
                for (int i = 0; i < n && monCount > 0; i++)
                {
                    short cur = (short)(outb[i * 2] | outb[i * 2 + 1] << 8);
                    float v = Math.Clamp(cur / 32768f + monRing[monR] * mg, -1f, 1f);
                    monR = (monR + 1) % monRing.Length;
                    monCount--;
                    short s16 = (short)(v * 32767f);
                    outb[i * 2] = (byte)(s16 & 0xFF); outb[i * 2 + 1] = (byte)(s16 >> 8 & 0xFF);
                }
            }
            // beep roger
            if (beepBuf != null)
            {
                // The playhead persists across blocks; the beep is mixed even when squelch is
                // closed.
                for (int i = 0; i < n && beepPos < beepBuf.Length; i++, beepPos++)
                {
                    short cur = (short)(outb[i * 2] | outb[i * 2 + 1] << 8);
                    float v = Math.Clamp(cur / 32768f + beepBuf[beepPos], -1f, 1f);
                    short s16 = (short)(v * 32767f);
                    outb[i * 2] = (byte)(s16 & 0xFF); outb[i * 2 + 1] = (byte)(s16 >> 8 & 0xFF);
                }
                if (beepPos >= beepBuf.Length) beepBuf = null;
            }
            // clic interruttore (dopo roger)
            if (clickBuf != null)
            {
                // Mixed after the roger, into the same clamped sum.
                for (int i = 0; i < n && clickPos < clickBuf.Length; i++, clickPos++)
                {
                    short cur = (short)(outb[i * 2] | outb[i * 2 + 1] << 8);
                    float v = Math.Clamp(cur / 32768f + clickBuf[clickPos], -1f, 1f);
                    short s16 = (short)(v * 32767f);
                    outb[i * 2] = (byte)(s16 & 0xFF); outb[i * 2 + 1] = (byte)(s16 >> 8 & 0xFF);
                }
                if (clickPos >= clickBuf.Length) clickBuf = null;
            }
            // With no RX output the block is dropped, but all state has still advanced.
            rxBuf?.AddSamples(outb, 0, outb.Length);
        }
    }

    private void OnTx(object? s, WaveInEventArgs e)
    {
        int n = e.BytesRecorded / 2;
        if (n <= 0) return;
        // When not transmitting, the meter is zeroed and the echo lines are cleared once.
        if (!Tx || !Power) { TxLevel = 0; if (echoDirty) { EchoReset(); echoDirty = false; } return; }
        float gain = MathF.Pow(10, (MicGain * 30f - 10f) / 20f);
        bool pa = Pa;                                  // PA: usa il proprio altoparlante
        bool echo = EchoOn;                            // Eco: su RX e alla radio remota
        float amt = EchoAmount;
        // The local echo monitor is used only with echo on and PA off.
        float[]? echoMon = !echo || pa ? null : new float[n];
        // PA routes the block to rxBuf; Volume 0.7 gives 1.05.
        float paGain = pa ? Volume * 1.5f : 1f;        // PA: segue il volume
        var outb = new byte[n * 2];
        float peak = 0;
        // 1440 samples give 240; nothing is sent to the network in PA mode.
        short[]? net8k = !pa && Net != null && Net.Mode != NetMode.Off ? new short[n / 6] : null;
        // The accumulator resets each block, so trailing samples when n is not a multiple of 6 are
        // dropped.
        float acc = 0; int ai = 0;
        for (int i = 0; i < n; i++)
        {
            float v = BitConverter.ToInt16(e.Buffer, i * 2) / 32768.0f * gain;
            float a = Math.Abs(v);
            if (a > peak) peak = a;
            // The peak is taken before this clamp, so the meter can show overload (capped at 1
            // below).
            v = Math.Clamp(v, -0.95f, 0.95f);             // limitatore del microfono
            if (echo)
            {
                v = Math.Clamp(EchoProcess(v, amt), -0.95f, 0.95f);
                echoDirty = true;
                if (echoMon != null) echoMon[i] = v;       // monitor locale dell'eco
            }
            // Applied after the monitor copy, so the monitor does not follow PA gain.
            v *= paGain;
            if (net8k != null)                            // accumula a 8 kHz (media di 6 campioni)
            {
                acc += v;
                if (++ai == 6)
                {
                    // ai reaches 6 at i = 5, 11, …, so t = 0, 1, ….
                    int t = i / 6;
                    if (t < net8k.Length) net8k[t] = (short)(Math.Clamp(acc / 6, -1f, 1f) * 32767f);
                    acc = 0; ai = 0;
                }
            }
            short s16 = (short)(Math.Clamp(v, -1f, 1f) * 32767f);
            outb[i * 2] = (byte)(s16 & 0xFF); outb[i * 2 + 1] = (byte)(s16 >> 8 & 0xFF);
        }
        if (echoMon != null) PushMonitor(echoMon);
        // net8k exists only when Net was set at the start of this block.
        if (net8k != null) Net!.SendAudio(net8k);
        peak = Math.Min(1f, peak);
        // Instant rise, then decay to 80 % per block toward the new peak.
        TxLevel = peak > TxLevel ? peak : TxLevel * 0.8f + peak * 0.2f;
        (pa ? rxBuf : txBuf)?.AddSamples(outb, 0, outb.Length);
    }

    /// <summary>
    /// Same as Stop, so Start can reopen the engine afterwards.
    /// </summary>
    public void Dispose() => Stop();
}
