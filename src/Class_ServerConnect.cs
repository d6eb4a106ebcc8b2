/*
 * Sends commands to a local HTTP service and returns each reply as text. Each internal method
 * names a command, optionally builds a query with JoinData, and passes that path to
 * DownloadWebData. DownloadWebData prefixes the base address, sends the fixed user name with Key
 * as credentials, and reads the whole response into memory. Any failure, including a timeout
 * abort, returns the same error text instead of throwing, so callers must inspect the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.SQLite;
using System.Data;
using System.IO;


using System.Management;
namespace PeldeNor
{
    static class Class_ServerConnect
    {
        static string IPEndPoint_Connected = @"http://127.0.0.1:22000/";           
        static string Key = "YOUR_SERVICE_KEY";
        /// <summary>
        /// Milliseconds: 30 * 1000 = 30 seconds, used both as the request timeout and as the async
        /// wait limit.
        /// </summary>
        static int Timeout = 30*1000;          
        static string JoinData(string In_Command , string In_Data)
        {            
            // Empty command or data yields "", which requests the base address itself.
            if (string.IsNullOrEmpty(In_Command) || string.IsNullOrEmpty(In_Data)) return "";            
            // Drops one trailing '&' only, e.g. "a=1&b=2&" becomes "a=1&b=2".
            if (In_Data.Substring(In_Data.Length-1,1).Equals("&"))In_Data =In_Data.Remove(In_Data.Length - 1, 1);                      
            return string.Format("{0}?{1}", In_Command, In_Data);
        }
        static string JoinData(string In_Command ,string In_Key , string In_Data)
        {
            if (string.IsNullOrEmpty(In_Command) || string.IsNullOrEmpty(In_Key) || string.IsNullOrEmpty(In_Data)) return "";            
            if (In_Data.Substring(In_Data.Length - 1, 1).Equals("&")) In_Data = In_Data.Remove(In_Data.Length - 1, 1);            
            // Only the value is escaped, e.g. "C:\img" becomes "C%3A%5Cimg", so the whole path
            // travels as one parameter.
            return string.Format("{0}?{1}={2}", In_Command, In_Key, Uri.EscapeDataString(In_Data));
        }
        static async Task<byte[]> DownloadWebData(string URL) 
        {            
            try
            {
                var conn = System.Net.WebRequest.CreateHttp(IPEndPoint_Connected+ URL);
                
                conn.Proxy = null;
                conn.Credentials = new System.Net.NetworkCredential("PELRAVEL", Key);
                conn.Timeout = Timeout;
                MemoryStream buff = new MemoryStream();
                Task<System.Net.WebResponse> responseTask = conn.GetResponseAsync();
                // GetResponseAsync does not apply Timeout, so the request is aborted once it passes.
                if (await Task.WhenAny(responseTask, Task.Delay(Timeout)) != responseTask) conn.Abort();
                // After an abort, awaiting the task throws and the catch below returns the error
                // text.
                using (System.Net.WebResponse response = await responseTask)
                    response.GetResponseStream().CopyTo(buff);
                
                return buff.ToArray();
            }        
            catch { return Encoding.UTF8.GetBytes("ErrorCode : 0x99999999"); }
        }
        internal static async Task<string> Install_RAMDisk()
        {
            return Encoding.UTF8.GetString(await DownloadWebData(@"Install_RAMDisk"));
        }
        internal static async Task<string> SetDisable()
        {
            return Encoding.UTF8.GetString(await DownloadWebData(@"SetDisable"));
        }
        internal static async Task<string> Apply(string SettingData)
        {
            // SettingData goes through unescaped, so it must already be an encoded query string.
            return Encoding.UTF8.GetString(await DownloadWebData(JoinData("Apply", SettingData)));           
        }
        internal static async Task<string> SetBackupImagePath(string ImageFullPath)
        {
            return Encoding.UTF8.GetString(await DownloadWebData(JoinData("SetBackupImagePath","ImageFullPath", ImageFullPath)));
        }
        internal static async Task<string> BackupNow()
        {
            return Encoding.UTF8.GetString(await DownloadWebData(@"BackupNow"));
        }
    }
}
