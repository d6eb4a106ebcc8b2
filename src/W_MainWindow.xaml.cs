/*
 * Labels the window's five buttons with text from the language resources and starts a loading
 * animation. Each button then sends one command through Class_ServerConnect and shows the answer
 * text the service returns in a W_Msgbox. CallService wraps every call in the shared
 * Class_DataCenter.MouseBusy flag. A hook on the window's messages lets another copy of the
 * program bring this window forward.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace PeldeNor
{
    public partial class W_MainWindow : Window
    {
        internal W_MainWindow()
        {
            InitializeComponent();

            Title = Class_DataCenter.DisplayName;
            // Button captions are set in code, after InitializeComponent has created the named
            // controls, so they follow the language dictionary loaded at startup.
            Button_Install.Content = Class_MultiLang.LoadMultiLang("M_Main_Install");
            Button_Disable.Content = Class_MultiLang.LoadMultiLang("M_Main_Disable");
            Button_Apply.Content = Class_MultiLang.LoadMultiLang("M_Main_Apply");
            Button_SetBackupImagePath.Content = Class_MultiLang.LoadMultiLang("M_Main_SetBackupImagePath");
            Button_BackupNow.Content = Class_MultiLang.LoadMultiLang("M_Main_BackupNow");

            new CGIFParse().SetGIFAnimation("pack://application:,,,/Images/Loading.gif", Canvas_Loading, true, true);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the native window handle, which exists from OnSourceInitialized
            // onward but not yet in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Another instance broadcasts WM_SHOWAPP before it exits, so this one comes to the front.
            if (msg == Class_DataCenter.WM_SHOWAPP)
            {
                // Show brings back a hidden window and setting Normal restores a minimized one.
                // Activate then gives it focus.
                Show();
                WindowState = WindowState.Normal;
                Activate();
            }
            // It returns zero and leaves handled false, so every message, WM_SHOWAPP included,
            // still gets WPF's own handling.
            return IntPtr.Zero;
        }

        private async Task<string> CallService(Func<Task<string>> ServiceCall)
        {
            // The await resumes on the UI thread, so MouseBusy is set and cleared on that thread
            // around the service round trip.
            Class_DataCenter.MouseBusy = true;
            string Answer = await ServiceCall();
            Class_DataCenter.MouseBusy = false;
            return Answer;
        }

        private void ShowAnswer(string Answer)
        {
            new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Msgbox_ServiceAnswer", "[Answer]", Answer, "", "M_Msgbox_OK", "").ShowDialog();
        }

        private async void Button_Install_Click(object sender, RoutedEventArgs e)
        {
            string Answer = await CallService(Class_ServerConnect.Install_RAMDisk);
            W_Msgbox Msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.YesNo, "M_Msgbox_InstallReboot", "[Answer]", Answer, "M_Msgbox_Yes", "", "M_Msgbox_No");
            Msgbox.ShowDialog();
            // The program reboots only when the user picks Yes after a successful or failed
            // install answer alike.
            if (Msgbox.messageBoxResult == MessageBoxResult.Yes)
                Class_APP.Reboot();
        }

        private async void Button_Disable_Click(object sender, RoutedEventArgs e)
        {
            ShowAnswer(await CallService(Class_ServerConnect.SetDisable));
        }

        private async void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // The lambda reads the text box when the call is made, so the text current at click
            // time is sent.
            ShowAnswer(await CallService(() => Class_ServerConnect.Apply(TextBox_SettingData.Text)));
        }

        private async void Button_SetBackupImagePath_Click(object sender, RoutedEventArgs e)
        {
            ShowAnswer(await CallService(() => Class_ServerConnect.SetBackupImagePath(TextBox_ImageFullPath.Text)));
        }

        private async void Button_BackupNow_Click(object sender, RoutedEventArgs e)
        {
            ShowAnswer(await CallService(Class_ServerConnect.BackupNow));
        }
    }
}
