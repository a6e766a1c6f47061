/*
 * Plain data classes holding settings: player behaviour, MIDI devices and key bindings; locally
 * stored splitter layout; and the login details LoginForm pre-fills and returns.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace Welrafen.WinForms.Models;

public sealed class AppSettings
{
    public EndOfTrackMode EndOfTrackMode { get; set; }
    public EndOfPlaylistMode EndOfPlaylistMode { get; set; }
    public bool FadePauseEnabled { get; set; } = true;
    public string MidiInputDevice { get; set; } = string.Empty;
    public string MidiOutputDevice { get; set; } = string.Empty;
    /// <summary>
    /// The default map binds seven actions to keys.
    /// </summary>
    public Dictionary<PlayerAction, Keys> KeyBindings { get; set; } = new()
    {
        [PlayerAction.Play] = Keys.MediaPlayPause,
        [PlayerAction.Pause] = Keys.Pause,
        [PlayerAction.Stop] = Keys.MediaStop,
        [PlayerAction.NextTrack] = Keys.PageDown,
        [PlayerAction.PreviousTrack] = Keys.PageUp,
        [PlayerAction.NextPage] = Keys.Right,
        [PlayerAction.PreviousPage] = Keys.Left,
    };
}

public sealed class AppLocalPreferences
{
    public string BaseDirectory { get; set; } = string.Empty;

    public int MainSplitterDistance { get; set; }
    public int PlaylistSplitterDistance { get; set; }
    public int TracksEventsSplitterDistance { get; set; }

    public double MainSplitterRatio { get; set; }
    public double PlaylistSplitterRatio { get; set; }
    public double TracksEventsSplitterRatio { get; set; }

    /// <summary>
    /// Sets all six splitter values back to 0, as in a fresh instance. BaseDirectory is left
    /// unchanged.
    /// </summary>
    public void ResetAppearance()
    {
        MainSplitterDistance = 0;
        PlaylistSplitterDistance = 0;
        TracksEventsSplitterDistance = 0;

        MainSplitterRatio = 0;
        PlaylistSplitterRatio = 0;
        TracksEventsSplitterRatio = 0;
    }
}

public sealed class RememberedCredentials
{
    public string Email { get; set; } = string.Empty;
    /// <summary>
    /// LoginForm stores an empty string here when remembering is turned off.
    /// </summary>
    public string Password { get; set; } = string.Empty;
    public bool Remember { get; set; }
    public string BaseUrl { get; set; } = "https://www.cuedeck.example/api";
    public bool IgnoreInvalidSsl { get; set; } = false;
}
