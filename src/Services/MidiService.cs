/*
 * Listens on the MIDI input whose product name matches exactly and returns its first message as
 * hex bytes, or null when no device matches or the timeout passes first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Midi;

namespace Welrafen.WinForms.Services;

public static class MidiService
{
    public static async Task<string?> CaptureNextMessageAsync(string deviceName, TimeSpan timeout)
    {
        var device = Enumerable.Range(0, MidiIn.NumberOfDevices).Where(i => MidiIn.DeviceInfo(i).ProductName == deviceName).DefaultIfEmpty(-1).First();
        if (device < 0) return null;

        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var input = new MidiIn(device);
        input.MessageReceived += (_, e) => received.TrySetResult(Format(e.RawMessage));
        input.Start();
        // Whichever finishes first decides; the device is stopped in both cases.
        var first = await Task.WhenAny(received.Task, Task.Delay(timeout));
        input.Stop();
        return first == received.Task ? received.Task.Result : null;
    }

    // A short message packs status, data1 and data2 from the low byte up; the status tells how many bytes it has.
    private static string Format(int raw)
    {
        var status = raw & 0xFF;
        // Statuses 0xC0 to 0xDF, 0xF1 and 0xF3 give 2 bytes, 0xF6 and up give 1, the rest 3: raw
        // 0x7F3C90 has status 0x90 and prints 90 3C 7F.
        var length = (status & 0xE0) == 0xC0 || status is 0xF1 or 0xF3 ? 2 : status >= 0xF6 ? 1 : 3;
        return string.Join(" ", Enumerable.Range(0, length).Select(i => ((raw >> (8 * i)) & 0xFF).ToString("X2")));
    }
}
