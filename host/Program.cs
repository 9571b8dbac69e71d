using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new GameHost();
            Console.Write(host.Boot(args.Length > 0 ? args[0] : null));
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
