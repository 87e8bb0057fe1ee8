using System;
using System.IO;
using System.Windows;
using XFMsgPushClient.Util;

namespace XFMsgPushClient
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Creates the exception log first, then the chat store, both in the app folder.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = NickName;
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            LogUtil.CreateLogUtil("ExceptionMsg", Path.Combine(appFolder, "ExceptionMsg.db"));
            MsgUtil.CreateInitDb(Path.Combine(appFolder, Code + "_" + UserId + ".db"), UserId);
        }

        private void BtnExceptionMsg_Click(object sender, RoutedEventArgs e)
        {
            new ExceptionMsgWindow(DateTime.Today, DateTime.Now).Show();
        }
    }
}
