using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SideBar
{
    /// <summary>
    /// Window1.xaml 的交互逻辑: the side panel along the screen's right edge, listing the user's
    /// Start menu programs.
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// The folder view this panel opened last.
        /// </summary>
        public TouchCenter.MainWindow mainWindow;

        private ImageSourceConverter isc = new ImageSourceConverter();

        public Window1()
        {
            InitializeComponent();
            this.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            this.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width;

            foreach (string path in Directory.GetFileSystemEntries(Environment.GetFolderPath(Environment.SpecialFolder.Programs)))
            {
                Image image = new Image();
                image.Margin = new Thickness(5);
                image.Width = 40;
                image.Height = 40;
                image.Tag = new string[] { path };
                if (Directory.Exists(path))
                {
                    image.ToolTip = Path.GetFileName(path);
                    image.Source = (ImageSource)isc.ConvertFrom("pack://application:,,,/Icon/Folder.png");
                }
                else
                {
                    image.ToolTip = Path.GetFileNameWithoutExtension(path);
                    using (System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(path))
                    {
                        image.Source = Imaging.CreateBitmapSourceFromHIcon(ico.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
                image.MouseLeftButtonUp += new MouseButtonEventHandler(image_MouseLeftButtonUp);

                Label label = new Label();
                label.Foreground = Brushes.White;
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.Content = image.ToolTip;
                label.FontSize = 8;

                stackPanel.Children.Add(image);
                stackPanel.Children.Add(label);
            }
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string path = ((string[])((Image)sender).Tag)[0];
                if (Directory.Exists(path))
                {
                    if (mainWindow != null)
                    {
                        mainWindow.Close();
                    }
                    mainWindow = new TouchCenter.MainWindow((Image)sender);
                }
                else
                {
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid Path!" + ex.Message);
            }
        }
    }
}
