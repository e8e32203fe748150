/*
 * Tests audio passing between CbController instances in LAN mode and through the relay mode
 * pointed at a local MQTT broker, and checks the network status text. In place of a microphone,
 * Speak feeds a generated tone into the engine's private OnTx by reflection, so the voice path
 * needs no capture device.
 */
using System.Net;
using System.Reflection;
using MQTTnet.Server;
using NAudio.Wave;

namespace CbSimulator.Tests;

public class NetworkTests
{
    /// <summary>
    /// Settings hook: LAN mode with the roger beep turned on.
    /// </summary>
    static void Lan(AppSettings s) { s.NetMode = 1; s.RogerBeep = true; }

    [Fact]
    public void Talk_over_the_lan()
    {
        using var a = Rig.Controller(Lan);
        using var b = new CbController();
        b.Channel = 2;
        Rig.Over(a);
        Assert.False(Rig.Hears(b), "another channel hears nothing");

        b.Channel = 1;
        Rig.Over(a);
        Assert.True(Rig.Until(() => b.Engine.NetActive && b.Engine.RxLevel > 0 && b.Engine.SquelchOpen));
    }

    [Fact]
    public async Task Talk_over_the_public_relay()
    {
        var factory = new MqttServerFactory();
        // The broker listens only on loopback port 1883, the host and port the relay settings
        // below point at.
        var options = factory.CreateServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(1883).Build();
        using var broker = factory.CreateMqttServer(options);
        await broker.StartAsync();
        try
        {
            using var a = Rig.Controller(s => { s.NetMode = 3; s.NetHost = "127.0.0.1"; s.NetPort = 1883; s.RogerBeep = true; });
            using var b = new CbController();
            using var other = new CbController();
            // Group 1 puts this listener in a different group from a and b.
            other.SetGroup(1);
            Assert.True(Rig.Until(() => a.Net.Connected && b.Net.Connected && other.Net.Connected));
            Thread.Sleep(1200);   // the relay subscribes to the room on its next pass

            Rig.Over(a);
            Assert.True(Rig.Hears(b, 4000));
            Assert.False(Rig.Hears(other, 500), "another group hears nothing");
        }
        finally { await broker.StopAsync(); }
    }

    /// <summary>Stands in for the microphone: WaveInEvent calls the engine's OnTx with each captured block.</summary>
    static void Speak(CbController c)
    {
        var onTx = typeof(CbAudioEngine).GetMethod("OnTx", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // 1440 samples at 48 kHz is 30 ms, or 2880 bytes. At 1 kHz that is 30 whole cycles with a
        // peak of 10000.
        var block = new byte[1440 * 2];
        for (int i = 0; i < 1440; i++)
            BitConverter.GetBytes((short)(Math.Sin(2 * Math.PI * 1000 * i / 48000.0) * 10000)).CopyTo(block, i * 2);
        // Ten blocks 30 ms apart give about 300 ms of tone.
        for (int n = 0; n < 10; n++)
        {
            // The sender is passed as null; only the event args carry the block.
            onTx.Invoke(c.Engine, new object?[] { null, new WaveInEventArgs(block, block.Length) });
            Thread.Sleep(30);
        }
    }

    [Fact]
    public void Transmit_voice_only_on_air()
    {
        using var a = Rig.Controller(s => s.NetMode = 1);
        using var b = new CbController();
        Speak(a);
        // With no PTT, the tone must not reach the other set.
        Assert.False(Rig.Hears(b, 300), "PTT released");

        a.SetSw(3, 1);                          // Alan: PA
        a.SetPtt(true);
        Speak(a);
        Assert.False(Rig.Hears(b, 300), "PA keeps the voice on the set's own speaker");

        // PTT is still held from above, so leaving PA puts the voice on air.
        a.SetSw(3, 0);
        Speak(a);
        Assert.True(Rig.Hears(b, 300));
        Assert.True(a.Engine.TxLevel > 0);
    }

    [Fact]
    public void NetStatus_tells_off_connected_and_errors()
    {
        using var c = Rig.Controller();
        Assert.Equal("Network: off", c.NetStatus);

        c.S.NetMode = 1;
        c.RestartNet();
        Assert.Equal("network LAN · channel «gruppo 1/1»", c.NetStatus);

        // A label over 63 characters fails in the resolver itself, with no query sent.
        c.S.NetMode = 2;
        // A 70-character label exceeds the 63-character limit per label.
        c.S.NetHost = new string('x', 70) + ".example";
        c.RestartNet();
        Assert.StartsWith("Network: ERROR – ", c.NetStatus);
        // After the failure, the network falls back to NetMode.Off.
        Assert.Equal(NetMode.Off, c.Net.Mode);
    }
}
