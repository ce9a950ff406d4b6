using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TouchCenter
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑: the folder view of a dock or side panel entry.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lists the folder in the image's Tag and shows itself. A path that is no folder throws
        /// to the caller.
        /// </summary>
        public MainWindow(Image image)
        {
            InitializeComponent();
            this.Title = image.ToolTip.ToString();
            this.Icon = image.Source;
            foreach (string path in Directory.GetFileSystemEntries(((string[])image.Tag)[0]))
            {
                Button button = new Button();
                button.Content = Directory.Exists(path) ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
                button.Tag = path;
                button.Margin = new Thickness(5);
                button.Click += new RoutedEventHandler(button_Click);
                wrapPanel.Children.Add(button);
            }
            this.Show();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sub-folder opens in Explorer.
                Process.Start((string)((Button)sender).Tag);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid Path!" + ex.Message);
            }
        }
    }
}
