/*
 * Holds every value the user can change in the simulator as plain properties. Load reads them once
 * from indented JSON in the roaming application-data folder, and Save writes them back whole. The
 * property initializers are the defaults: System.Text.Json keeps them for any key the file lacks,
 * so a file missing some properties still loads with the rest filled in. Load is the only place
 * that repairs anything, and it repairs only the group list.
 */
using System.IO;
using System.Text.Json;

namespace CbSimulator;

/// <summary>Impostazioni salvate in %APPDATA%\CbSimulator\settings.json.</summary>
public sealed class AppSettings
{
    /// <summary>
    /// With no initializer, the model starts at CbModel's zero value.
    /// </summary>
    public CbModel Model { get; set; }
    // Valori di serie del motore audio.
    public double Volume { get; set; } = 0.7;
    public double Squelch { get; set; } = 0.2;
    public double RfGain { get; set; } = 1;
    public double MicGain { get; set; } = 0.6;
    public bool Noise { get; set; } = true;
    public bool SwrAlarm { get; set; }
    public bool RogerBeep { get; set; }
    public bool EchoPresent { get; set; }
    public bool EchoOn { get; set; }
    public double EchoLevel { get; set; } = 0.85;

    /// <summary>
    /// Each instance gets its own list from CbGroup.Defaults, so two instances never share groups.
    /// The tests expect four groups from it.
    /// </summary>
    public List<CbGroup> Groups { get; set; } = CbGroup.Defaults();
    /// <summary>
    /// Kept as an index rather than a name, so MainWindow can pass it straight to the group
    /// selector's SelectedIndex.
    /// </summary>
    public int CurrentGroup { get; set; }

    // Interruttori per modello. Zodiac: CB e OFF (0 fisserebbe il canale 9).
    public int[] SwAlan { get; set; } = new int[4];
    public int[] SwZod { get; set; } = { 1, 2 };
    public int[] SwGal { get; set; } = new int[6];
    public int[] SwColt { get; set; } = new int[6];

    // Banda e modo di serie (quelli che RoomKey non aggiunge); manopole di sintonia al centro.
    public int GalBand { get; set; } = 3;
    public int GalMode { get; set; } = 1;
    public double GalSwrCal { get; set; } = 0.5;
    public double GalFine { get; set; } = 0.5;
    public double GalCoarse { get; set; } = 0.5;
    public bool GalPa { get; set; }

    public int ColtBand { get; set; } = 1;
    public int ColtMode { get; set; } = 1;
    public int ColtAnt { get; set; }
    public double ColtCal { get; set; } = 0.5;
    public double ColtTune { get; set; } = 0.5;
    public double ColtClar { get; set; } = 0.5;

    public int HyBand { get; set; } = 1;
    public int HyMode { get; set; } = 3;
    public double HyFine { get; set; } = 0.5;
    public double HyCoarse { get; set; } = 0.5;
    public int HyNb { get; set; }
    public bool HyPa { get; set; }

    public int MagBand { get; set; } = 3;
    public int MagMode { get; set; } = 2;
    public double MagFine { get; set; } = 0.5;
    public double MagCor { get; set; } = 0.5;
    public double MagPwr { get; set; }
    public double MagAmt { get; set; }
    public double MagEchoVol { get; set; }   // sopra 0.05 accende l'eco
    public double MagEchoDel { get; set; }
    public int MagNb { get; set; }
    public bool MagTopGun { get; set; }
    public int MagDim { get; set; } = 3;
    public bool MagPlus10 { get; set; }

    public double ElbexClar { get; set; } = 0.5;
    public int ElbexSw1 { get; set; }
    public int ElbexMode { get; set; }
    public int ElbexSw3 { get; set; }

    public int HamMode { get; set; } = 1;
    public double HamClar { get; set; } = 0.5;
    public double HamTune { get; set; } = 0.5;
    public double HamRf { get; set; } = 1;
    public int HamComp { get; set; }
    public bool HamClari { get; set; }
    public bool HamPa { get; set; }
    public bool HamDx { get; set; } = true;
    public int HamNb { get; set; }

    /// <summary>0 off, 1 LAN, 2 custom UDP server, 3 public relay (NetworkWindow's order).</summary>
    public int NetMode { get; set; }
    public string NetHost { get; set; } = "";
    /// <summary>
    /// Taken from CbNetwork.DefaultPort, so a fresh file and the network code start on the same
    /// port.
    /// </summary>
    public int NetPort { get; set; } = CbNetwork.DefaultPort;

    // Dispositivi audio per nome (CbAudioEngine.InputDevices / OutputDevices).
    public string RxIn { get; set; } = "Predefinito";
    /// <summary>
    /// These names are matched as text against the device lists. If a stored name is not in a list,
    /// MainWindow shows that list's first entry but leaves the stored name unchanged until the user
    /// picks one.
    /// </summary>
    public string RxOut { get; set; } = "Predefinito";
    public string TxIn { get; set; } = "Predefinito";
    public string TxOut { get; set; } = "Predefinito";

    /// <summary>
    /// Built again on every use. Load and Save both go through it, and only Save creates the
    /// folder.
    /// </summary>
    private static string FilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CbSimulator", "settings.json");

    /// <summary>
    /// A missing or unreadable file gives the defaults. At least one group is always left, because
    /// StepGroup divides by the group count.
    /// </summary>
    public static AppSettings Load()
    {
        AppSettings s;
        // The ?? covers a file holding the JSON literal null, which deserializes to null instead
        // of throwing. Any read or parse failure, such as a missing file or malformed content,
        // lands in the catch, which gives a fresh instance with every default.
        try { s = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new(); }
        catch { s = new(); }
        // Catches both a null list (a JSON "Groups": null) and an empty one.
        if (s.Groups is not { Count: > 0 }) s.Groups = CbGroup.Defaults();
        return s;
    }

    public void Save()
    {
        // CreateDirectory does nothing when the folder already exists, so Save can run again and
        // again.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // Serializes this whole object, so every public property with a getter and a setter ends
        // up in the file.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
