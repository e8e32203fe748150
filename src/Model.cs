/*
 * Declares the enumerations for the radio models, the network transports and the visual styles of
 * meters, slides, knobs and rocker switches that panels pick from.
 */
namespace CbSimulator;

public enum CbModel { Alan48, ZodiacM5034, GalaxyPluto, ColtExcalibur, HyGainV, MagnumS9, HamMultimode3, ElbexMaster34 }

/// <summary>CbNetwork transports, in the order NetworkWindow stores them.</summary>
public enum NetMode { Off, Lan, Server, PublicRelay }

public enum MeterKind { Alan, Zodiac, Galaxy, ColtSignal, ColtSwr, HyGain, Magnum, Ham }

public enum SlideKind { Silver, Dark, Chrome, PanelPull, Slide }

public enum KnobKind
{
    Metal, Ribbed, ChannelAlan, ChannelZodiac, GalaxyRing, GalaxyBar, ChannelGalaxy, ColtKnob, ChannelColt,
    HyRing, HyLever, HyLeverSkirt, ChannelHy, MagRing, MagKnob, ChannelMag, HamRing, HamKnob, ChannelHam
}

/// <summary>
/// The Zodiac panel builds both of its rockers with the Zodiac style.
/// </summary>
public enum SwitchKind { Alan, Zodiac }
