using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalvaNia.CustomContruol
{
    /// <summary>
    /// One row of the profile list: the profile's icon and name, highlighted while selected.
    /// </summary>
    public partial class ProfileItem : UserControl
    {
        bool _isSelect;
        string _imageFileName;

        public ProfileItem(bool isSelect)
        {
            InitializeComponent();
            IsSelect = isSelect;
        }

        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                _isSelect = value;
                item_bg.Background = value ? Brushes.DimGray : Brushes.Black;
            }
        }

        public string ItemName
        {
            get { return myName.Text; }
            set { myName.Text = value; }
        }

        /// <summary>
        /// The icon is shown only when the file exists; otherwise the row has no icon.
        /// </summary>
        public string ImageFileName
        {
            get { return _imageFileName; }
            set
            {
                _imageFileName = value;
                myImage.Source = File.Exists(value) ? new BitmapImage(new Uri(Path.GetFullPath(value))) : null;
            }
        }
    }
}
