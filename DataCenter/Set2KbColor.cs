using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// Sets the keyboard's colours, brightness and light mode. The driver reads them from
    /// HKEY_CURRENT_USER\Software\ComboKey\KbColor: one "#RRGGBB" value for each part (Left, Mid,
    /// Right, Tp, LightBar), and Brightness, Mode and LedOn.
    /// </summary>
    public class Set2KbColor
    {
        const string ColorKey = @"HKEY_CURRENT_USER\Software\ComboKey\KbColor";

        /// <summary>
        /// Whether the laptop has a lit touchpad and a lightbar; SetColorAll colours them for the
        /// whole keyboard only when they exist.
        /// </summary>
        public bool _SupportTp = false;
        public bool _SupportLightbar = false;

        /// <summary>
        /// Colours one part: Left, Mid, Right, Tp or LightBar.
        /// </summary>
        public void SetColor(int r, int g, int b, KeyGlobal.KbColorPart part)
        {
            Registry.SetValue(ColorKey, part.ToString(), string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b), RegistryValueKind.String);
        }

        /// <summary>
        /// KB colours the three keyboard zones; all colours them and the touchpad and lightbar
        /// where they exist.
        /// </summary>
        public void SetColorAll(int r, int g, int b, KeyGlobal.KbColorPart part)
        {
            SetColor(r, g, b, KeyGlobal.KbColorPart.Left);
            SetColor(r, g, b, KeyGlobal.KbColorPart.Mid);
            SetColor(r, g, b, KeyGlobal.KbColorPart.Right);

            if (part == KeyGlobal.KbColorPart.all)
            {
                if (_SupportTp)
                {
                    SetColor(r, g, b, KeyGlobal.KbColorPart.Tp);
                }
                if (_SupportLightbar)
                {
                    SetColor(r, g, b, KeyGlobal.KbColorPart.LightBar);
                }
            }
        }

        public void SetKbBrightness(int value)
        {
            Registry.SetValue(ColorKey, "Brightness", value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// 0 static, 1 breathing, 2 wave, 3 cycle.
        /// </summary>
        public void SetKbMode(int mode)
        {
            Registry.SetValue(ColorKey, "Mode", mode, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Switches the running mode off, back to static.
        /// </summary>
        public void DisKbMode()
        {
            SetKbMode(0);
        }

        public void SetLEDKBOn()
        {
            Registry.SetValue(ColorKey, "LedOn", 1, RegistryValueKind.DWord);
        }
    }
}
