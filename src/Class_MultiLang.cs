/*
 * Chooses a language dictionary, merges it into the application resources, and then looks up
 * strings by key. The LCID comes from the stored setting, then the system default, then 1033, and
 * it names the XAML file loaded. If that file cannot be loaded, 1033.xaml is tried before the
 * program exits.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace PeldeNor
{
    class Class_MultiLang
    {
        static private ResourceDictionary resourceDictionary = null;
        static internal int LCID = 0;
        [DllImport("kernel32.dll", EntryPoint = "GetSystemDefaultLCID", CharSet = CharSet.Auto)]
        static extern ushort GetSystemDefaultLCID();
        static internal void Load_ResourceDictionary()
        {
            try
            {
                // A missing or unreadable value leaves LCID at 0 so the next source is used.
                LCID = Convert.ToInt32(PELRAVEL_API.Class_Registry.GetKeyValue("", "LCID"));
            }
            catch { }
            try
            {
                if (LCID == 0)
                    LCID = GetSystemDefaultLCID();
            }
            catch { }
            if (LCID == 0)
                LCID = 1033;
            try
            {
                // For example LCID 2052 loads /Resources/MultiLang/2052.xaml; clearing first keeps
                // only one language dictionary merged.
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(@"/Resources/MultiLang/" + LCID + ".xaml", UriKind.RelativeOrAbsolute));
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            catch
            {
                try
                {
                    resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(@"/Resources/MultiLang/1033.xaml", UriKind.RelativeOrAbsolute));
                    Application.Current.Resources.MergedDictionaries.Clear();
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
                catch { new W_Msgbox().ShowErrorLang(); Environment.Exit(0); }
            }
        }
        internal static string LoadMultiLang(string MultiKey)
        {
            // A missing key yields "--" instead of null.
            return Application.Current.TryFindResource(MultiKey) == null ? @"--" : Application.Current.TryFindResource(MultiKey).ToString();
        }
    }
}
