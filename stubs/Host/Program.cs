// Stand-in for an Android phone running the app (no Android workload here): the text-mode host loads
// the app, starts its launcher activity and reads commands from stdin, printing each screen.
using System;
using System.Reflection;
using AndroidHost;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = ".device";
            int api = 28;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--api" && i + 1 < args.Length && int.TryParse(args[i + 1], out int level))
                {
                    api = level;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("usage: Host [--data DIR] [--api N]");
                    return 2;
                }
            }
            var device = new Device(data, Assembly.Load("AuditApp.Droid"), api);
            Console.WriteLine(device.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(device.Do(line));
            }
            device.Do("quit");
            return 0;
        }
    }
}
