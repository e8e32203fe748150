/*
 * Keeps the state of several simulated CB radio models in the persisted settings object and drives
 * an audio engine and a network client from it. The constructor routes network audio into the
 * engine, then starts audio and network. Each setter clamps its value into S and calls Touch.
 * Touch runs Apply, which copies derived values (power, gains, ANL, PA, echo, roger beep) into the
 * engine, then refreshes the network room from RoomKey and raises Changed. Many setters also raise
 * Message with the Info text, and Dispose saves the settings before tearing down network and
 * engine.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using NAudio.Wave;

namespace CbSimulator;

/// <summary>Stato della radio + ponte fra audio e rete. Lato UI legge le proprietà e chiama i metodi.</summary>
public sealed class CbController : IDisposable
{
    // file roger per modello
    public static readonly string[] RogerFiles =
        { "roger_alan48.wav", "roger_zodiac_m5034.wav", "roger_galaxy_pluto.wav",
          "roger_colt_excalibur_ssb.wav", "roger_hygain_v.wav",
          "roger_magnum_s9.wav", "roger_ham_multimode3.wav", "roger_elbex_master34.wav" };
    /// <summary>
    /// HyGainV and any model not listed fall to the default arm, index 4, which is the Hy-Gain
    /// file.
    /// </summary>
    public static string RogerFileFor(CbModel m) => m switch
    {
        CbModel.Alan48 => RogerFiles[0], CbModel.ZodiacM5034 => RogerFiles[1],
        CbModel.GalaxyPluto => RogerFiles[2], CbModel.ColtExcalibur => RogerFiles[3],
        CbModel.MagnumS9 => RogerFiles[5], CbModel.HamMultimode3 => RogerFiles[6],
        CbModel.ElbexMaster34 => RogerFiles[7], _ => RogerFiles[4],
    };

    /// <summary>
    /// Settings are loaded once here; every property below reads and writes through S, and they are
    /// written back only in Dispose.
    /// </summary>
    public AppSettings S { get; } = AppSettings.Load();
    public CbAudioEngine Engine { get; } = new();
    public string AudioError { get; private set; } = "";
    public CbNetwork Net { get; } = new();

    public event Action? Changed;
    public event Action<string>? Message;   // toast (click scatto, scambio gruppo…)

    /// <summary>
    /// Roger files are ensured before the engine starts. The engine gets Net and the AudioReceived
    /// handler before RestartNet starts the network, so audio received from then on reaches the
    /// engine.
    /// </summary>
    public CbController()
    {
        CbAudioEngine.EnsureRogerFiles();
        Engine.Net = Net;
        Net.AudioReceived += Engine.FeedNetwork;
        RestartAudio();
        RestartNet();
    }

    public bool PttHeld { get; private set; }
    public bool PttLock { get; private set; }

    /// <summary>Eco 480CS: comando esterno (nave) — autopulsante virtuale, inserisce anche l'eco.</summary>
    public bool EchoPresent { get => S.EchoPresent; set { S.EchoPresent = value; Touch(); } }
    /// <summary>Pulsante ECHO sulla faccia della nave.</summary>
    public bool EchoOn { get => S.EchoOn; set { S.EchoOn = value; Touch(); } }
    /// <summary>Mix dell'eco nella voce 0–1 (= send di Mag-Echo).</summary>
    public double EchoLevel { get => S.EchoLevel; set { S.EchoLevel = Math.Clamp(value, 0, 1); Touch(); } }

    /// <summary>
    /// Only radios with equal keys share audio. Band and mode are appended only when they differ
    /// from the model's default, so defaults give the same key as a plain 40-channel set. For
    /// example, Galaxy band D (3) in AM (1) on channel 12 of group " Amici " gives "amici/12", the
    /// same as an Alan 48. Band A in USB gives "amici/12/bA/mUSB".
    /// </summary>
    public string RoomKey
    {
        get
        {
            // Trimming and lowercasing let group names that differ only in case or spacing meet.
            // EffChannel makes the Zodiac taps count as channels 9 or 19.
            string k = $"{Group.Name.Trim().ToLowerInvariant()}/{EffChannel}";
            if (S.Model == CbModel.GalaxyPluto)
            {
                if (S.GalBand != 3) k += "/b" + BandLetters[S.GalBand];
                if (S.GalMode != 1) k += "/m" + ModeNames[S.GalMode];
            }
            if (S.Model == CbModel.ColtExcalibur)
            {
                if (S.ColtBand != 1) k += "/b" + ColtBands[S.ColtBand];
                if (S.ColtMode != 1) k += "/m" + ColtModes[S.ColtMode];
            }
            if (S.Model == CbModel.HyGainV)
            {
                if (S.HyBand != 1) k += "/b" + HyBands[S.HyBand];
                if (S.HyMode != 3) k += "/m" + HyModes[S.HyMode];
            }
            if (S.Model == CbModel.MagnumS9)
            {
                if (S.MagBand != 3) k += "/b" + MagBands[S.MagBand];
                if (S.MagMode != 2) k += "/m" + MagModes[S.MagMode];
            }
            // The Elbex key uses the display text, so PA, FM, USB and LSB each get their own room
            // and AM adds nothing.
            if (S.Model == CbModel.ElbexMaster34) { if (ElbexModeText != "AM") k += "/m" + ElbexModeText; }
            if (S.Model == CbModel.HamMultimode3)
            {
                if (S.HamMode != 1) k += "/m" + HamModes[S.HamMode];
            }
            return k;
        }
    }
    /// <summary>
    /// The room is set after Start. Touch keeps it current afterwards.
    /// </summary>
    public void RestartNet() { Net.Start(S.NetMode, S.NetHost, S.NetPort); Net.Room = RoomKey; }
    public string NetStatus
    {
        get
        {
            // Checks are ordered: an error wins, then off, then a relay still connecting.
            // Otherwise the host shown is LAN, Public relay or the configured host name.
            if (Net.Error.Length > 0) return "Network: ERROR – " + Net.Error;
            if (Net.Mode == NetMode.Off) return "Network: off";
            if (Net.Mode == NetMode.PublicRelay && !Net.Connected) return "Network: connection to the public relay…";
            string host = Net.Mode == NetMode.Lan ? "LAN" : Net.Mode == NetMode.PublicRelay ? "Public relay" : S.NetHost;
            return $"network {host} · channel «{RoomKey}»" + (Engine.NetActive ? "   ◄ RECEIVE" : "");
        }
    }

    public bool Alan => S.Model == CbModel.Alan48;
    /// <summary>Alimentazione: per il Colt è il primo interruttore; per gli altri è il Volume a zero.</summary>
    public bool Power => S.Model == CbModel.ColtExcalibur ? S.SwColt[0] == 0 : S.Volume > 0.03;
    /// <summary>
    /// PttLock keeps transmitting without holding PTT, but nothing transmits without power.
    /// </summary>
    public bool Tx => Power && (PttHeld || PttLock);
    public bool Dim => Alan && S.SwAlan[0] == 1;
    /// <summary>
    /// Returns the live settings array, so SetSw writes straight into S. Models not named here
    /// (Hy-Gain, Magnum, Ham, Elbex) get SwZod.
    /// </summary>
    public int[] Sw => Alan ? S.SwAlan : S.Model == CbModel.GalaxyPluto ? S.SwGal : S.Model == CbModel.ColtExcalibur ? S.SwColt : S.SwZod;

    public double Volume { get => S.Volume; set { S.Volume = Math.Clamp(value, 0, 1); Touch(); } }
    public double Squelch { get => S.Squelch; set { S.Squelch = Math.Clamp(value, 0, 1); Touch(); } }
    public double RfGain { get => S.RfGain; set { S.RfGain = Math.Clamp(value, 0, 1); Touch(); } }
    public double MicGain { get => S.MicGain; set { S.MicGain = Math.Clamp(value, 0, 1); Touch(); } }

    /// <summary>
    /// CurrentGroup is kept in range by SetGroup. The Channel setter clamps to 1–40 because the
    /// label and frequency tables are indexed by Channel − 1.
    /// </summary>
    public CbGroup Group => S.Groups[S.CurrentGroup];
    public int Channel { get => Group.Channel; set { Group.Channel = Math.Clamp(value, 1, 40); Touch(); } }

    /// <summary>Zodiac: le due TACHE (9 / 19) cortocircuitano il selettore.</summary>
    public int EffChannel =>
        S.Model != CbModel.ZodiacM5034 ? Channel
        : S.SwZod[1] == 0 ? 9 : S.SwZod[1] == 1 ? 19 : Channel;

    /// <summary>
    /// Indexed by EffChannel − 1, so it relies on Labels having an entry for each channel 1–40.
    /// </summary>
    public string ChannelLabel => Group.Labels[EffChannel - 1];
    /// <summary>
    /// Used as the toast text after band, mode, channel and group changes, and as the status line.
    /// </summary>
    public string Info => S.Model == CbModel.GalaxyPluto
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  banda {BandLetters[S.GalBand]}  ·  {FreqText} MHz  ·  {ModeNames[S.GalMode]}"
        : S.Model == CbModel.ColtExcalibur
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  banda {ColtBands[S.ColtBand]}  ·  {ColtModes[S.ColtMode]}"
        : S.Model == CbModel.HyGainV
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  banda {HyBands[S.HyBand]}  ·  {HyModes[S.HyMode]}"
        : S.Model == CbModel.MagnumS9
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  banda {MagBands[S.MagBand]}  ·  {MagFreqText} MHz  ·  {MagModes[S.MagMode]}"
        : S.Model == CbModel.HamMultimode3
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  {HamModes[S.HamMode]}"
        : S.Model == CbModel.ElbexMaster34
        ? $"{Group.Name}  ·  CH {EffChannel:00}  ·  {ElbexModeText}"
        : $"{Group.Name}  ·  CH {EffChannel:00}  ·  {ChannelLabel}";

    // Magnum S9 — sintonia A…H
    public static readonly string[] MagBands = { "A", "B", "C", "D", "E", "F", "G", "H" };
    public static readonly string[] MagModes = { "PA", "FM", "AM", "USB", "LSB" };
    /// <summary>
    /// Bases are 0.45 MHz apart, and index 3 (band D) equals 26.965, the reference subtracted from
    /// the channel frequency.
    /// </summary>
    private static readonly double[] MagBase = { 25.615, 26.065, 26.515, 26.965, 27.415, 27.865, 28.315, 28.765 };
    /// <summary>
    /// Channel offset comes from the CB table relative to 26.965. Coarse spans ±10 kHz and fine ±2
    /// kHz around their centre 0.5. Example: MagCor 1.0 and MagFine 0.0 add (10 − 2)/1000 = 0.008
    /// MHz, and +10 also adds 0.010. This uses Channel, not EffChannel.
    /// </summary>
    public double MagFreqMHz => MagBase[S.MagBand] + (CbF[Channel - 1] - 26.965) + (S.MagPlus10 ? 0.010 : 0)
                                + ((S.MagCor - 0.5) * 20 + (S.MagFine - 0.5) * 4) / 1000;
    /// <summary>
    /// Three decimals here, against four for the Galaxy readout.
    /// </summary>
    public string MagFreqText => MagFreqMHz.ToString("00.000", CultureInfo.InvariantCulture);
    /// <summary>
    /// Band and mode are clamped to the lengths of their name arrays, keeping lookups in Info and
    /// RoomKey in range.
    /// </summary>
    public int MagBand { get => S.MagBand; set { S.MagBand = Math.Clamp(value, 0, 7); Touch(); Message?.Invoke(Info); } }
    public int MagMode { get => S.MagMode; set { S.MagMode = Math.Clamp(value, 0, 4); Touch(); Message?.Invoke(Info); } }
    public double MagFine { get => S.MagFine; set { S.MagFine = Math.Clamp(value, 0, 1); Touch(); } }
    public double MagCor { get => S.MagCor; set { S.MagCor = Math.Clamp(value, 0, 1); Touch(); } }
    public double MagPwr { get => S.MagPwr; set { S.MagPwr = Math.Clamp(value, 0, 1); Touch(); } }
    public double MagAmt { get => S.MagAmt; set { S.MagAmt = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>Mag-Echo: volume dell'eco (ripetitore a levetta).</summary>
    public double MagEchoVol { get => S.MagEchoVol; set { S.MagEchoVol = Math.Clamp(value, 0, 1); Touch(); } }
    public double MagEchoDel { get => S.MagEchoDel; set { S.MagEchoDel = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>
    /// The clamped position is also the index into the toast texts.
    /// </summary>
    public void SetMagNb(int pos) { S.MagNb = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(new[] { "NB spento", "NB", "NB+" }[S.MagNb]); }
    /// <summary>ROGER 0/2 — in trasmissione una nota viene emessa alla chiusura del PTT.</summary>
    public void SetMagRoger(bool on) { S.RogerBeep = on; Touch(); }
    /// <summary>TOP GUN MODULATOR — spinta del tono voce in trasmissione.</summary>
    public void SetMagTopGun(bool on) { S.MagTopGun = on; Touch(); Message?.Invoke(on ? "TOP GUN MODULATOR ON" : "TOP GUN MODULATOR OFF"); }
    /// <summary>Dimmer a tre posizioni (1..3).</summary>
    public void SetMagDim(int level) { S.MagDim = Math.Clamp(level, 1, 3); Touch(); }
    /// <summary>+10 kHz sulla frequenza.</summary>
    public void SetMagPlus10(bool on) { S.MagPlus10 = on; Touch(); Message?.Invoke(Info); }

    // Elbex Master 34 — sintonia = canale, niente bande
    public string ElbexModeText => S.ElbexSw3 == 2 ? "PA" : S.ElbexMode == 0 ? "AM" : S.ElbexMode == 1 ? "FM" : (S.ElbexSw3 == 0 ? "USB" : "LSB");
    /// <summary>Clarifier: trim ricevitore (centro = 0 Hz).</summary>
    public double ElbexClar { get => S.ElbexClar; set { S.ElbexClar = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>spento (0) / ANL (1) / NB (2).</summary>
    public void SetElbexSw1(int pos) { S.ElbexSw1 = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(new[] { "ANL / NB spenti", "ANL", "NB" }[S.ElbexSw1]); }
    /// <summary>MODE a tre: AM / FM / SSB (sotto-mode nel terzo tap).</summary>
    public void SetElbexMode(int pos) { S.ElbexMode = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(Info); }
    /// <summary>0 = USB, 1 = LSB, 2 = PA.</summary>
    public void SetElbexSw3(int pos) { S.ElbexSw3 = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(Info); }

    // Ham Multimode 3
    public static readonly string[] HamModes = { "FM", "AM", "USB", "LSB" };
    /// <summary>Modo del Ham Multimode 3 (ciclico): FM, AM, USB, LSB.</summary>
    public int HamMode { get => S.HamMode; set { S.HamMode = Math.Clamp(value, 0, 3); Touch(); Message?.Invoke(Info); } }
    /// <summary>
    /// Clarifier, tune and RF knobs are stored as 0–1. Only HamRf feeds Apply, and only through the
    /// DX/LOC scaling.
    /// </summary>
    public double HamClar { get => S.HamClar; set { S.HamClar = Math.Clamp(value, 0, 1); Touch(); } }
    public double HamTune { get => S.HamTune; set { S.HamTune = Math.Clamp(value, 0, 1); Touch(); } }
    public double HamRf { get => S.HamRf; set { S.HamRf = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>COMP: 0 ON, 1 = 4 W, 2 = 0.5 W.</summary>
    public void SetHamComp(int pos) { S.HamComp = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(new[] { "COMP ON", "4W", "0.5W" }[S.HamComp]); }
    /// <summary>
    /// Stored only; no toast, and Apply does not read it.
    /// </summary>
    public void SetHamClari(bool on) { S.HamClari = on; Touch(); }
    public void SetHamPa(bool on) { S.HamPa = on; Touch(); Message?.Invoke(on ? "PA attivo" : "PA disattivato"); }
    /// <summary>
    /// Ham ROGER shares the single RogerBeep flag with the other models.
    /// </summary>
    public void SetHamRoger(bool on) { S.RogerBeep = on; Touch(); }
    public void SetHamDx(bool dx) { S.HamDx = dx; Touch(); Message?.Invoke(dx ? "DX" : "LOC"); }
    /// <summary>
    /// Position 1 is the off position; Apply enables ANL for positions 0 and 2.
    /// </summary>
    public void SetHamNb(int pos) { S.HamNb = Math.Clamp(pos, 0, 2); Touch(); Message?.Invoke(new[] { "ANL + NB", "ANL / NB spenti", "ANL" }[S.HamNb]); }

    // Hy-Gain V
    public static readonly string[] HyBands = { "A", "B", "C", "D" };
    public static readonly string[] HyModes = { "CW", "LSB", "USB", "AM", "FM" };
    public int HyBand { get => S.HyBand; set { S.HyBand = Math.Clamp(value, 0, 3); Touch(); Message?.Invoke(Info); } }
    public int HyMode { get => S.HyMode; set { S.HyMode = Math.Clamp(value, 0, 4); Touch(); Message?.Invoke(Info); } }
    public double HyFine { get => S.HyFine; set { S.HyFine = Math.Clamp(value, 0, 1); Touch(); } }
    public double HyCoarse { get => S.HyCoarse; set { S.HyCoarse = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>
    /// Stores pos as given. Apply turns ANL on only for 0, so 1 and 2 both leave it off.
    /// </summary>
    public void SetHyNb(int pos) { S.HyNb = pos; Touch(); }                 // 0 ON·RCVR (ricezione) / 1 OFF / 2 ON·XMTR (trasmissione)
    /// <summary>
    /// The Peewit switch drives the same RogerBeep flag as the other models' roger keys.
    /// </summary>
    public void SetHyPeewit(bool on) { S.RogerBeep = on; Touch(); }
    public void ToggleHyPa() { S.HyPa = !S.HyPa; Touch(); Message?.Invoke(S.HyPa ? "PA attivo" : "PA disattivato"); }

    // Colt Excalibur SSB
    public static readonly string[] ColtBands = { "A", "B", "C", "D" };
    public static readonly string[] ColtModes = { "LSB", "AM", "USB", "FM" };
    /// <summary>
    /// Band and mode only feed Info and RoomKey; AM (1) and band B (1) are the defaults left out of
    /// the key.
    /// </summary>
    public int ColtBand { get => S.ColtBand; set { S.ColtBand = Math.Clamp(value, 0, 3); Touch(); Message?.Invoke(Info); } }
    public int ColtMode { get => S.ColtMode; set { S.ColtMode = Math.Clamp(value, 0, 3); Touch(); Message?.Invoke(Info); } }
    /// <summary>0 DX … 1 LOCAL.</summary>
    public int ColtAnt { get => S.ColtAnt; set { S.ColtAnt = Math.Clamp(value, 0, 1); Touch(); } }
    public double ColtCal { get => S.ColtCal; set { S.ColtCal = Math.Clamp(value, 0, 1); Touch(); } }
    public double ColtTune { get => S.ColtTune; set { S.ColtTune = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>Clarifier: trim ricevitore (centro = 0 Hz).</summary>
    public double ColtClar { get => S.ColtClar; set { S.ColtClar = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>Tasti-interruttori: 0 = HI, 1 = mid, 2 = LO.</summary>
    public void SetColtSw(int idx, int pos) { S.SwColt[idx] = pos; Touch(); }

    // Galaxy Pluto / GX1000
    public static readonly string[] BandLetters = { "A", "B", "C", "D", "E", "F" };
    public static readonly string[] ModeNames = { "FM", "AM", "USB", "LSB" };
    private static readonly double[] BandBase = { 25.615, 26.065, 26.515, 26.965, 27.415, 27.865 };
    /// <summary>
    /// Parsed once with the invariant culture from the group frequency strings. Indexed by Channel
    /// − 1.
    /// </summary>
    private static readonly double[] CbF = CbGroup.CbFreq.Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    /// <summary>
    /// Same scheme as MagFreqMHz, but the +10 kHz comes from key 3 of SwGal. Example: band B
    /// (26.065) on the 26.965 channel, knobs centred, +10 pressed: 26.065 + 0 + 0.010 = 26.075.
    /// </summary>
    public double FreqMHz => BandBase[S.GalBand] + (CbF[Channel - 1] - 26.965)
                             + (S.SwGal[3] == 1 ? 0.010 : 0)
                             + ((S.GalCoarse - 0.5) * 20 + (S.GalFine - 0.5) * 4) / 1000;
    /// <summary>
    /// Four decimals: 26.075 is shown as "26.0750".
    /// </summary>
    public string FreqText => FreqMHz.ToString("00.0000", CultureInfo.InvariantCulture);
    public int GalBand { get => S.GalBand; set { S.GalBand = Math.Clamp(value, 0, 5); Touch(); Message?.Invoke(Info); } }
    public int GalMode { get => S.GalMode; set { S.GalMode = Math.Clamp(value, 0, 3); Touch(); Message?.Invoke(Info); } }
    public double GalSwrCal { get => S.GalSwrCal; set { S.GalSwrCal = Math.Clamp(value, 0, 1); Touch(); } }
    public double GalFine { get => S.GalFine; set { S.GalFine = Math.Clamp(value, 0, 1); Touch(); } }
    public double GalCoarse { get => S.GalCoarse; set { S.GalCoarse = Math.Clamp(value, 0, 1); Touch(); } }
    /// <summary>0 = R.B (roger), 1 = NB/ANL, 2 = ON (contatore), 3 = +10 kHz, 4 = SWR, 5 = S/RF (tasti indipendenti).</summary>
    public void SetGal(int idx, bool pressed)
    {
        // Key 0 is R.B, so pressing it also sets the shared roger flag.
        S.SwGal[idx] = pressed ? 1 : 0;
        if (idx == 0) S.RogerBeep = pressed;
        Touch();
    }
    /// <summary>PA System toggle (riquadro giallo).</summary>
    public void TogglePa()
    {
        // The Galaxy PA has its own flag, which Apply maps to the engine's PA.
        S.GalPa = !S.GalPa;
        Touch();
        Message?.Invoke(S.GalPa ? "PA attivo (PULL)" : "PA disattivato");
    }
    /// <summary>
    /// The array written depends on the current model through Sw. Only the Zodiac tap switch (index
    /// 1) changes the effective channel, so only it toasts Info.
    /// </summary>
    public void SetSw(int idx, int pos) { Sw[idx] = pos; Touch(); if (S.Model == CbModel.ZodiacM5034 && idx == 1) Message?.Invoke(Info); }

    // ---- navigazione canali/gruppi ----
    public void StepChannel(int d)
    {
        // Wraps in both directions; the +40 undoes the negative remainder of C#'s %. From 40 with
        // d = 1: ((39 + 1) % 40 + 40) % 40 + 1 = 1. From 1 with d = −1: (−1 % 40 + 40) % 40 + 1 =
        // 40. It writes Group.Channel directly and plays the click itself.
        Group.Channel = ((Group.Channel - 1 + d) % 40 + 40) % 40 + 1;
        Engine.PlayClick();
        Touch();
        Message?.Invoke(Info);
    }
    public void StepGroup(int d)
    {
        // Same wrap-around as channels: the last group stepped by +1 goes to group 0.
        int n = S.Groups.Count;
        SetGroup(((S.CurrentGroup + d) % n + n) % n);
    }
    public void SetGroup(int idx)
    {
        // Clamps, so an out-of-range index selects the first or last group.
        S.CurrentGroup = Math.Clamp(idx, 0, S.Groups.Count - 1);
        Touch();
        Message?.Invoke(Info);
    }

    // ---- PTT / lock ----
    public void SetPtt(bool held) { if (PttHeld != held) { PttHeld = held; Touch(); } }
    /// <summary>
    /// Only the lock is toggled. Tx and the roger beep follow through Touch.
    /// </summary>
    public void ToggleLock() { PttLock = !PttLock; Touch(); Message?.Invoke(PttLock ? "PTT LOCK ATTIVO  (CTRL sinistro per rilasciare)" : "PTT LOCK DISATTIVATO"); }

    /// <summary>
    /// Touch then reapplies the whole per-model mapping and recomputes the room key for the new
    /// model.
    /// </summary>
    public void SetModel(CbModel m) { S.Model = m; Touch(); }

    public void RestartAudio()
    {
        // Start's returned text is kept in AudioError. Apply follows so the restarted engine gets
        // the current state.
        AudioError = Engine.Start(
            CbAudioEngine.InIndex(S.RxIn), CbAudioEngine.OutIndex(S.RxOut),
            CbAudioEngine.InIndex(S.TxIn), CbAudioEngine.OutIndex(S.TxOut));
        Apply();
    }

    /// <summary>
    /// Apply and the room update run before Changed, so UI handlers see engine and network already
    /// updated.
    /// </summary>
    public void Touch() { Apply(); Net.Room = RoomKey; Changed?.Invoke(); }

    /// <summary>
    /// Tx as seen by the previous Apply, used to detect the moment transmission stops.
    /// </summary>
    private bool lastTx;
    /// <summary>
    /// Common values are set first, then one branch per model overrides gains, ANL, filter, PA and,
    /// for the Magnum, echo.
    /// </summary>
    private void Apply()
    {
        var e = Engine;
        e.Power = Power;
        e.Volume = (float)S.Volume;
        e.Squelch = (float)S.Squelch;
        e.Noise = S.Noise;
        e.RogerFile = RogerFileFor(S.Model);
        // The external echo needs both the unit present and its ECHO button on.
        e.EchoOn = S.EchoPresent && S.EchoOn;
        e.EchoAmount = (float)S.EchoLevel;
        e.Tx = Tx;

        if (Alan)
        {
            e.RfGain = (float)S.RfGain;
            e.MicGain = (float)S.MicGain;
            e.Anl = S.SwAlan[1] == 0;
            e.Fil = S.SwAlan[2] == 0;
            e.Pa = S.SwAlan[3] == 1;
        }
        else if (S.Model == CbModel.GalaxyPluto)
        {
            e.RfGain = (float)S.RfGain;
            e.MicGain = (float)S.MicGain;
            e.Anl = S.SwGal[1] == 1;      // NB
            e.Fil = false;
            e.Pa = S.GalPa;                 // PA System
        }
        else if (S.Model == CbModel.HyGainV)
        {
            e.RfGain = (float)S.RfGain;
            // The Hy-Gain uses a fixed mic gain and ignores MicGain.
            e.MicGain = 0.6f;
            e.Anl = S.HyNb == 0;
            e.Fil = false;
            e.Pa = S.HyPa;
        }
        else if (S.Model == CbModel.ElbexMaster34)
        {
            e.RfGain = (float)S.RfGain;
            e.MicGain = (float)S.MicGain;
            e.Anl = S.ElbexSw1 != 0;         // posizione 0 = spento
            e.Fil = false;
            e.Pa = S.ElbexSw3 == 2;
        }
        else if (S.Model == CbModel.HamMultimode3)
        {
            // LOC scales RF to 40%: HamRf 0.5 gives 0.2 in LOC and 0.5 in DX.
            e.RfGain = (float)(S.HamRf * (S.HamDx ? 1.0 : 0.4));  // LOC riduce l'RF
            // COMP position 0 gives 0.85, 4 W gives 0.60, and 0.5 W gives 0.45.
            e.MicGain = S.HamComp == 0 ? 0.85f : S.HamComp == 1 ? 0.60f : 0.45f;
            e.Anl = S.HamNb != 1;             // ANL nella 1ª e 3ª posizione
            e.Fil = false;
            e.Pa = S.HamPa;
        }
        else if (S.Model == CbModel.MagnumS9)
        {
            e.RfGain = (float)S.RfGain;
            // TOP GUN multiplies by 1.3 and caps at 1: MicGain 0.8 gives 1.04, stored as 1.0.
            e.MicGain = (float)Math.Min(1.0, S.MicGain * (S.MagTopGun ? 1.30 : 1.0));
            e.Anl = S.MagNb > 0;             // posizione 0 = spento
            e.Fil = false;
            e.Pa = S.MagMode == 0;            // PA
            // A Mag-Echo volume above 0.05 forces the echo on at that level, whatever the external
            // echo settings. At or below 0.05, the common echo setting stays.
            if (S.MagEchoVol > 0.05) { e.EchoOn = true; e.EchoAmount = (float)S.MagEchoVol; }
        }
        else if (S.Model == CbModel.ColtExcalibur)
        {
            e.RfGain = (float)S.RfGain;
            e.MicGain = (float)S.MicGain;
            // Either NB switch in position 0 enables the engine's ANL.
            e.Anl = S.SwColt[1] == 0 || S.SwColt[2] == 0;  // NB LIM / NB WIDE
            e.Fil = false;
            e.Pa = S.SwColt[3] == 1;        // PA ON
        }
        else // Zodiac M-5034
        {
            // The Zodiac has no RF or mic controls here, so both gains are fixed. Switch 0 selects
            // ANL (0) or Call (2), which acts as PA.
            e.RfGain = 1f;
            e.MicGain = 0.6f;
            e.Anl = S.SwZod[0] == 0;      // ANL in posizione 1
            e.Fil = false;
            e.Pa = S.SwZod[0] == 2;          // Call
        }

        // roger beep sulla chiusura del PTT
        bool txNow = Tx;
        // Fires only on the Apply where Tx goes from true to false, for example when PTT is
        // released or the lock is dropped. It is skipped when power is off or PA is active. Since
        // lastTx is updated on every Apply, later Touch calls do not repeat it.
        if (lastTx && !txNow && S.RogerBeep && Power && !e.Pa) e.PlayRogerBeep();
        lastTx = txNow;
    }

    public void Dispose()
    {
        // Settings are saved first, so they are written before network and engine disposal runs.
        S.Save();
        Net.Dispose();
        Engine.Dispose();
    }
}
