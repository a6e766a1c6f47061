/*
 * A modal dialog that edits a TrackEventModel in place. The constructor builds a two-column table
 * of labelled fields, fills them from the event and wires the handlers. The type combo drives both
 * the colour swatch and which rows are shown: changing it resets the colour to the type's default
 * and shows the page row only for PdfPage, and the MIDI row and Record button only for Midi. Save
 * copies every field back into the event and closes with OK. Cancel closes without touching it.
 * Record MIDI waits up to 15 seconds for one message from the device named in the settings.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using MaterialSkin;
using MaterialSkin.Controls;
using Welrafen.WinForms.Models;
using Welrafen.WinForms.Services;

namespace Welrafen.WinForms.Forms;

public sealed class EventEditForm : MaterialForm
{
    private readonly MaterialTextBox2 _txtName;
    private readonly ComboBox _cmbType;
    private readonly NumericUpDown _numTime;
    private readonly NumericUpDown _numPage;
    private readonly MaterialTextBox2 _txtMidi;
    private readonly Panel _pnlColor;
    private readonly MaterialCheckbox _chkEnabled;
    private readonly ColorDialog _colorDialog;
    private readonly TrackEventModel _event;
    private readonly AppSettings _settings;
    private readonly MaterialButton _btnRecord;
    /// <summary>
    /// Set from AddRow's return value after the rows are built, so UpdateVisibleFields checks them
    /// for null.
    /// </summary>
    private MaterialLabel? _lblPage;
    private MaterialLabel? _lblMidi;

    public EventEditForm(TrackEventModel ev, AppSettings settings)
    {
        _event = ev;
        _settings = settings;
        _txtName = new MaterialTextBox2 { Hint = "Name" };
        _cmbType = new ComboBox();
        // The int.MaxValue ceiling keeps the (int) cast in SaveAndClose in range. Each arrow step
        // moves the time by 1000 ms, which is one second.
        _numTime = new NumericUpDown { Maximum = int.MaxValue, Increment = 1000 };
        _numPage = new NumericUpDown { Minimum = 1, Maximum = 9999, Value = 1 };
        _txtMidi = new MaterialTextBox2 { Hint = "MIDI message" };
        _pnlColor = new Panel { Width = 54, Height = 34, BorderStyle = BorderStyle.FixedSingle };
        _chkEnabled = new MaterialCheckbox { Text = "Enabled", Checked = true };
        _colorDialog = new ColorDialog();
        _btnRecord = new MaterialButton { Text = "Record MIDI", AutoSize = false, Width = 128, Height = 38 };

        Text = "Event";
        AppBranding.ApplyIcon(this);
        Width = 650;
        Height = 660;
        StartPosition = FormStartPosition.CenterParent;
        Sizable = false;

        var manager = MaterialSkinManager.Instance;
        manager.AddFormToManage(this);
        manager.Theme = MaterialSkinManager.Themes.LIGHT;
        manager.ColorScheme = new ColorScheme(Primary.BlueGrey800, Primary.BlueGrey900, Primary.BlueGrey500, Accent.LightBlue400, TextShade.WHITE);

        var root = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(22), ColumnCount = 2, AutoScroll = true };
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 38));
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 62));

        _cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
        _cmbType.BackColor = Color.FromArgb(45, 45, 45);
        _cmbType.ForeColor = Color.White;
        _cmbType.FlatStyle = FlatStyle.Flat;
        _cmbType.Items.AddRange(Enum.GetNames(typeof(EventType)));
        // Enum.GetNames yields the same strings as ev.Type.ToString(), so the event's type is
        // found in the list. The selection is made before the handler below is attached, so
        // loading does not overwrite the event's stored colour.
        _cmbType.SelectedItem = ev.Type.ToString();
        _cmbType.SelectedIndexChanged += (_, _) =>
        {
            ApplyDefaultColor();
            UpdateVisibleFields();
        };

        _txtName.Text = ev.Name;
        // A negative stored time is clamped to 0 so it fits the control's range.
        _numTime.Value = Math.Max(0, ev.TimeMs);
        _numPage.Value = Math.Max(1, ev.PdfPage);
        _txtMidi.Text = ev.MidiMessage;
        _chkEnabled.Checked = ev.Enabled;
        // A custom colour is used only when AutoColor is off. An empty or unparsable ColorHex
        // falls back to the type default, for example Marker gives Red.
        _pnlColor.BackColor = ev.AutoColor ? DefaultColor(ev.Type) : ParseColor(ev.ColorHex, DefaultColor(ev.Type));

        AddRow(root, 0, "Name", _txtName);
        AddRow(root, 1, "Type", _cmbType);
        AddRow(root, 2, "Time (ms)", _numTime);
        _lblPage = AddRow(root, 3, "PDF page", _numPage);
        _lblMidi = AddRow(root, 4, "MIDI message", _txtMidi);
        AddRow(root, 5, "Enabled", _chkEnabled);

        var colorPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = false };
        var btnColor = new MaterialButton { Text = "Choose color", AutoSize = false, Width = 145, Height = 36 };
        btnColor.Click += (_, _) =>
        {
            // The dialog opens on the current swatch colour; cancelling it leaves the swatch
            // unchanged.
            _colorDialog.Color = _pnlColor.BackColor;
            if (_colorDialog.ShowDialog(this) == DialogResult.OK) _pnlColor.BackColor = _colorDialog.Color;
        };
        colorPanel.Controls.Add(btnColor);
        colorPanel.Controls.Add(_pnlColor);
        AddRow(root, 6, "Color", colorPanel);

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 48 };
        var save = new MaterialButton { Text = "Save", AutoSize = false, Width = 92, Height = 38 };
        var cancel = new MaterialButton { Text = "Cancel", AutoSize = false, Width = 92, Height = 38 };
        save.Click += (_, _) => SaveAndClose();
        cancel.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
        // Awaited inside an async void handler, so the form stays responsive while RecordMidiAsync
        // waits.
        _btnRecord.Click += async (_, _) => await RecordMidiAsync(_btnRecord);
        buttons.Controls.Add(save);
        buttons.Controls.Add(cancel);
        // With right-to-left flow, Save appears rightmost, then Cancel, then Record MIDI.
        buttons.Controls.Add(_btnRecord);
        // This percent row is added after the seven AutoSize rows from AddRow, so it becomes row 7
        // and takes the leftover height for the button bar.
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 52));
        root.Controls.Add(buttons, 1, 7);

        Controls.Add(root);
        // Sets the initial visibility to match the loaded type. The combo handler is not run
        // during construction.
        UpdateVisibleFields();
    }

    /// <summary>
    /// Each call appends one AutoSize row style. Row styles are matched to rows by position, so the
    /// calls must go in row order starting at 0. The label is returned so the caller can hide it
    /// together with its control.
    /// </summary>
    private static MaterialLabel AddRow(TableLayoutPanel root, int row, string labelText, Control control)
    {
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        var label = new MaterialLabel { Text = labelText, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        control.Dock = DockStyle.Top;
        control.Margin = new Padding(0, 5, 0, 10);
        // Material text boxes need a 48 px minimum height; other controls use 28 px.
        control.MinimumSize = new Size(220, control is MaterialTextBox2 ? 48 : 28);
        root.Controls.Add(label, 0, row);
        root.Controls.Add(control, 1, row);
        return label;
    }

    private void SaveAndClose()
    {
        _event.Name = _txtName.Text.Trim();
        // If nothing is selected, the Marker name is parsed instead.
        _event.Type = (EventType)Enum.Parse(typeof(EventType), _cmbType.SelectedItem?.ToString() ?? nameof(EventType.Marker));
        _event.TimeMs = (int)_numTime.Value;
        _event.PdfPage = (int)_numPage.Value;
        _event.MidiMessage = _txtMidi.Text.Trim();
        _event.Enabled = _chkEnabled.Checked;
        // After a save the stored colour is always used, even when the user kept the type default.
        // ColorTranslator.ToHtml writes known colours by name, such as "Red", and others as
        // #RRGGBB, and ParseColor reads both forms.
        _event.AutoColor = false;
        _event.ColorHex = ColorTranslator.ToHtml(_pnlColor.BackColor);
        DialogResult = DialogResult.OK;
        Close();
    }

    private async Task RecordMidiAsync(Control button)
    {
        // Without a configured input device, no capture is attempted.
        if (string.IsNullOrWhiteSpace(_settings.MidiInputDevice))
        {
            MessageBox.Show(this, "Select a MIDI input device in Settings before recording.", "MIDI", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The button is disabled during the capture so a second one cannot start, and the finally
        // block restores it even on failure or an early return.
        button.Enabled = false;
        var oldText = button.Text;
        button.Text = "Listening...";
        try
        {
            var message = await MidiService.CaptureNextMessageAsync(_settings.MidiInputDevice, TimeSpan.FromSeconds(15));
            if (string.IsNullOrWhiteSpace(message))
            {
                MessageBox.Show(this, "No MIDI message was received.", "MIDI", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _txtMidi.Text = message;
            // Selecting Midi raises SelectedIndexChanged, which resets the swatch to the Midi
            // default colour and updates the visible rows.
            _cmbType.SelectedItem = nameof(EventType.Midi);
            // A name the user has typed is kept. Only an empty name or the "New Event" text is
            // replaced.
            if (string.IsNullOrWhiteSpace(_txtName.Text) || _txtName.Text == "New Event") _txtName.Text = "MIDI Cue";
        }
        finally
        {
            button.Text = oldText;
            button.Enabled = true;
        }
    }

    private void ApplyDefaultColor()
    {
        // Any custom colour is lost whenever the type changes. Nothing happens if the selection
        // does not parse.
        if (Enum.TryParse<EventType>(_cmbType.SelectedItem?.ToString(), out var t))
            _pnlColor.BackColor = DefaultColor(t);
    }

    private void UpdateVisibleFields()
    {
        // An unparsable or missing selection is treated as Marker, which hides both optional rows.
        var type = Enum.TryParse<EventType>(_cmbType.SelectedItem?.ToString(), out var t) ? t : EventType.Marker;
        var showPage = type == EventType.PdfPage;
        var showMidi = type == EventType.Midi;

        if (_lblPage != null) _lblPage.Visible = showPage;
        _numPage.Visible = showPage;

        if (_lblMidi != null) _lblMidi.Visible = showMidi;
        _txtMidi.Visible = showMidi;
        _btnRecord.Visible = showMidi;
    }

    /// <summary>
    /// Any type not listed here falls back to Red, the same as Marker.
    /// </summary>
    private static Color DefaultColor(EventType type) => type switch
    {
        EventType.Marker => Color.Red,
        EventType.PdfPage => Color.LimeGreen,
        EventType.Midi => Color.DeepSkyBlue,
        _ => Color.Red,
    };

    private static Color ParseColor(string html, Color fallback)
    {
        // ColorTranslator.FromHtml throws on malformed text; the catch turns that into the
        // fallback colour.
        try { return string.IsNullOrWhiteSpace(html) ? fallback : ColorTranslator.FromHtml(html); }
        catch { return fallback; }
    }
}
