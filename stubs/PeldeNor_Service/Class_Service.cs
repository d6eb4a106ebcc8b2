// Stand-in for PeldeNor_Service, the RAM disk's own service (a device driver's service, not rebuilt
// here). It answers PeldeNor's five commands on http://127.0.0.1:22000/ from state kept in memory:
// whether the RAM disk is enabled, the applied settings and the backup image path.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace PeldeNor_Service
{
    public class Class_Service
    {
        public const string DefaultKey = "YOUR_SERVICE_KEY";
        const string Success = "ErrorCode : 0x00000000";
        const string UnknownCommand = "ErrorCode : 0x00000001";
        const string MissingData = "ErrorCode : 0x00000002";

        public bool Enabled { get; private set; }
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        public string BackupImagePath { get; private set; }

        readonly string Key;
        HttpListener Listener;

        public Class_Service(string Key)
        {
            this.Key = Key;
        }

        public void Start()
        {
            Listener = new HttpListener();
            Listener.Prefixes.Add("http://127.0.0.1:22000/");
            Listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext Context;
                try { Context = Listener.GetContext(); }
                catch (Exception) { return; }

                HttpListenerBasicIdentity Identity = Context.User?.Identity as HttpListenerBasicIdentity;
                if (Identity == null || Identity.Name != "PELRAVEL" || Identity.Password != Key)
                {
                    Console.WriteLine("{0} -> 401", Context.Request.RawUrl);
                    Context.Response.StatusCode = 401;
                    Context.Response.Close();
                    continue;
                }

                string Answer = Answer_Command(Context.Request.Url.AbsolutePath.Trim('/'), Context.Request.Url.Query.TrimStart('?'));
                Console.WriteLine("{0} -> {1}", Context.Request.RawUrl, Answer);
                byte[] Body = Encoding.UTF8.GetBytes(Answer);
                Context.Response.OutputStream.Write(Body, 0, Body.Length);
                Context.Response.Close();
            }
        }

        string Answer_Command(string Command, string Query)
        {
            Dictionary<string, string> Pairs = new Dictionary<string, string>();
            foreach (string Pair in Query.Length == 0 ? new string[0] : Query.Split('&'))
            {
                string[] NameValue = Pair.Split(new[] { '=' }, 2);
                Pairs[Uri.UnescapeDataString(NameValue[0])] = NameValue.Length > 1 ? Uri.UnescapeDataString(NameValue[1]) : "";
            }

            switch (Command)
            {
                case "Install_RAMDisk":
                    Enabled = true;
                    return Success;
                case "SetDisable":
                    Enabled = false;
                    return Success;
                case "Apply":
                    if (Pairs.Count == 0) return MissingData;
                    foreach (KeyValuePair<string, string> Pair in Pairs) Settings[Pair.Key] = Pair.Value;
                    return Success;
                case "SetBackupImagePath":
                    if (!Pairs.ContainsKey("ImageFullPath")) return MissingData;
                    BackupImagePath = Pairs["ImageFullPath"];
                    return Success;
                case "BackupNow":
                    return BackupImagePath == null ? MissingData : Success;
                default:
                    return UnknownCommand;
            }
        }
    }
}
