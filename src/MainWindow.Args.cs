namespace XFMsgPushClient
{
    public partial class MainWindow
    {
        /// <summary>
        /// The three launch arguments, set by Launcher.Program before the application starts.
        /// </summary>
        public static string Code;
        public static string UserId;
        public static string NickName;
    }
}
