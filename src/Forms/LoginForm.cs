/*
 * A startup dialog that either signs in to the remote API and loads a project, or continues
 * offline. The caller reads the public properties after it closes with OK. The login path checks
 * the input, disables both buttons, and runs the blocking TryLoginAndLoadProject on the thread
 * pool. On success the form keeps the sync service and project; on failure it disposes the service
 * and shows the message. The offline path makes no network call. Both paths record
 * RememberCredentials. The URL and SSL fields are hidden, so their values come from the remembered
 * settings.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using MaterialSkin;
using MaterialSkin.Controls;
using Welrafen.WinForms.Models;
using Welrafen.WinForms.Services;

namespace Welrafen.WinForms.Forms;

public sealed class LoginForm : MaterialForm
{
    private readonly MaterialTextBox2 _txtEmail;
    private readonly MaterialTextBox2 _txtPassword;
    private readonly MaterialTextBox2 _txtBaseUrl;
    private readonly MaterialCheckbox _chkRemember;
    private readonly MaterialCheckbox _chkIgnoreSsl;
    private readonly MaterialButton _btnLogin;
    private readonly MaterialButton _btnOffline;
    private readonly MaterialLabel _lblStatus;

    /// <summary>
    /// Read live from the controls. Email and BaseUrl are trimmed, but the password is used exactly
    /// as typed.
    /// </summary>
    public string Email => _txtEmail.Text.Trim();
    public string Password => _txtPassword.Text;
    public string BaseUrl => _txtBaseUrl.Text.Trim();
    public bool IgnoreInvalidSsl => _chkIgnoreSsl.Checked;
    /// <summary>
    /// Starts as an empty instance, so it is non-null even if the form is closed without choosing a
    /// path. It is replaced only by SaveRemembered.
    /// </summary>
    public RememberedCredentials RememberCredentials { get; private set; } = new();
    public bool ContinueOffline { get; private set; }
    public bool IsOnlineAuthenticated { get; private set; }
    public AppProject? LoadedProject { get; private set; }
    public RemoteSyncService? SyncService { get; private set; }

    public LoginForm(RememberedCredentials remembered)
    {
        Text = "Welrafen Login";
        AppBranding.ApplyIcon(this);
        StartPosition = FormStartPosition.CenterScreen;
        Width = 580;
        Height = 400;
        Sizable = false;
        MaximizeBox = false;

        var manager = MaterialSkinManager.Instance;
        manager.AddFormToManage(this);
        manager.Theme = MaterialSkinManager.Themes.DARK;
        manager.ColorScheme = new ColorScheme(Primary.Grey900, Primary.Grey900, Primary.Orange700, Accent.Orange400, TextShade.WHITE);

        _txtEmail = new MaterialTextBox2 { Hint = "E-mail", Text = remembered.Email, Dock = DockStyle.Top };
        _txtPassword = new MaterialTextBox2 { Hint = "Password", Text = remembered.Password, Dock = DockStyle.Top };
        _txtPassword.UseSystemPasswordChar = true;
        // A blank remembered URL is replaced by the built-in default address.
        _txtBaseUrl = new MaterialTextBox2 { Hint = "API base URL", Text = string.IsNullOrWhiteSpace(remembered.BaseUrl) ? "https://www.cuedeck.example/api" : remembered.BaseUrl, Dock = DockStyle.Top, Visible = false };
        _chkRemember = new MaterialCheckbox { Text = "Remember credentials", Checked = remembered.Remember, Dock = DockStyle.Top };
        _chkIgnoreSsl = new MaterialCheckbox { Text = "Ignore invalid SSL certificates (development only)", Checked = remembered.IgnoreInvalidSsl, Dock = DockStyle.Top, Visible = false };
        _btnLogin = new MaterialButton { Text = "Login", Dock = DockStyle.Top, HighEmphasis = true, AutoSize = false, Height = 42 };
        _btnOffline = new MaterialButton { Text = "Continue Offline", Dock = DockStyle.Top, AutoSize = false, Height = 42 };
        _lblStatus = new MaterialLabel { Dock = DockStyle.Top, Height = 62, Text = "Login is required for online save and sync. Offline mode lets you freely use the software without saving changes." };
        _btnLogin.Click += async (_, _) => await DoLoginAsync();
        _btnOffline.Click += (_, _) => ContinueOfflineMode();

        // With one column, each Controls.Add without a position fills the next row, so the add
        // order below is the display order.
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(24), ColumnCount = 1, RowCount = 8, AutoScroll = true };
        for (var i = 0; i < 8; i++) root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        root.Controls.Add(_txtEmail);
        root.Controls.Add(_txtPassword);
        root.Controls.Add(_txtBaseUrl);
        root.Controls.Add(_chkRemember);
        root.Controls.Add(_chkIgnoreSsl);
        root.Controls.Add(_btnLogin);
        root.Controls.Add(_btnOffline);
        root.Controls.Add(_lblStatus);
        Controls.Add(root);
    }

    private async Task DoLoginAsync()
    {
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
        {
            _lblStatus.Text = "E-mail and password are required.";
            return;
        }

        // Both buttons stay disabled while the request runs, so a second login or an offline
        // switch cannot start during it.
        UseWaitCursor = true;
        _btnLogin.Enabled = false;
        _btnOffline.Enabled = false;
        _lblStatus.Text = "Connecting to Welrafen API...";

        RemoteSyncService? sync = null;
        try
        {
            sync = new RemoteSyncService(BaseUrl, IgnoreInvalidSsl);
            // Task.Run moves the blocking call off the UI thread. The await resumes on the UI
            // thread, so the label and dialog updates that follow run there.
            var result = await Task.Run(() => sync.TryLoginAndLoadProject(Email, Password));
            // Success requires both the Ok flag and a non-null project.
            if (!result.Ok || result.Project == null)
            {
                // Disposed here because the service is not handed to the caller.
                sync.Dispose();
                _lblStatus.Text = result.Message;
                MessageBox.Show(this, result.Message, "Login failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Ownership of the open service passes to the caller through SyncService.
            SyncService = sync;
            LoadedProject = result.Project;
            ContinueOffline = false;
            IsOnlineAuthenticated = true;
            SaveRemembered();
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // sync is still null if the RemoteSyncService constructor threw.
            sync?.Dispose();
            _lblStatus.Text = "Connection failed.";
            MessageBox.Show(this, ex.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            // Runs on every path, including after a successful Close.
            UseWaitCursor = false;
            _btnLogin.Enabled = true;
            _btnOffline.Enabled = true;
        }
    }

    private void ContinueOfflineMode()
    {
        SaveRemembered();
        ContinueOffline = true;
        IsOnlineAuthenticated = false;
        LoadedProject = null;
        // A service is created even offline, but it has not logged in and no project is loaded.
        SyncService = new RemoteSyncService(BaseUrl, IgnoreInvalidSsl);
        DialogResult = DialogResult.OK;
        Close();
    }

    private void SaveRemembered()
    {
        // The password is kept only when "Remember credentials" is checked. The e-mail, URL and
        // SSL flag are always recorded.
        RememberCredentials = new RememberedCredentials
        {
            Email = Email,
            Password = _chkRemember.Checked ? Password : string.Empty,
            Remember = _chkRemember.Checked,
            BaseUrl = BaseUrl,
            IgnoreInvalidSsl = IgnoreInvalidSsl,
        };
    }
}
