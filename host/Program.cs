// The start program: does the engine player's part. It registers the scenes, loads build index 0, then
// reads typed commands (from standard input, or from the file named as the argument) and runs frames.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            var shell = Shell.Start();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string output = shell.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
                if (shell.Quit) break;
            }
            return 0;
        }
    }
}
