/*
 * Boots the host on the scene named by the first argument, if there is one, and prints its reply
 * to each console line until it quits or input ends.
 */
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // An unknown scene name lists the known scenes and exits with code 1.
            if (args.Length > 0 && Array.IndexOf(HostScenes.Names, args[0]) < 0)
            {
                Console.WriteLine("no scene " + args[0] + "; the scenes: " + string.Join(", ", HostScenes.Names));
                return 1;
            }
            var host = new GameHost();
            Console.Write(host.Boot(args.Length > 0 ? args[0] : null));
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
