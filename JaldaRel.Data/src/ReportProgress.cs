using JaldaRel.Data.Enums;

namespace JaldaRel.Data {
    /// <summary>
    /// State of a merge, handed to BackgroundWorker.ReportProgress
    /// </summary>
    public class ReportProgress {
        public ReportProgress(int totalFiles) {
            TotalFiles = totalFiles;
        }

        public int TotalFiles { get; private set; }
        public string CurrentFile { get; set; }
        public int ProcessedFiles { get; set; }
        public ProgressStatus CurrentProgressStatus { get; set; }
        public int CollectedItems { get; set; }
        public int ProcessedCollectingFiles { get; set; }
        public string CollectingItemsFolder { get; set; }
        public int TotalFolders { get; set; }
        public int ProcessedFolders { get; set; }

        /// <summary>
        /// 0..100: the files before the current one, plus the share of the current file's folders
        /// merged so far. ProcessedFiles counts the current file from the moment it starts.
        /// </summary>
        public int CurrentProgress {
            get {
                if (TotalFiles <= 0) {
                    return 0;
                }
                var done = ProcessedFiles > 0 ? ProcessedFiles - 1 : 0;
                var current = CurrentProgressStatus == ProgressStatus.Merging && TotalFolders > 0
                    ? (double)ProcessedFolders / TotalFolders
                    : 0;
                var progress = (int)(100 * (done + current) / TotalFiles);
                return progress > 100 ? 100 : progress;
            }
        }
    }
}
