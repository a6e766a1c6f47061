using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MaterialSkin.Controls;
using Welrafen.WinForms.Forms;
using Welrafen.WinForms.Models;
using Welrafen.WinForms.Services;
using Xunit;
using static Welrafen.Tests.FormAccess;

namespace Welrafen.Tests;

public class MidiTests
{
    [Fact]
    public void RecordMidi_TakesTheMessageFromTheDeviceInSettings()
    {
        var feed = Path.GetTempFileName();
        File.WriteAllText(feed, "B0 07 64\n");
        Environment.SetEnvironmentVariable("WELRAFEN_MIDI_IN", feed);
        using var form = new EventEditForm(new TrackEventModel { Name = "New Event" }, new AppSettings { MidiInputDevice = "Stand-in MIDI In" });

        CallAndWait(form, "RecordMidiAsync", Field<MaterialButton>(form, "_btnRecord"));

        Assert.Equal("B0 07 64", Field<MaterialTextBox2>(form, "_txtMidi").Text);
        Assert.Equal("Midi", Field<ComboBox>(form, "_cmbType").SelectedItem);
        Assert.Equal("MIDI Cue", Field<MaterialTextBox2>(form, "_txtName").Text);
    }

    [Fact]
    public async Task Capture_GivesNull_AtOnceForAnUnknownDevice_AndOnTimeout()
    {
        Environment.SetEnvironmentVariable("WELRAFEN_MIDI_IN", null);
        var unknown = MidiService.CaptureNextMessageAsync("No such device", TimeSpan.FromSeconds(30));
        // An unknown device returns before any await, so the task is already complete.
        Assert.True(unknown.IsCompleted);
        Assert.Null(await unknown);
        Assert.Null(await MidiService.CaptureNextMessageAsync("Stand-in MIDI In", TimeSpan.FromMilliseconds(200)));
    }
}
