using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for NewAnimationSetWindow.xaml
    /// </summary>
    public partial class NewAnimationSetWindow : Window
    {
        public NewAnimationSetWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Text that is only whitespace passes this check. Only an empty name is rejected.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.NameTextBox.Text.Length <= 0)
            {
                MessageBox.Show("Animation name cannot be blank.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The sets are keyed by name, so a name in use would make adding the set throw.
            if (Core.Instance.SceneData.Animations.ContainsKey(this.NameTextBox.Text))
            {
                MessageBox.Show("An animation set with this name already exists.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Setting DialogResult closes the dialog and becomes the return value of ShowDialog.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
