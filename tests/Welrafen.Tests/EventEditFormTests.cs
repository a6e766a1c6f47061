/*
 * Sets the event editor's private controls through reflection, as a user would. One test checks
 * that saving writes the name (trimmed), type, time, page, enabled flag and colour into the event.
 * The other checks that picking a type sets its default colour and shows only that type's fields.
 */
using System.Drawing;
using System.Windows.Forms;
using MaterialSkin.Controls;
using Welrafen.WinForms.Forms;
using Welrafen.WinForms.Models;
using Xunit;
using static Welrafen.Tests.FormAccess;

namespace Welrafen.Tests;

public class EventEditFormTests
{
    [Fact]
    public void Save_WritesWhatTheUserSetIntoTheEvent()
    {
        var ev = new TrackEventModel { Name = "New Event" };
        using var form = new EventEditForm(ev, new AppSettings());
        Field<MaterialTextBox2>(form, "_txtName").Text = "  Chorus ";
        Field<ComboBox>(form, "_cmbType").SelectedItem = "PdfPage";
        Field<NumericUpDown>(form, "_numTime").Value = 61000;
        Field<NumericUpDown>(form, "_numPage").Value = 4;
        Field<MaterialCheckbox>(form, "_chkEnabled").Checked = false;
        // A colour set by hand is expected to clear AutoColor and be stored as #RRGGBB hex, here
        // #123456.
        Field<Panel>(form, "_pnlColor").BackColor = Color.FromArgb(0x12, 0x34, 0x56);

        Call(form, "SaveAndClose");

        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(("Chorus", EventType.PdfPage, 61000, 4, false, false, "#123456"),
            (ev.Name, ev.Type, ev.TimeMs, ev.PdfPage, ev.Enabled, ev.AutoColor, ev.ColorHex));
    }

    [Fact]
    public void ChoosingAType_GivesItsDefaultColourAndShowsOnlyItsFields()
    {
        using var form = new EventEditForm(new TrackEventModel { AutoColor = false, ColorHex = "#123456" }, new AppSettings());
        // Shown so that Visible reflects the layout; a control on an unshown form reports false.
        form.Show();
        var color = Field<Panel>(form, "_pnlColor");
        // Only the RGB part is compared, as the alpha byte is masked off.
        Assert.Equal(0x123456, color.BackColor.ToArgb() & 0xFFFFFF);

        foreach (var (type, expected, page, midi) in new[] { ("PdfPage", Color.LimeGreen, true, false), ("Midi", Color.DeepSkyBlue, false, true), ("Marker", Color.Red, false, false) })
        {
            Field<ComboBox>(form, "_cmbType").SelectedItem = type;
            Assert.Equal(expected, color.BackColor);
            Assert.Equal((page, midi, midi), (Field<NumericUpDown>(form, "_numPage").Visible, Field<MaterialTextBox2>(form, "_txtMidi").Visible, Field<MaterialButton>(form, "_btnRecord").Visible));
        }
    }
}
