using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace RalvaNia
{
    /// <summary>
    /// Edits a profile's name and icon. It has no border, so it closes through OK. Each change
    /// raises ProfileEditEvent, so the caller can show it while the dialog is open. OK needs a
    /// name.
    /// </summary>
    public partial class ProfileEditor : Window
    {
        public delegate void ProfileEditEventHandler(string name, ImageSource source);
        public event ProfileEditEventHandler ProfileEditEvent;

        public ProfileEditor()
        {
            InitializeComponent();
        }

        public string ProfileName
        {
            get { return txt_name.Text; }
        }

        /// <summary>
        /// The picked image file, or "" while none is picked.
        /// </summary>
        public string IconPath { get; private set; } = "";

        void txt_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            btn_ok.IsEnabled = ProfileName != "";
            RaiseProfileEdit();
        }

        void btn_icon_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Profile icon";
            dlg.Filter = "Image Files (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico";

            if (dlg.ShowDialog() == true)
            {
                IconPath = dlg.FileName;
                img_icon.Source = new BitmapImage(new Uri(IconPath));
                RaiseProfileEdit();
            }
        }

        void RaiseProfileEdit()
        {
            ProfileEditEvent?.Invoke(ProfileName, img_icon.Source);
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
