// Stand-in for the maker's PELRAVEL_API library, which can't be had here: written from PeldeNor's
// own calls, only the members it uses.
using Microsoft.Win32;
using System.IO;

namespace PELRAVEL_API
{
    public static class Class_Registry
    {
        // The program's own key; SubKey is a key below it, "" for the key itself.
        static string ProgramKey = @"Software\PELRAVEL\RAMDisk";

        /// <summary>
        /// Returns the named value under HKEY_CURRENT_USER\Software\PELRAVEL\RAMDisk\SubKey as text,
        /// or null when the key or the value is missing.
        /// </summary>
        public static string GetKeyValue(string SubKey, string ValueName)
        {
            using (RegistryKey Key = Registry.CurrentUser.OpenSubKey(Path.Combine(ProgramKey, SubKey)))
            {
                return Key?.GetValue(ValueName)?.ToString();
            }
        }
    }
}
