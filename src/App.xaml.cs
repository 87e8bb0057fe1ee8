/*
 * Subscribes to three global exception sources once the WPF application starts and logs each
 * through LogUtil.Log when it exists. Each source is handled differently: UI-thread exceptions are
 * marked handled so the app keeps running, unobserved task exceptions are marked observed, and
 * AppDomain-level exceptions shut the app down.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace XFMsgPushClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += App_Startup;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// UI线程抛出的未捕获的全局异常
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Handled is set before logging, so the app survives even if the log write throws;
                // that second failure is logged in the catch, which then shuts the app down.
                e.Handled = true;
                if (LogUtil.Log != null)
                    LogUtil.Log.WriteLog("UI线程抛出的未捕获的全局异常", e.Exception.Message, e.Exception.StackTrace);
            }
            catch (Exception ex)
            {
                if (LogUtil.Log != null)
                    LogUtil.Log.WriteLog("UI线程抛出的未捕获的全局异常", ex.Message, ex.StackTrace);
                Application.Current.Shutdown();
            }
 
        }
        /// <summary>
        /// 全局异常----未检查的异常
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // When IsTerminating is true the runtime ends the process regardless of this handler,
            // and the log text records that.
            if (e.IsTerminating)
            {
                sb.Append("进程退出");
            }
            sb.Append("\n异常信息");
            // ExceptionObject is typed as object, so a thrown non-Exception value falls back to
            // its ToString text.
            if (e.ExceptionObject is Exception exception)
            {
                sb.Append(exception.Message);

            }
            else
            {
                sb.Append(e.ExceptionObject);
            }
            if (LogUtil.Log != null)
                LogUtil.Log.WriteLog("程序致命错误", sb.ToString(), string.Empty);
            // This handler runs on the thread that threw, so the shutdown is handed to the UI thread.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
        /// <summary>
        /// 未观察到的任务异常
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        { 
                if (LogUtil.Log != null)
                    LogUtil.Log.WriteLog("未监察的UI线程的异常", e.Exception.Message, e.Exception.StackTrace);
                // Marking the exception observed keeps the runtime's unobserved-exception policy
                // from escalating it.
                e.SetObserved();
            
        }
    }
}
