// The start: the scene loads and the game runs; commands are typed one a line (see README.md).
using System;

static class Program
{
    static void Main(string[] args)
    {
        Host.Echo = true;
        Host.RealTime = true;
        Host.Start(args.Length > 0 ? args[0] : null);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(Host.Do(line));
        }
    }
}
