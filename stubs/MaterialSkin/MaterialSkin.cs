// Stand-in for the MaterialSkin.2 library, which can't be had here: only the members the forms call, each on the plain
// WinForms control. The manager themes the forms it manages, dark or light, in the colour scheme's colours, when they load.
using System.Drawing;
using System.Windows.Forms;
using MaterialSkin.Controls;

namespace MaterialSkin
{
    public enum Primary
    {
        Grey900 = 0x212121,
        Orange700 = 0xF57C00,
        BlueGrey500 = 0x607D8B,
        BlueGrey800 = 0x37474F,
        BlueGrey900 = 0x263238,
    }

    public enum Accent
    {
        Orange400 = 0xFF9100,
        LightBlue400 = 0x00B0FF,
    }

    public enum TextShade
    {
        WHITE = 0xFFFFFF,
    }

    public sealed class ColorScheme
    {
        /// <summary>
        /// The dark and light primary arguments are ignored in this stub, unlike MaterialSkin,
        /// whose ColorScheme keeps them as colours of their own.
        /// </summary>
        public ColorScheme(Primary primary, Primary darkPrimary, Primary lightPrimary, Accent accent, TextShade textShade)
        {
            PrimaryColor = ToColor((int)primary);
            AccentColor = ToColor((int)accent);
            TextColor = ToColor((int)textShade);
        }

        public Color PrimaryColor { get; }
        public Color AccentColor { get; }
        public Color TextColor { get; }

        private static Color ToColor(int rgb) => Color.FromArgb(255, Color.FromArgb(rgb));
    }

    public sealed class MaterialSkinManager
    {
        public enum Themes
        {
            LIGHT,
            DARK,
        }

        public static MaterialSkinManager Instance { get; } = new();

        public Themes Theme { get; set; } = Themes.LIGHT;

        public ColorScheme ColorScheme { get; set; } = new(Primary.BlueGrey800, Primary.BlueGrey900, Primary.BlueGrey500, Accent.LightBlue400, TextShade.WHITE);

        public void AddFormToManage(MaterialForm form) => form.Load += (_, _) => Apply(form);

        private void Apply(Control control)
        {
            var dark = Theme == Themes.DARK;
            var back = dark ? Color.FromArgb(50, 50, 50) : Color.FromArgb(242, 242, 242);
            var text = dark ? Color.White : Color.FromArgb(33, 33, 33);
            switch (control)
            {
                case Form:
                    (control.BackColor, control.ForeColor) = (back, text);
                    break;
                case MaterialButton button:
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderColor = ColorScheme.AccentColor;
                    (button.BackColor, button.ForeColor) = button.HighEmphasis ? (ColorScheme.PrimaryColor, ColorScheme.TextColor) : (back, ColorScheme.AccentColor);
                    break;
                case TextBox or UpDownBase:
                    (control.BackColor, control.ForeColor) = (dark ? Color.FromArgb(66, 66, 66) : Color.White, text);
                    break;
                case MaterialTextBox2 box:
                    box.HintColor = ColorScheme.AccentColor;
                    break;
            }

            foreach (Control child in control.Controls) Apply(child);
        }
    }
}

namespace MaterialSkin.Controls
{
    public class MaterialForm : Form
    {
        public bool Sizable
        {
            get => FormBorderStyle == FormBorderStyle.Sizable;
            set => FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
        }
    }

    public class MaterialButton : Button
    {
        public bool HighEmphasis { get; set; }
    }

    public class MaterialCheckbox : CheckBox
    {
    }

    public class MaterialLabel : Label
    {
    }

    // The hint stands as a small label above the box.
    public class MaterialTextBox2 : UserControl
    {
        private readonly Label _hint = new() { Dock = DockStyle.Top, Height = 18 };
        private readonly TextBox _box = new() { Dock = DockStyle.Top };

        public MaterialTextBox2()
        {
            Height = 48;
            Controls.Add(_box);
            Controls.Add(_hint);
        }

        public string Hint
        {
            get => _hint.Text;
            set => _hint.Text = value;
        }

        public override string Text
        {
            get => _box.Text;
            set => _box.Text = value;
        }

        public bool UseSystemPasswordChar
        {
            get => _box.UseSystemPasswordChar;
            set => _box.UseSystemPasswordChar = value;
        }

        internal Color HintColor
        {
            set => _hint.ForeColor = value;
        }
    }
}
