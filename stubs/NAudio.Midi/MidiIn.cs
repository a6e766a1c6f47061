// Stand-in for NAudio.Midi's MIDI input (the real MidiIn calls winmm.dll, which only Windows has).
// One device, "Stand-in MIDI In". Each line of hex bytes (status first, e.g. "90 3C 7F") in the file or FIFO named by
// WELRAFEN_MIDI_IN becomes one MessageReceived of the started devices. No variable, no messages.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace NAudio.Midi;

public struct MidiInCapabilities
{
    public string ProductName { get; set; }
}

public class MidiInMessageEventArgs : EventArgs
{
    public MidiInMessageEventArgs(int rawMessage) => RawMessage = rawMessage;

    public int RawMessage { get; }
}

public class MidiIn : IDisposable
{
    private static readonly object Lock = new();
    private static Thread? _reader;
    private static event Action<int>? Incoming;

    public MidiIn(int deviceNo)
    {
    }

    public static int NumberOfDevices => 1;

    public static MidiInCapabilities DeviceInfo(int midiInDeviceNumber) => new() { ProductName = "Stand-in MIDI In" };

    public event EventHandler<MidiInMessageEventArgs>? MessageReceived;

    // One reader for the process follows the file as it grows, or the FIFO across writers; a line read while no device is started is dropped.
    public void Start()
    {
        var path = Environment.GetEnvironmentVariable("WELRAFEN_MIDI_IN");
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
        Incoming += Deliver;
        lock (Lock)
        {
            if (_reader != null) return;
            _reader = new Thread(() => Read(path!)) { IsBackground = true };
            _reader.Start();
        }
    }

    public void Stop() => Incoming -= Deliver;

    public void Dispose() => Stop();

    private void Deliver(int rawMessage) => MessageReceived?.Invoke(this, new MidiInMessageEventArgs(rawMessage));

    private static void Read(string path)
    {
        using var lines = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        while (true)
        {
            var line = lines.ReadLine();
            if (line == null)
            {
                Thread.Sleep(50);
                continue;
            }

            var bytes = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToInt32(b, 16));
            Incoming?.Invoke(bytes.Select((b, i) => b << (8 * i)).Sum());
        }
    }
}
