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
        /// then reads the fields.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter =             "Xaml documents |*.xaml";

            bool? result = openFileDialog.ShowDialog();
            if (result != null && result == true)
            {
                // The chosen file is expected under the program folder; Length+1 also drops the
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
