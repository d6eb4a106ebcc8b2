/*
 * Overrides startup to run the Class_APP and Class_MultiLang steps in order, then creates the main
 * window, keeps it in Class_DataCenter.MainWindow and shows it.
 */
using System.Windows;

namespace PeldeNor
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Class_APP.DetectRepeatOpen();
            Class_MultiLang.Load_ResourceDictionary();
            Class_APP.DetectSupportOS();
            Class_APP.Init_notifyIcon();
            Class_DataCenter.MainWindow = new W_MainWindow();
            Class_DataCenter.MainWindow.Show();
        }
    }
}
