/*
 * Bootstraps the WPF application. On startup it installs the process-wide app linker and
 * application object, then opens the login window. Any exception that escapes the UI dispatcher is
 * swallowed, written to a log file and reported in a message box.
 */
using ZalvaNex;
using ZalvaNex.Controls;
using System;
using System.Windows;
namespace ZalvaNex.CP.App
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            AppLinker.SetCurrentAppLinker(new ApplicationLinker());
            CoreApp.SetCurrentApplication(new LotteryApp());

            LoginWindow loginWin = new LoginWindow();
            loginWin.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running instead of terminating.
            e.Handled = true;

            DevTools.WriteNote("错误信息：" + e.Exception.Message + "\r\n堆栈信息：" + e.Exception.StackTrace, "note.log",
                              CoreApp.Current.ConfigRootPath);

            // The message box is queued with BeginInvoke rather than shown inline, so the handler
            // returns first.
            e.Dispatcher.BeginInvoke(new Action(() =>
            {
                RGBMessageBox.Show("发生异常错误，如有需要可以查看错误日志文件：\n" + CoreApp.Current.ConfigRootPath + "note.log", "异常错误",
                                  Application.Current.MainWindow, RGBMesType.Error);
            }));
        }
    }
}
