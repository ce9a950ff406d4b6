using System.Windows;

namespace Progress
{
    /// <summary>
    /// Window1.xaml 的交互逻辑: the "Loading..." window shown around slow work.
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
