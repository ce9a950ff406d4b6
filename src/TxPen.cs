/*
 * Runs the WPF application as a single instance. If another process has the same name, it shows a
 * message and shuts down. Otherwise it shows the singleton window, then asks a native library
 * whether the hardware is supported, and shuts down if the answer is no or the query throws. Each
 * shutdown after the window appears first sets the taskbar back to always-on-top.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;

namespace TouchBar
{
    public static class PenChecker
    {
        /// <summary>
        /// Holds the cached answer, valid only once _hasChecked is true.
        /// </summary>
        private static bool _checkResult = false;
        private static bool _hasChecked = false;

        [DllImport("Check32.dll")]
        private static extern int CYCheckWriteBoard();

        /// <summary>
        /// Calls the native function at most once per process. If the call throws, _hasChecked
        /// stays false, so the next call retries.
        /// </summary>
        public static bool Check()
        {
            if (!_hasChecked) {
                int result = CYCheckWriteBoard();
                _checkResult = result != 0;
                _hasChecked = true;
            }

            return _checkResult;
        }
    }
    public class App : Application
    {
        public App()
        {
            // Another process with this name means a copy is already running.
            if (RunningInstance() == null)
            {
                Window1 window1 = Window1.getInstance();
                window1.Closed += new EventHandler(window1_Closed);
                window1.Show();
                try {
                    if (!PenChecker.Check()) {
                        MessageBox.Show("该程序需要运行于汉王TouchPad之上。\r\n经检测，您的设备不是TouchPad，因此该程序将被关闭。\r\nThis application needs to be run on Brilator TouchPad.\r\n As your machine is not a TouchPad, the application will be terminated.");
                        AutoHideTaskbar.SetTaskBarState(AutoHideTaskbar.TaskBarState.AlwaysTop);
                        this.Shutdown();
                    }
                } catch (Exception err) {
                    MessageBox.Show(err.Message + "无法检测硬件信息！\r\nCannot get the hardware information!");
                    AutoHideTaskbar.SetTaskBarState(AutoHideTaskbar.TaskBarState.AlwaysTop);
                    this.Shutdown();
                }
            }
            else
            {
                MessageBox.Show("程序已经运行!\r\nProgram has been running!");
                this.Shutdown();
            }
        }

        private void window1_Closed(object sender, EventArgs e)
        {
            AutoHideTaskbar.SetTaskBarState(AutoHideTaskbar.TaskBarState.AlwaysTop);
            this.Shutdown();
        }

        /// <summary>
        /// Matches on process name only and returns the first other process found, or null.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
                if ((process.Id != current.Id) && (process.ProcessName == current.ProcessName))
                    return process;
            return null;
        }

        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            var app = new App();
            app.Run();
        }
    }
}
