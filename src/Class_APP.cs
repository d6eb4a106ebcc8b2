/*
 * Static start-up and shell helpers: pumping pending dispatcher work, guarding against a second
 * running instance, killing processes by name, refusing old Windows versions, creating the tray
 * icon and restarting the machine. Several read shared values from Class_DataCenter, and
 * Init_notifyIcon stores the tray icon there.
 */
using PELRAVEL_API;
using System;
using System.Windows.Forms;
using System.Windows.Threading;
using System.IO;
using System.Windows;
using System.Diagnostics;

namespace PeldeNor
{
    static class Class_APP
    {
        /// <summary>
        /// Pushes a nested dispatcher frame that ends when its own Normal-priority callback runs,
        /// so operations queued ahead of it are processed first and the call then returns.
        /// </summary>
        internal static void Do()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
        internal static void DetectRepeatOpen()
        {
            Process[] _Process = Process.GetProcessesByName(Class_DataCenter.ProcessName);
            // The current process is one of the matches, so a count above one means another copy
            // is running; that copy is asked by broadcast to show itself and this one exits.
            if (_Process.Length > 1)
            {
                Class_DataCenter.PostMessage((IntPtr)Class_DataCenter.HWND_BROADCAST, Class_DataCenter.WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);
                Environment.Exit(0);
            }
        }
        internal static void KillProcess(string ProcessName)
        {
            try
            {
                Process[] _Process = Process.GetProcessesByName(ProcessName);
                // Failures for a single process are swallowed so the remaining processes are still
                // tried.
                foreach (Process _p in _Process) { try { _p.Kill(); } catch { } }
            }
            catch { }
        }
        internal static void DetectSupportOS()
        {
            int _Windows_Version = 0;
            try
            {
                // Major versions below 6 are refused, and a failure to read the version is treated
                // the same way.
                _Windows_Version = Environment.OSVersion.Version.Major;
                if (_Windows_Version < 6) { new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_NotSupport", "", "M_Msgbox_OK", "").ShowDialog(); Environment.Exit(0); }
            }
            catch
            {
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_NotSupport", "", "M_Msgbox_OK", "").ShowDialog(); Environment.Exit(0);
            }
        }
        internal static void Init_notifyIcon()
        {
            Class_DataCenter.notifyIcon = new NotifyIcon();
            Class_DataCenter.notifyIcon.Text = Class_DataCenter.ProjectName;
            // The icon is built at 16x16 from the application resource stream.
            using (Stream iconStream = System.Windows.Application.GetResourceStream(Class_DataCenter.Uri_Icon).Stream)
                Class_DataCenter.notifyIcon.Icon = new System.Drawing.Icon(iconStream, new System.Drawing.Size(16, 16));
            Class_DataCenter.notifyIcon.Visible = true;
        }
        internal static void Reboot()
        {
            // shutdown.exe with -r -f -t 0 restarts immediately, forcing running applications to
            // close.
            PELRAVEL_API.Class_CallExternal.Process_ExecuteInfo(@"shutdown.exe", @"-r -f -t 0", true, false);
        }
    }
}
