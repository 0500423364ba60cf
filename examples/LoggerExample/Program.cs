using System;
using System.IO;
using JaldaRel.Data.Enums;

namespace LoggerExample {
    /// <summary>
    /// Writes its arguments to the merger's dated log file and prints the log folder.
    /// </summary>
    public static class Program {
        public static void Main(string[] args) {
            JaldaRel.Logger.Logger.Log(args.Length > 0 ? string.Join(" ", args) : "Hello from the logger example");
            JaldaRel.Logger.Logger.Log(new InvalidOperationException("An example error"), LogErrorTypes.Error);
            Console.WriteLine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", "PSTMerger", "Logs"));
        }
    }
}
