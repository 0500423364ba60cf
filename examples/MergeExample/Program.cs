/*
 * Runs one merge from the command line. The arguments fill Settings, each source's default ignored
 * folders are read, and a missing destination is created. MergeInit then runs on a
 * BackgroundWorker while Main blocks until RunWorkerCompleted, printing progress, then counts and
 * warnings. Exit code: 2 for too few arguments, 1 if the worker threw, otherwise 0.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using JaldaRel.Data;
using JaldaRel.Data.Classes;
using JaldaRel.Data.Enums;
using JaldaRel.Merger;
using JaldaRel.Merger.Helpers;

namespace MergeExample {
    /// <summary>
    /// Merges source stores into a destination store:
    /// MergeExample.exe DESTINATION Move|Copy [--separate] SOURCE...
    /// </summary>
    public static class Program {
        [STAThread]
        public static int Main(string[] args) {
            // Three arguments are the minimum; with --separate third and nothing after it, the
            // merge runs with no sources.
            if (args.Length < 3) {
                Console.WriteLine("usage: MergeExample.exe DESTINATION Move|Copy [--separate] SOURCE...");
                return 2;
            }

            var redemptionHelper = new RedemptionHelper();
            // Enum.Parse ignores case, so copy and MOVE both work; a name that is not a merge type
            // throws before any merge starts.
            var settings = new Settings {
                DestinationPath = Path.GetFullPath(args[0]),
                MergeType = (MergeTypes)Enum.Parse(typeof(MergeTypes), args[1], true)
            };
            var first = 2;
            if (args[2] == "--separate") {
                settings.SeparateStructure = true;
                first = 3;
            }

            for (var i = first; i < args.Length; i++) {
                // The file name without extension becomes the separate folder, so C:\mail\old.pst
                // gives old.
                var pstInfo = new PstInfo { Path = Path.GetFullPath(args[i]), SeparateStructureFolder = Path.GetFileNameWithoutExtension(args[i]) };
                settings.PstFiles.Add(pstInfo);
                try {
                    // A source whose folders cannot be read stays in PstFiles, only without an
                    // IgnoredFolders entry under its full path.
                    settings.IgnoredFolders[pstInfo.Path] = redemptionHelper.GetDefaultIgnoredFolders(pstInfo);
                } catch (Exception ex) {
                    Console.WriteLine("Cannot read " + pstInfo.Path + ": " + ex.Message);
                }
            }

            if (!File.Exists(settings.DestinationPath)) {
                redemptionHelper.CreatePst(settings.DestinationPath);
            }

            // A password dialog leaves a Windows Forms context on this thread, which would queue the
            // worker's events behind the wait below; they run on pool threads instead.
            AsyncOperationManager.SynchronizationContext = new SynchronizationContext();
            var merger = new PstMerger(redemptionHelper, settings);
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var finished = new ManualResetEvent(false);
            Exception error = null;
            worker.DoWork += (sender, e) => merger.MergeInit(worker);
            worker.ProgressChanged += (sender, e) => {
                var progress = (ReportProgress)e.UserState;
                Console.WriteLine("{0,3}% {1} {2}", e.ProgressPercentage, progress.CurrentProgressStatus, progress.CurrentFile);
            };
            worker.RunWorkerCompleted += (sender, e) => {
                error = e.Error;
                finished.Set();
            };
            worker.RunWorkerAsync();
            // Returns only after RunWorkerCompleted has set error, so the values printed below are
            // those of the finished merge.
            finished.WaitOne();

            Console.WriteLine("Files: {0}, merged: {1}, failed: {2}, empty: {3}, errors: {4}",
                merger.TotalFilesCount, merger.NewFilesCount, merger.FailedFilesCount, merger.EmptyFilesCount, merger.ErrorCount);
            foreach (var warning in merger.WarningList) {
                Console.WriteLine("Warning: " + warning);
            }
            if (error != null) {
                Console.WriteLine("Error: " + error.Message);
                return 1;
            }
            return 0;
        }
    }
}
