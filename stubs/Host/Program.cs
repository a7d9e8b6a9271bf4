// The phone's stand-in: the program's start. Reads commands from standard input, one a line.
using System;

namespace ObneLin.Host
{
    public static class Program
    {
        public static int Main()
        {
            var phone = new Phone(Console.Out);
            phone.Start();
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null) phone.Run(line);
            phone.Dispose();
            return 0;
        }
    }
}
