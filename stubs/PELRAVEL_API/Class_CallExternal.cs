// Stand-in for the maker's PELRAVEL_API library, which can't be had here: written from PeldeNor's
// own calls, only the members it uses.
using System.Diagnostics;

namespace PELRAVEL_API
{
    public static class Class_CallExternal
    {
        /// <summary>
        /// Starts FileName with Arguments; NoWindow runs it without a window, WaitForExit waits
        /// until it has ended.
        /// </summary>
        public static void Process_ExecuteInfo(string FileName, string Arguments, bool NoWindow, bool WaitForExit)
        {
            ProcessStartInfo StartInfo = new ProcessStartInfo(FileName, Arguments);
            StartInfo.UseShellExecute = false;
            StartInfo.CreateNoWindow = NoWindow;
            using (Process _Process = Process.Start(StartInfo))
            {
                if (WaitForExit) _Process.WaitForExit();
            }
        }
    }
}
