/*
 * Startup: reads settings and remembered credentials from JSON under the roaming application-data
 * folder, shows the login dialog, saves the credentials it hands back, then edits the project's
 * first event and prints it as JSON if saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Welrafen.WinForms.Forms;
using Welrafen.WinForms.Models;

namespace Welrafen.WinForms;

public static class Program
{
    private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welrafen");

    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        var settings = Load<AppSettings>(Path.Combine(Folder, "settings.json"));
        var login = new LoginForm(Load<RememberedCredentials>(Path.Combine(Folder, "credentials.json")));
        if (login.ShowDialog() != DialogResult.OK) return;
        Save(Path.Combine(Folder, "credentials.json"), login.RememberCredentials);

        // Offline or with no events, a fresh New Event is edited; it belongs to no project.
        var ev = login.LoadedProject?.Tracks.SelectMany(t => t.Events).FirstOrDefault() ?? new TrackEventModel { Name = "New Event" };
        using var editor = new EventEditForm(ev, settings);
        if (editor.ShowDialog() == DialogResult.OK) Console.WriteLine(JsonSerializer.Serialize(ev));
    }

    /// <summary>
    /// A missing file or JSON null gives a new T; malformed JSON throws.
    /// </summary>
    public static T Load<T>(string path) where T : new() =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();

    public static void Save<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value));
    }
}
