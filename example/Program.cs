using System;

namespace Example
{
    /// <summary>
    /// Plays the host: builds a sample project, creates a view, fills it, paints it and writes a PNG.
    /// Run as: dotnet run --project example -- &lt;view&gt; &lt;out.png&gt;
    /// </summary>
    public static class Program
    {
        static readonly string[] Views = { };

        public static int Main(string[] args)
        {
            if (args.Length < 2 || Array.IndexOf(Views, args[0]) < 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <view> <out.png>");
                Console.WriteLine("views: " + (Views.Length == 0 ? "(none yet)" : string.Join(", ", Views)));
                return args.Length == 0 ? 0 : 1;
            }
            return 0;
        }
    }
}
