/*
 * Plain data classes that make up a project: a project holds tracks, each track holds timed
 * events, and an event is a marker, a PDF page turn or a MIDI message. Only EventType carries the
 * string enum converter, so only it is serialized by name; the other enums would be written as
 * numbers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Welrafen.WinForms.Models;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EventType
{
    Marker,
    PdfPage,
    Midi,
}

public enum PlayerAction
{
    Play,
    Pause,
    Stop,
    NextTrack,
    PreviousTrack,
    NextPage,
    PreviousPage,
}

public enum EndOfTrackMode
{
    Stop,
    Next,
}

public enum EndOfPlaylistMode
{
    Stop,
    Loop,
}

public sealed class TrackEventModel
{
    public string Name { get; set; } = string.Empty;
    public EventType Type { get; set; }
    public int TimeMs { get; set; }
    public int PdfPage { get; set; } = 1;
    public string MidiMessage { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public bool AutoColor { get; set; } = true;
    public string ColorHex { get; set; } = string.Empty;
}

public sealed class TrackModel
{
    public List<TrackEventModel> Events { get; set; } = new();
}

public sealed class AppProject
{
    public List<TrackModel> Tracks { get; set; } = new();
}
