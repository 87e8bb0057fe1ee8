/*
 * Starts the WPF application only when given exactly three arguments, storing them in MainWindow's
 * static Code, UserId and NickName before App is created; any other count exits without a window.
 */
using System;
using System.Windows;
using XFMsgPushClient;

namespace Launcher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                if (args == null || args.Length != 3)
                    return;
                MainWindow.Code = args[0];
                MainWindow.UserId = args[1];
                MainWindow.NickName = args[2];

            }
            catch (Exception)
            {

                return;
            }
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
