using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataCenter;
using Microsoft.Win32;

namespace DevicePage
{
    /// <summary>
    /// The keyboard colour page. It keeps four colour groups, one of them active; each group holds
    /// one colour for each part of the keyboard. Changes go out through the events; MainWindow
    /// hands them to the driver.
    /// </summary>
    public partial class KbColorPicker : Page
    {
        public delegate void TabSelectedEventHandler(object sender, int tab);
        public delegate void SetColorEventHandler(int r, int g, int b, KeyGlobal.KbColorPart part);
        public delegate void SetBrightnessEventHandler(int value);
        public delegate void SetModeEventHandler(int mode);

        public event TabSelectedEventHandler TabSelectedEvent;
        public event SetColorEventHandler SetColorEvent;
        public event SetBrightnessEventHandler SetBrightnessEvent;
        public event SetModeEventHandler SetModeEvent;

        const int GroupCount = 4;
        const int DefaultBrightness = 4;

        KbColorStruct colors;
        KeyGlobal.KbColorPart selectedPart = KeyGlobal.KbColorPart.all;
        bool _isSupportTp = false;
        bool _isSupportLightbar = false;

        /// <summary>
        /// Set while the page moves its own controls, so their handlers raise nothing.
        /// </summary>
        bool IsLoadingUi = false;

        public KbColorPicker()
        {
            InitializeComponent();
            Reset();
            rb_all.IsChecked = true;
        }

        public bool IsSupportTp
        {
            get { return _isSupportTp; }
            set
            {
                _isSupportTp = value;
                rb_tp.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsSupportLightbar
        {
            get { return _isSupportLightbar; }
            set
            {
                _isSupportLightbar = value;
                rb_lightbar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region Profile data
        /// <summary>
        /// Shows a copy of the profile's colours; a profile without colours gets the defaults.
        /// </summary>
        public void LoadUi(KbColorStruct data)
        {
            if (data.Group_Left.Count == 0)
            {
                Reset();
                return;
            }
            colors = Copy(data);
            ShowColors();
        }

        /// <summary>
        /// A copy of what the page shows, with lists of its own.
        /// </summary>
        public KbColorStruct Save()
        {
            return Copy(colors);
        }

        /// <summary>
        /// Back to the defaults: four groups of white, the first active, brightness 4, static.
        /// </summary>
        public void Reset()
        {
            colors = new KbColorStruct();
            colors.Brightness = DefaultBrightness;

            foreach (List<Color> part in AllParts(colors))
            {
                for (int i = 0; i < GroupCount; i++)
                {
                    part.Add(Colors.White);
                }
            }
            ShowColors();
        }

        static KbColorStruct Copy(KbColorStruct from)
        {
            KbColorStruct to = new KbColorStruct();

            to.ActiveGroup = from.ActiveGroup;
            to.Brightness = from.Brightness;
            to.Mode = from.Mode;

            List<List<Color>> fromParts = AllParts(from);
            List<List<Color>> toParts = AllParts(to);

            for (int i = 0; i < fromParts.Count; i++)
            {
                toParts[i].AddRange(fromParts[i]);
            }
            return to;
        }

        static List<List<Color>> AllParts(KbColorStruct data)
        {
            return new List<List<Color>>() { data.Group_KbAll, data.Group_Left, data.Group_Mid, data.Group_Right, data.Group_Tp, data.Group_LightBar };
        }
        #endregion

        /// <summary>
        /// The lists a part's colour goes into: KB is the whole keyboard and its three zones, all is
        /// those and the touchpad and lightbar where the page shows them.
        /// </summary>
        List<List<Color>> PartLists(KeyGlobal.KbColorPart part)
        {
            switch (part)
            {
                case KeyGlobal.KbColorPart.all:
                    List<List<Color>> lists = PartLists(KeyGlobal.KbColorPart.KB);
                    if (IsSupportTp)
                    {
                        lists.Add(colors.Group_Tp);
                    }
                    if (IsSupportLightbar)
                    {
                        lists.Add(colors.Group_LightBar);
                    }
                    return lists;
                case KeyGlobal.KbColorPart.KB:
                    return new List<List<Color>>() { colors.Group_KbAll, colors.Group_Left, colors.Group_Mid, colors.Group_Right };
                case KeyGlobal.KbColorPart.Left:
                    return new List<List<Color>>() { colors.Group_Left };
                case KeyGlobal.KbColorPart.Mid:
                    return new List<List<Color>>() { colors.Group_Mid };
                case KeyGlobal.KbColorPart.Right:
                    return new List<List<Color>>() { colors.Group_Right };
                case KeyGlobal.KbColorPart.Tp:
                    return new List<List<Color>>() { colors.Group_Tp };
                default:
                    return new List<List<Color>>() { colors.Group_LightBar };
            }
        }

        /// <summary>
        /// Moves every control to what colors holds, raising nothing.
        /// </summary>
        void ShowColors()
        {
            IsLoadingUi = true;

            ((RadioButton)group_panel.Children[colors.ActiveGroup]).IsChecked = true;
            sld_brightness.Value = colors.Brightness;
            cmb_mode.SelectedIndex = colors.Mode;
            ShowPartColor();

            IsLoadingUi = false;
        }

        void ShowPartColor()
        {
            bool wasLoading = IsLoadingUi;
            Color color = PartLists(selectedPart)[0][colors.ActiveGroup];

            IsLoadingUi = true;
            sld_r.Value = color.R;
            sld_g.Value = color.G;
            sld_b.Value = color.B;
            rect_color.Fill = new SolidColorBrush(color);
            IsLoadingUi = wasLoading;
        }

        /// <summary>
        /// Sends the active group's colours, the brightness and the mode, so the keyboard shows
        /// what the page shows.
        /// </summary>
        public void TurnOnLed()
        {
            List<KeyGlobal.KbColorPart> parts = new List<KeyGlobal.KbColorPart>() { KeyGlobal.KbColorPart.Left, KeyGlobal.KbColorPart.Mid, KeyGlobal.KbColorPart.Right };

            if (IsSupportTp)
            {
                parts.Add(KeyGlobal.KbColorPart.Tp);
            }
            if (IsSupportLightbar)
            {
                parts.Add(KeyGlobal.KbColorPart.LightBar);
            }

            foreach (KeyGlobal.KbColorPart part in parts)
            {
                Color color = PartLists(part)[0][colors.ActiveGroup];
                SetColorEvent?.Invoke(color.R, color.G, color.B, part);
            }
            SetBrightnessEvent?.Invoke(colors.Brightness);
            SetModeEvent?.Invoke(colors.Mode);
        }

        /// <summary>
        /// Called on GetWmiEvent's timer thread after the hotkey changed the brightness. The
        /// keyboard has already changed, so the slider moves without raising SetBrightnessEvent.
        /// </summary>
        public void UpdateBrightnessFromHotkey()
        {
            object value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey", "KbBrightness", null);

            if (value is int)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsLoadingUi = true;
                    sld_brightness.Value = (int)value;
                    colors.Brightness = (int)sld_brightness.Value;
                    IsLoadingUi = false;
                }));
            }
        }

        #region Control events
        void tab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabSelectedEvent?.Invoke(this, Convert.ToInt32(((FrameworkElement)sender).Tag));
        }

        void group_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoadingUi)
            {
                return;
            }
            colors.ActiveGroup = Convert.ToInt32(((FrameworkElement)sender).Tag);
            ShowPartColor();
            TurnOnLed();
        }

        void part_Checked(object sender, RoutedEventArgs e)
        {
            selectedPart = (KeyGlobal.KbColorPart)Enum.Parse(typeof(KeyGlobal.KbColorPart), (string)((FrameworkElement)sender).Tag);
            ShowPartColor();
        }

        void color_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsLoadingUi)
            {
                return;
            }

            Color color = Color.FromRgb((byte)sld_r.Value, (byte)sld_g.Value, (byte)sld_b.Value);

            foreach (List<Color> part in PartLists(selectedPart))
            {
                part[colors.ActiveGroup] = color;
            }
            rect_color.Fill = new SolidColorBrush(color);
            SetColorEvent?.Invoke(color.R, color.G, color.B, selectedPart);
        }

        void sld_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsLoadingUi)
            {
                return;
            }
            colors.Brightness = (int)sld_brightness.Value;
            SetBrightnessEvent?.Invoke(colors.Brightness);
        }

        void cmb_mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoadingUi)
            {
                return;
            }
            colors.Mode = cmb_mode.SelectedIndex;
            SetModeEvent?.Invoke(colors.Mode);
        }
        #endregion
    }
}
