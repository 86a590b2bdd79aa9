// Stand-in for the recorder device: command line of the program that writes a memory-card folder.
using System;

namespace ExpertM4.Recorder
{
    static class Program
    {
        /// <summary>
        /// Recorder.exe &lt;dir&gt; [--seconds N] [--no-idx]
        /// </summary>
        static int Main(string[] args)
        {
            string dir = null;
            int seconds = 12;
            bool noIdx = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length && int.TryParse(args[i + 1], out seconds) && seconds > 0)
                    i++;
                else if (args[i] == "--no-idx")
                    noIdx = true;
                else if (dir == null && !args[i].StartsWith("--"))
                    dir = args[i];
                else
                {
                    dir = null;
                    break;
                }
            }

            if (dir == null)
            {
                Console.Error.WriteLine("Использование: Recorder.exe <каталог> [--seconds N] [--no-idx]");
                return 2;
            }

            CardWriter.Write(dir, seconds, noIdx);
            Console.WriteLine("Карта записана в {0}", dir);
            return 0;
        }
    }
}
