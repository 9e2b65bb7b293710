using System.Windows.Controls;

namespace RalvaNia
{
    /// <summary>
    /// A profile-panel button (add, delete, import, export). It lies over the label of the same
    /// name and shows its own caption.
    /// </summary>
    public partial class ProfileBtn : UserControl
    {
        public ProfileBtn()
        {
            InitializeComponent();
        }

        public string SetupString
        {
            get { return lbl_caption.Text; }
            set { lbl_caption.Text = value; }
        }
    }
}
