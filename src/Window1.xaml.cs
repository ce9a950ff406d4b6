/*
 * Builds a launcher dock at the bottom of the screen: the constructor reads one path per line from
 * touchbar.txt, puts a side-panel button at panel position 0, one icon button per path after it,
 * and an exit button last. Each app button's image carries its path in Tag and its panel position
 * in DataContext, and its delete menu item carries the same position, which is one more than the
 * entry's index in list. Clicking starts an existing file or opens a TouchCenter window for
 * anything else. Deleting, or dropping an .exe, updates the panel, list, text and the file
 * together, keeping them in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using TouchCenter;
using SideBar;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using Progress;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;

namespace TouchBar
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Each button is 40 pixels square, and the window widens by twice this, 80 pixels, for
        /// each app or exit button added.
        /// </summary>
        private const int Button_Width = 40;
        private const int Button_Height = 40;

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Backs getInstance. The constructor is also public, so windows created with new are not
        /// stored here.
        /// </summary>
        private static Window1 window1;

        /// <summary>
        /// Creates the window on the first call and returns that same instance on every later call.
        /// </summary>
        public static Window1 getInstance()
        {
            if (window1 == null)
            {
                window1 = new Window1();
            }

            return window1;
        }

        /// <summary>
        /// Paths from touchbar.txt in dock order. list[k] belongs to the button at panel position k
        /// + 1, because position 0 is the side-panel button.
        /// </summary>
        private List<string> list;
        /// <summary>
        /// The TouchCenter window opened by the last click on a non-file entry; it is closed before
        /// any later click is handled.
        /// </summary>
        private TouchCenter.MainWindow mainWindow;
        /// <summary>
        /// Null while the side panel is hidden; SideBar_MouseLeftButtonUp checks it to decide
        /// whether to open or close the panel.
        /// </summary>
        private SideBar.Window1 sideBar;

        private Grid grid_left = new Grid();
        private Grid grid_right = new Grid();

        private ImageSourceConverter isc = new ImageSourceConverter();

        /// <summary>
        /// The contents of touchbar.txt as last read or written. A delete rebuilds it from list,
        /// while a drop appends to it.
        /// </summary>
        private string text = string.Empty;

        public Window1()
        {
            this.Icon = (ImageSource)isc.ConvertFrom("pack://application:,,,/HT.png");
            InitializeComponent();
            // Puts TouchBar.lnk from the working directory into the current user's Startup folder
            // if it is not there already. A failed copy is ignored and loading goes on.
            if (!File.Exists(@"C:\Users\" + Environment.UserName + "\\AppData\\Roaming\\Microsoft\\Windows\\Start Menu\\Programs\\Startup\\TouchBar.lnk"))
            {
                try
                {
                    File.Copy(Environment.CurrentDirectory + "\\TouchBar.lnk", @"C:\Users\" + Environment.UserName + "\\AppData\\Roaming\\Microsoft\\Windows\\Start Menu\\Programs\\Startup\\TouchBar.lnk");
                }
                catch (Exception)
                { }
            }

            // A progress window stays up while the icons are loaded and is closed once the dock
            // has been placed.
            Progress.Window1 p = new Progress.Window1();
            p.Title = "Loading...";
            p.ShowInTaskbar = false;
            p.Show();

            // Added first so it takes panel position 0, which the index arithmetic in Add_Images,
            // item_Click and the drop handler relies on.
            Add_SideBar();

            StreamReader sr;
            try
            {
                // The list file is read as UTF-16 (Encoding.Unicode). If reading fails, text stays
                // empty and the dock shows only the side panel and exit buttons.
                sr = new StreamReader(@".\touchbar.txt", Encoding.Unicode);
                text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("无效的配置文件!\r\nInvalid Setup File!");
                p.Close();
            }            

            // Splitting on CR and LF separately leaves an empty entry inside each CRLF pair, so
            // "a\r\nb" gives "a", "", "b". RemoveAll then drops those so only real paths remain.
            list = new List<string>(text.Trim().Split(new char[] { '\r', '\n' }));
            list.RemoveAll(IsEmpty);
            // Caps the buttons at screen width over 80, the width each one adds. On a 1920-pixel
            // screen that is 24: a list of 23 or fewer entries is shown whole, otherwise only the
            // first 23 are, leaving room for the exit button. Entries past the cap still stay in
            // list.
            if (list.Count < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 80)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Add_Images(list[i], i);
                }
            }
            else
            {
                for (int i = 0; i < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 80 - 1; i++)
                {
                    Add_Images(list[i], i);
                }
            }
            
            // Added last, so the exit button is the final panel child, which item_Click and the
            // drop handler depend on.
            Add_Exit();

            // Docks the window near the bottom edge. On a 1080-pixel screen, 1080 / 120 is 9, so
            // Top = 1080 - Height - 9 + 10 and the window's bottom lands at 1081.
            this.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Height - System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 120 + 10;
            // Centres the window using the width built up by the Add_ calls. Later changes to
            // Width are matched by shifts of Left so the window stays centred.
            this.Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;

            p.Close();

            // Runs after the dock has been placed, setting the system taskbar to auto-hide through
            // AutoHideTaskbar.
            AutoHideTaskbar.SetTaskBarState(AutoHideTaskbar.TaskBarState.AutoHide);
        }

        /// <summary>
        /// Builds the side-panel button at panel position 0. Unlike the other buttons it does not
        /// widen the window, and its context menu opens the About window instead of deleting.
        /// </summary>
        private void Add_SideBar()
        {
            Grid grid = new Grid();
            grid.Height = 70;
            RowDefinition r1 = new RowDefinition();
            grid.RowDefinitions.Add(r1);

            Image image = new Image();
            image.ToolTip = "我的程序\r\nPrograms";
            image.Source = (ImageSource)isc.ConvertFrom("pack://application:,,,/HT.png");
            image.VerticalAlignment = VerticalAlignment.Top;
            image.Margin = new Thickness(5);
            image.Width = Button_Width;
            image.Height = Button_Height;     
            image.Tag = new string[] { ".\\SideBar.exe" };
            image.MouseLeftButtonUp += new MouseButtonEventHandler(SideBar_MouseLeftButtonUp);
            ContextMenu contextMenu = new ContextMenu();
            MenuItem item = new MenuItem();

            item.Header = "关于\r\nAbout";
            item.FontSize = 15;
            item.Click += new RoutedEventHandler(about_Click);
            contextMenu.Items.Add(item);
            image.ContextMenu = contextMenu;
            Grid.SetRow(image, 0);

            Label label = new Label();
            label.Foreground = Brushes.White;
            label.VerticalAlignment = VerticalAlignment.Bottom;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.Content = "我的程序\r\nPrograms";
            label.FontSize = 8;
            Grid.SetRow(label, 0);

            grid.Children.Add(image);
            grid.Children.Add(label);
            this.fishEyePanel.Children.Add(grid);
        }

        /// <summary>
        /// Builds the exit button. The drop handler removes the existing one and calls this again
        /// so it stays last, and each call adds 80 to Width.
        /// </summary>
        private void Add_Exit()
        {
            Grid grid = new Grid();
            grid.Height = 70;
            RowDefinition r1 = new RowDefinition();
            grid.RowDefinitions.Add(r1);

            Image image = new Image();
            image.ToolTip = "退出\r\nExit";
            image.Source = (ImageSource)isc.ConvertFrom("pack://application:,,,/Exit.png");
            image.VerticalAlignment = VerticalAlignment.Top;
            image.Margin = new Thickness(5);
            image.Width = Button_Width;
            image.Height = Button_Height;
            image.MouseLeftButtonUp += new MouseButtonEventHandler(Exit_MouseLeftButtonUp);
            Grid.SetRow(image, 0);

            Label label = new Label();
            label.Foreground = Brushes.White;
            label.VerticalAlignment = VerticalAlignment.Bottom;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.Content = "退出\r\nExit";
            label.FontSize = 8;
            Grid.SetRow(label, 0);

            grid.Children.Add(image);
            grid.Children.Add(label);
            this.fishEyePanel.Children.Add(grid);            
            this.Width += Button_Width * 2;
        }

        /// <summary>
        /// Closes the side panel, if it is open, before closing the dock.
        /// </summary>
        private void Exit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sideBar != null)
            {
                sideBar.Close();
            }
            this.Close();
        }

        /// <summary>
        /// Toggles the side panel. The first click creates it and shows it behind a progress
        /// window. The next click closes the panel's own main window if it has one, then closes the
        /// panel and clears the field, so the click after that creates a new panel.
        /// </summary>
        private void SideBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sideBar == null)
            {
                Progress.Window1 p = new Progress.Window1();
                p.Title = "Loading...";
                p.ShowInTaskbar = false;
                p.Show();

                sideBar = new SideBar.Window1();
                sideBar.Show();
                p.Close();
            }
            else
            {
                if (sideBar.mainWindow != null)
                {
                    sideBar.mainWindow.Close();
                }
                sideBar.Close();
                sideBar = null;
            }
        }

        /// <summary>
        /// Builds the button for list entry i. i is incremented first so it equals the button's
        /// panel position: entry 0 sits at position 1, after the side-panel button.
        /// </summary>
        private void Add_Images(string path, int i)
        {
            i++;
            Grid grid = new Grid();
            grid.Height = 70;
            RowDefinition r1 = new RowDefinition();
            grid.RowDefinitions.Add(r1);

            Image image = new Image();
            // The file name without its folder and without ".exe", so C:\Windows\notepad.exe gives
            // notepad. This text also names the fallback resource image and the label.
            image.ToolTip = path.Substring(path.LastIndexOf('\\') + 1).Replace(".exe", "");
            image.VerticalAlignment = VerticalAlignment.Top; 
            image.Margin = new Thickness(5);
            image.Width = Button_Width;
            image.Height = Button_Height;            
            
            

            // For an existing file the icon is taken from the file itself. Anything else, such as
            // a folder, gets an image from the application's resources.
            if (File.Exists(path))
            {
                Icon ico;

                try
                {
                    IconExtractor extractor = new IconExtractor(path);
                    ico = extractor.GetIcon(0);
                    // Chooses among the frames of the first icon. Each frame is appended to the
                    // same stream, and size holds the stream length after the last chosen frame. A
                    // frame replaces the choice when its width is at least the current choice's,
                    // is at most 128, and writing it grew the stream past that mark.
                    Icon[] icons = IconExtractor.SplitIcon(ico);
                    MemoryStream saved = new MemoryStream();
                    ico.Save(saved);
                    long size = saved.Length;
                    for (int j = 0; j < icons.Length; j++)
                    {
                        icons[j].Save(saved);
                        if (icons[j].Width >= ico.Width && icons[j].Width <= 128 && saved.Length > size)
                        {
                            ico = icons[j];
                            size = saved.Length;
                        }
                    }
                }
                catch(Exception)
                {
                    // The program's icon, copied beside it and read from the working directory.
                    ico = new Icon(@".\ico.ico");
                }         

                // GetHbitmap returns a GDI bitmap handle that the caller owns, so the BitmapSource
                // is built from it before the handle is freed.
                IntPtr ip = ico.ToBitmap().GetHbitmap();
                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                
                DeleteObject(ip);//删除对象，GDI资源回收  

                image.Source = bitmapSource;
            }
            else
            {
                try
                {
                    // Looks for a resource image named after the tooltip, such as
                    // Icon/notepad.png. If that conversion throws, the generic folder image is
                    // used instead.
                    image.Source = (ImageSource)isc.ConvertFrom("pack://application:,,,/Icon/" + image.ToolTip.ToString() + ".png");
                }
                catch (Exception)
                {
                    image.Source = (ImageSource)isc.ConvertFrom("pack://application:,,,/Icon/Folder.png");
                }
            }

            // Tag holds the path for image_MouseLeftButtonUp, and DataContext holds the panel
            // position, which is copied to the delete item for item_Click.
            image.Tag = new string[] { path };
            image.DataContext = i;           

            image.MouseLeftButtonUp += new MouseButtonEventHandler(image_MouseLeftButtonUp);
            ContextMenu contextMenu = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = "删除/Delete";
            item.FontSize = 15;
            item.DataContext = image.DataContext;
            item.Click += new RoutedEventHandler(item_Click);
            contextMenu.Items.Add(item);
            image.ContextMenu = contextMenu;

            Grid.SetRow(image, 0);            

            Label label = new Label();
            label.Foreground = Brushes.White;
            label.VerticalAlignment = VerticalAlignment.Bottom;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.Content = image.ToolTip;
            // Replaces known system program names with a two-line Chinese and English label. Any
            // other name is shown as it is.
            if (label.Content as string == "explorer")
            {
                label.Content = "我的电脑\r\nComputer";
            }
            else if (label.Content as string == "iexplore")
            {
                label.Content = "互联网\r\nInternet";
            }
            else if (label.Content as string == "notepad")
            {
                label.Content = "记事本\r\nNotepad";
            }
            else if (label.Content as string == "calc")
            {
                label.Content = "计算器\r\nCalculator";
            }
            else if (label.Content as string == "SnippingTool")
            {
                label.Content = "屏幕截图\r\nSnip";
            }
            else if (label.Content as string == "wmplayer")
            {
                label.Content = "播放器\r\nPlayer";
            }
            else if (label.Content as string == "taskmgr")
            {
                label.Content = "任务管理器\r\nTaskmgr";
            }
            else if (label.Content as string == "SndVol")
            {
                label.Content = "音 量\r\nVolume";
            }
            else if (label.Content as string == "mspaint")
            {
                label.Content = "画 图\r\nPaint";
            }
            else if (label.Content as string == "control")
            {
                label.Content = "设 置\r\nControl";
            }
            else if (label.Content as string == "mblctr")
            {
                label.Content = "移动中心\r\nMobile";
            }

            // Names longer than 20 characters are cut to their first 9 characters plus "...", so a
            // 25-character name becomes 12 characters.
            if ((label.Content as string).Length > 20)
            {
                label.Content = (label.Content as string).Substring(0, 9) + "...";
            }
               
            label.FontSize = 8;
            Grid.SetRow(label, 0);            

            grid.Children.Add(image);
            grid.Children.Add(label);
            this.fishEyePanel.Children.Add(grid);
            this.Width += Button_Width * 2;            
        }

        /// <summary>
        /// Removes the clicked entry. The menu item's DataContext is the panel position, so
        /// deleting position 3 removes the third app button and list[2].
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {            
            int index = (int)((MenuItem)sender).DataContext;
            fishEyePanel.Children.RemoveAt(index);
            // Renumbers the delete items of the buttons that moved down one place, so each matches
            // its new position. The loop stops before the last child, the exit button, whose image
            // has no context menu.
            for (int i = index; i < fishEyePanel.Children.Count - 1; i++)
            {
                ((MenuItem)((Image)((Grid)fishEyePanel.Children[i]).Children[0]).ContextMenu.Items[0]).DataContext = i;
            }
            
            // The window loses 80 pixels of width and moves right by half of that, which keeps its
            // centre where it was.
            this.Width -= Button_Width * 2;
            this.Left += Button_Width;

            // Rebuilds text with one CRLF-terminated line per remaining entry, then overwrites
            // touchbar.txt in the same UTF-16 encoding the constructor reads.
            list.RemoveAt(index - 1);
            text = string.Empty;
            for (int i = 0; i < list.Count; i++)
            {
                text += list[i] + "\r\n";
            }
            try
            {
                StreamWriter sw = new StreamWriter(@".\touchbar.txt", false, Encoding.Unicode);
                sw.Write(text);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("无效的配置文件！\r\nInvalid Setup File!");
            }
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            About_Window ab = new About_Window();
            ab.Show();
        }

        /// <summary>
        /// Closes any earlier TouchCenter window, then starts the path in Tag if it is an existing
        /// file. Otherwise it opens a new TouchCenter window for the clicked image, showing the
        /// progress window only in that case. Any exception is reported with its message and closes
        /// the progress window.
        /// </summary>
        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Progress.Window1 p = new Progress.Window1();
            p.Title = "Loading...";
            p.ShowInTaskbar = false;
            try
            {
                if (mainWindow != null)
                {
                    mainWindow.Close();
                }
                if (File.Exists(((string[])((Image)sender).Tag)[0]))
                {
                    System.Diagnostics.Process.Start(((string[])((Image)sender).Tag)[0]);
                }
                else
                {
                    p.Show();
                    mainWindow = new TouchCenter.MainWindow((Image)sender);
                    p.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Invalid Path!" + ex.Message);
                if (p != null)
                {
                    p.Close();
                }
            }
        }

        /// <summary>
        /// Only a string of length zero counts as empty, so lines made of spaces are kept as
        /// entries.
        /// </summary>
        private bool IsEmpty(string s)
        {
            if (s == string.Empty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a dropped program to the dock and to the file. Any failure, including an icon that
        /// cannot be read or a failed write, ends in the format message, because this path has no
        /// fallback icon.
        /// </summary>
        private void fishEyePanel_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // FileNameW with autoconversion gives the dropped paths as a string array, and
                // only the first is used. A drop with no file name gives null, and indexing it
                // throws into the catch.
                string path = ((string[])e.Data.GetData("FileNameW", true))[0];
                // Only paths ending in "exe", matched case-sensitively, are added. Other drops are
                // ignored without a message.
                if (path.EndsWith("exe"))
                {
                    Grid grid = new Grid();
                    grid.Height = 60;
                    RowDefinition r1 = new RowDefinition();
                    grid.RowDefinitions.Add(r1);

                    Image image = new Image();
                    image.VerticalAlignment = VerticalAlignment.Top;
                    image.Margin = new Thickness( 5);
                    image.Width = Button_Width;
                    image.Height = Button_Height;
                    image.ToolTip = path.Substring(path.LastIndexOf('\\') + 1).Replace(".exe", "");

                    Icon ico;

                    IconExtractor extractor = new IconExtractor(path);
                    ico = extractor.GetIcon(0);
                    Icon[] icons = IconExtractor.SplitIcon(ico);
                    MemoryStream saved = new MemoryStream();
                    ico.Save(saved);
                    long size = saved.Length;
                    for (int j = 0; j < icons.Length; j++)
                    {
                        icons[j].Save(saved);
                        if (icons[j].Width >= ico.Width && icons[j].Width <= 128 && saved.Length > size)
                        {
                            ico = icons[j];
                            size = saved.Length;
                        }
                    }            

                    IntPtr ip = ico.ToBitmap().GetHbitmap();
                    BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                
                    DeleteObject(ip);//删除对象，GDI资源回收   

                    image.Source = bitmapSource;

                    image.Tag = new string[] { path };
                    // The new button takes the exit button's position, Children.Count - 1. Below,
                    // the exit button is removed, this grid is added in its place, and a new exit
                    // button is appended after it.
                    image.DataContext = fishEyePanel.Children.Count - 1 ;

                    image.MouseLeftButtonUp += new MouseButtonEventHandler(image_MouseLeftButtonUp);
                    ContextMenu contextMenu = new ContextMenu();

                    MenuItem item = new MenuItem();
                    item.Header = "删除/Delete";
                    item.FontSize = 15;
                    item.DataContext = image.DataContext;
                    item.Click += new RoutedEventHandler(item_Click);
                    contextMenu.Items.Add(item);
                    image.ContextMenu = contextMenu;

                    Grid.SetRow(image, 0);

                    Label label = new Label();
                    label.Foreground = Brushes.White;
                    label.VerticalAlignment = VerticalAlignment.Bottom;
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                    label.Content = image.ToolTip;

                    // Here the label is cut once it passes 10 characters, keeping its first 9
                    // characters plus "...".
                    if ((label.Content as string).Length > 10)
                    {
                        label.Content = (label.Content as string).Substring(0, 9) + "...";
                    }

                    label.FontSize = 8;
                    Grid.SetRow(label, 0);                    

                    grid.Children.Add(image);
                    grid.Children.Add(label);
                    fishEyePanel.Children.RemoveAt(fishEyePanel.Children.Count - 1);
                    fishEyePanel.Children.Add(grid);
                    Add_Exit();

                    // Add_Exit widened the window by 80, so moving left by 40 keeps the window
                    // centred.
                    this.Left -= Button_Width;
                    // Subtracting one turns the panel position into the list index, which keeps
                    // list in panel order.
                    list.Insert((int)image.DataContext - 1, path);
                    // Appends instead of rebuilding. When text is empty the leading CRLF yields a
                    // blank first line, which the loader's Trim and RemoveAll discard.
                    text = text + "\r\n" + path;
                    // Overwrites touchbar.txt in UTF-16, the encoding the constructor reads.
                    StreamWriter sw = new StreamWriter(@".\touchbar.txt", false, Encoding.Unicode);
                    sw.Write(text);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("不支持此格式！\r\nInvalid Format!");
            }
        }
    }
}
