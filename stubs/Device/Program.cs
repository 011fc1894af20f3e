// The device stand-in's start: listens on LISTEN_ADDR from Device.exe.config and broadcasts each
// trade line typed on its standard input (in trades.txt's form).
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Device
{
    internal static class Program
    {
        private static void Main()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            string sAddr = ConfigurationManager.AppSettings["LISTEN_ADDR"];
            BackEnd oBackEnd = new BackEnd(Path.Combine(sDir, ConfigurationManager.AppSettings["USERS_FILE"]),
                Path.Combine(sDir, ConfigurationManager.AppSettings["TRADES_FILE"]));
            Server oServer = new Server(sAddr, oBackEnd);
            oServer.Start();
            Console.WriteLine("Device listening on " + sAddr + ". Type a trade line (as in trades.txt) to broadcast it.");
            string sLine;
            while ((sLine = Console.ReadLine()) != null) {
                try {
                    if (sLine.Trim() != "") {
                        oServer.Broadcast(oBackEnd.AddTrade(sLine));
                        Console.WriteLine("Trade broadcast.");
                    }
                } catch (Exception ex) {
                    Console.WriteLine("Not a trade line: " + ex.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
