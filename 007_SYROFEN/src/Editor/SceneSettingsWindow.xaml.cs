using System.Windows;

using SYROFEN.Common;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Edits the scene's title and the board and action marker config files that the client
    /// tracks.
    /// </summary>
    public partial class SceneSettingsWindow : Window
    {
        public SceneSettingsWindow()
        {
            this.InitializeComponent();

            SceneDef def = Core.Instance.SceneData;
            this.TitleTextBox.Text = def.Title;
            this.BoardPathTextBox.Text = def.BoardPath;
            this.ActionsPathTextBox.Text = def.ActionsPath;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SceneDef def = Core.Instance.SceneData;
            def.Title = this.TitleTextBox.Text;
            def.BoardPath = this.BoardPathTextBox.Text;
            def.ActionsPath = this.ActionsPathTextBox.Text;

            this.DialogResult = true;
        }
    }
}
