/*
 * Shows a window built from its XAML layout, and the only handler, Button_Click, closes that
 * window when its button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace TouchBar
{
    /// <summary>
    /// About_Window.xaml 的交互逻辑
    /// </summary>
    public partial class About_Window : Window
    {
        public About_Window()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
