using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using SYROFEN.Editor.Common;
using System.IO;
using System.Diagnostics;

namespace SYROFEN.Editor
{
    public partial class NewChildNodeWindow : Window
    {
        public NewChildNodeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes the dialog and makes ShowDialog return true, and the caller
        /// then reads the fields, so the dialog stays open until every vector box holds a number.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            double number;
            foreach (TextBox box in new TextBox[] { TranslationXTextBox, TranslationYTextBox, TranslationZTextBox, ScaleXTextBox, ScaleYTextBox, ScaleZTextBox, RotationXTextBox, RotationYTextBox, RotationZTextBox })
            {
                if (!double.TryParse(box.Text, out number))
                {
                    MessageBox.Show("Invalid number", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            DialogResult = true;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter =             "Xaml documents |*.xaml";

            bool? result = openFileDialog.ShowDialog();
            if (result != null && result == true)
            {
                // Models are loaded from the program folder only, so a file outside it is refused.
                if (!openFileDialog.FileName.StartsWith(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("The model file must be inside the program folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The chosen file is under the program folder; Length+1 also drops the
                // separator, so C:\Game\Models\a.xaml with folder C:\Game (7 chars) gives
                // Models\a.xaml.
                string modelFilePath = openFileDialog.FileName.Substring(
                    System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName).Length+1); 

                // Stored with forward slashes, e.g. Models/a.xaml.
                ModelFileTextBox.Text = modelFilePath.Replace('\\', '/');
            }
        }
    }
}
