using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using JaldaRel.Data.Classes;
using JaldaRel.Data.Enums;
using JaldaRel.Data.Helpers;

namespace JaldaRel.Merger {
    public class Settings {
        /// <summary>
        /// Input, collect PST/OST files
        /// </summary>
        public List<PstInfo> PstFiles { get; private set; }

        /// <summary>
        /// Collect ignored folders
        /// Dictionary key = PST_FILE_PATH; value = List of ignored folders
        /// </summary>
        public Dictionary<string, List<string>> IgnoredFolders { get; private set; }

        /// <summary>
        /// Output, collect destination path
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// Show only checked PST/OST files
        /// </summary>
        public bool ShowOnlyChecked { get; set; }

        /// <summary>
        /// New folder structure
        /// </summary>
        public bool SeparateStructure { get; set; }

        /// <summary>
        /// Show message box confirm merge
        /// </summary>
        public bool ShowConfirmMerge {
            get {
                var confirmMerge = RegistryHelper.ReadRegistry(Registry.CurrentUser, System.IO.Path.Combine("SOFTWARE\\braveBex", "PSTMerger"), RegistryKeys.ShowConfirmMerge.ToString());
                int intConfirmMerge;
                return int.TryParse(confirmMerge, out intConfirmMerge) == false || intConfirmMerge == 1;
            }
        }

        /// <summary>
        /// Show message box confirm move
        /// </summary>
        public bool ShowConfirmMove {
            get {
                var confirmMove = RegistryHelper.ReadRegistry(Registry.CurrentUser, System.IO.Path.Combine("SOFTWARE\\braveBex", "PSTMerger"), RegistryKeys.ShowConfirmMove.ToString());
                int intConfirmMove;
                return int.TryParse(confirmMove, out intConfirmMove) == false || intConfirmMove == 1;
            }
        }

        /// <summary>
        /// Merge type
        /// </summary>
        public MergeTypes MergeType { get; set; }

        public Settings() {
            PstFiles = new List<PstInfo>();
            IgnoredFolders = new Dictionary<string, List<string>>();

            DestinationPath = string.Empty;
        }

        public void RemovePstFile(string path) {
            var file = GetPstFile(path);
            if (file != null) {
                PstFiles.Remove(file);
            }
        }

        public bool ContainsPstFile(string path) {
            return PstFiles.FirstOrDefault(fileInfo => string.Compare(fileInfo.Path, path, System.StringComparison.OrdinalIgnoreCase) == 0) != null;
        }

        public PstInfo GetPstFile(string path) {
            return PstFiles.FirstOrDefault(fileInfo => string.Compare(fileInfo.Path, path, System.StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
