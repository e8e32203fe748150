namespace CbSimulator;

/// <summary>Gruppo di lavoro: nome (= stanza di rete), canale corrente ed etichette dei 40 canali.</summary>
public sealed class CbGroup
{
    /// <summary>
    /// The 40 CB channels in MHz, channel 1 first. Channels 23, 24 and 25 keep the band plan's
    /// order (27.255, 27.235, 27.245), so the list is not sorted.
    /// </summary>
    public static readonly string[] CbFreq =
    {
        "26.965", "26.975", "26.985", "27.005", "27.015", "27.025", "27.035", "27.055", "27.065", "27.075",
        "27.085", "27.105", "27.115", "27.125", "27.135", "27.155", "27.165", "27.175", "27.185", "27.205",
        "27.215", "27.225", "27.255", "27.235", "27.245", "27.265", "27.275", "27.285", "27.295", "27.305",
        "27.315", "27.325", "27.335", "27.345", "27.355", "27.365", "27.375", "27.385", "27.395", "27.405",
    };

    public string Name { get; set; } = "";
    public int Channel { get; set; } = 1;
    /// <summary>Etichetta per canale (1..40 → indice 0..39); di serie la frequenza.</summary>
    public string[] Labels { get; set; } = (string[])CbFreq.Clone();

    public static List<CbGroup> Defaults() =>
        Enumerable.Range(1, 4).Select(i => new CbGroup { Name = $"Gruppo {i}" }).ToList();
}
