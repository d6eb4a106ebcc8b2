// Stand-in for PeldeNor_Service (see Class_Service.cs): mono PeldeNor_Service.exe [key]
using System;
using System.Threading;

namespace PeldeNor_Service
{
    static class Program
    {
        static void Main(string[] args)
        {
            new Class_Service(args.Length > 0 ? args[0] : Class_Service.DefaultKey).Start();
            Console.WriteLine("PeldeNor_Service stand-in listening on http://127.0.0.1:22000/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
