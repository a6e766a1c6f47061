using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Welrafen.WinForms;
using Welrafen.WinForms.Forms;
using Welrafen.WinForms.Models;
using Welrafen.WinForms.Services;
using WelrafenApi;
using Xunit;
using static Welrafen.Tests.FormAccess;

namespace Welrafen.Tests;

public class LoginTests
{
    [Fact]
    public void GoodLogin_LoadsTheAccountsProject()
    {
        var apiUrl = StartApi();
        // These e-mail and password must match an entry in accounts.json beside the test binary,
        // whose project is expected to have one track with events Intro and Page 2.
        using var form = new LoginForm(new RememberedCredentials { Email = "demo@welrafen.test", Password = "show-time", Remember = true, BaseUrl = apiUrl });

        CallAndWait(form, "DoLoginAsync");

        Assert.Equal((DialogResult.OK, true, false), (form.DialogResult, form.IsOnlineAuthenticated, form.ContinueOffline));
        Assert.Equal(new[] { "Intro", "Page 2" }, form.LoadedProject!.Tracks.Single().Events.Select(e => e.Name));
        Assert.Equal(EventType.PdfPage, form.LoadedProject.Tracks[0].Events[1].Type);
        Assert.Equal(("show-time", apiUrl), (form.RememberCredentials.Password, form.RememberCredentials.BaseUrl));
        form.SyncService!.Dispose();
    }

    [Fact]
    public void RefusedLogin_GivesTheServersMessage_AndAnUnreachableServerThrows()
    {
        var apiUrl = StartApi();
        using var sync = new RemoteSyncService(apiUrl, false);
        var refused = sync.TryLoginAndLoadProject("demo@welrafen.test", "wrong");
        Assert.Equal((false, "Wrong e-mail or password.", (AppProject?)null), (refused.Ok, refused.Message, refused.Project));

        // A port that was just free has no listener, so the connection is refused and the
        // exception escapes TryLoginAndLoadProject.
        using var unreachable = new RemoteSyncService($"http://127.0.0.1:{FreePort()}/api", false);
        Assert.ThrowsAny<Exception>(() => unreachable.TryLoginAndLoadProject("demo@welrafen.test", "show-time"));
    }

    [Fact]
    public void ContinueOffline_ClosesWithoutAProject()
    {
        using var form = new LoginForm(new RememberedCredentials { BaseUrl = $"http://127.0.0.1:{FreePort()}/api" });

        Call(form, "ContinueOfflineMode");

        Assert.Equal((DialogResult.OK, true, false, null), (form.DialogResult, form.ContinueOffline, form.IsOnlineAuthenticated, form.LoadedProject));
        Assert.NotNull(form.SyncService);
    }

    [Theory]
    [InlineData(true, "secret")]
    [InlineData(false, "")]
    public void NextStart_FillsTheEmail_AndThePasswordOnlyWhenRemembered(bool remember, string expected)
    {
        // A fresh folder under temp, which Save creates, so runs never share a file.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "credentials.json");
        using var first = new LoginForm(new RememberedCredentials { Email = "demo@welrafen.test", Password = "secret", Remember = remember });
        Call(first, "ContinueOfflineMode");
        Program.Save(file, first.RememberCredentials);

        using var next = new LoginForm(Program.Load<RememberedCredentials>(file));

        Assert.Equal(("demo@welrafen.test", expected), (next.Email, next.Password));
    }

    private static string StartApi()
    {
        var url = $"http://127.0.0.1:{FreePort()}/api/";
        ApiServer.Start(url);
        return url;
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused port, which is read back and released for the
        // caller to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
