/*
 * Gives a form the icon associated with the running executable file.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Welrafen.WinForms.Services;

public static class AppBranding
{
    public static void ApplyIcon(Form form) => form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
}
