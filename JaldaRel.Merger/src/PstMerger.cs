/*
 * Merges the items of a list of PST/OST stores into one destination store, moving or copying them
 * through the Redemption library over MAPI. For each source store, a background thread walks the
 * folder tree and gathers item entry IDs into itemList, grouped by folder path, while the calling
 * thread waits and reports progress through the BackgroundWorker. The gathered groups are then
 * moved or copied in bulk into matching destination folders, which are created when missing and
 * can be nested under a per-file folder. The destination session and store are opened once and
 * reused for every source file, and both sessions are logged off when the run ends. Most per-file
 * failures become warnings and counters, while a full disk or an unavailable destination stops the
 * whole run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Redemption;
using JaldaRel.Data;
using JaldaRel.Data.Classes;
using JaldaRel.Data.CustomExceptions;
using JaldaRel.Data.Enums;
using JaldaRel.Data.Helpers;
using JaldaRel.Logger;
using JaldaRel.Merger.Helpers;
using Action = System.Action;

namespace JaldaRel.Merger {
    /// <summary>
    /// MergeInit is the entry point; it resets the counters and then drives MergeSelectedFolders,
    /// Merge, CollectItemsToMerge and MoveItemsToDestinationPst in turn.
    /// </summary>
    public class PstMerger {
        #region Properties
        /// <summary>
        /// Incremented only when a full disk or an unavailable destination stops the run, so it
        /// reaches at most 1 per MergeInit call.
        /// </summary>
        public int ErrorCount { get; set; }
        /// <summary>
        /// Each add is guarded by Contains, so a failure repeated for the same path or folder shows
        /// up once.
        /// </summary>
        public List<string> WarningList { get; set; }
        /// <summary>
        /// Counts source files that reached the merge step, incremented once the destination store
        /// is available.
        /// </summary>
        public int NewFilesCount { get; set; }
        /// <summary>
        /// Counts source files that failed for any reason, including files with nothing to merge,
        /// which EmptyFilesCount also counts.
        /// </summary>
        public int FailedFilesCount { get; set; }
        public int EmptyFilesCount { get; set; }
        public int TotalFilesCount { get; set; }
        #endregion

        #region Private
        /// <summary>
        /// Holds the source RdoSession, which is reused across source files and logged off at the
        /// end of MergeSelectedFolders.
        /// </summary>
        private readonly RedemptionHelper redemptionHelper;

        private readonly Settings mergerSettings;

        /// <summary>
        /// Maps a column name to its position in columns, so a row read from a MAPI table can be
        /// indexed by name.
        /// </summary>
        private Dictionary<string, int> columnIndexes;

        /// <summary>
        /// Property tags set as the columns of each folder's item table, so every fetched row holds
        /// only these values, in this order.
        /// </summary>
        private uint[] columns;

        /// <summary>
        /// Shared with the collecting thread, which updates folder and item counts while the
        /// merging thread sends it to the worker.
        /// </summary>
        private ReportProgress progressReporter;

        /// <summary>
        /// Kept from MergeInit so every stage can report progress and check CancellationPending.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /*============== Items to merge ==============
                * Folder = key
                * List of item entry ids = list      
                ==============================*/
        private Dictionary<string, List<string>> itemList;

        #region Destination store
        /*============== Destination RDOSession ==============
        * Global variable.
        * Used to keep the same RDOSession when more files are merged, 
        * because of the fact that once destination stream is opened, and source stream is opened, 
        * for SOME reason it can not be open for any other source stream
       ======================================================*/
        private RDOStore destinationRdoStore;

        /// <summary>
        /// Set to null at the start of each run and released, together with destinationRdoStore, in
        /// the finally of MergeSelectedFolders.
        /// </summary>
        private RDOSession destinationRdoSession;
        #endregion
        #endregion

        public PstMerger(RedemptionHelper redemptionHelper, Settings mergerSettings) {
            this.redemptionHelper = redemptionHelper;
            this.mergerSettings = mergerSettings;
        }

        #region Private methods

        /// <summary>
        /// Returns false when pstPath has no entry, because the dictionary indexer throws for a
        /// missing key and the catch turns that into "not ignored"; the folder path must match a
        /// listed entry exactly.
        /// </summary>
        private bool IsFolderIgnored(Dictionary<string, List<string>> ignoredFolders, string pstPath, string folderPath) {
            try {
                return ignoredFolders[pstPath].Contains(folderPath);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Inserts a new folder into the existing IPM.SUBTREE.
        /// E.g.:
        /// Source folder path: Inbox\Folder1\Folder2\Folder3\Folder4
        /// Folder index = 2
        /// New ipm folder name = "separate structure"
        /// ---------------------
        /// Result folder path: Inbox\separate structure\Folder1\Folder2\Folder3\Folder4
        /// </summary>
        /// <param name="folderPath">Source folder path which has to be changed</param>
        /// <param name="folderName">Name of the new folder which goes into the source folder path</param>
        /// <param name="folderIndex">Index (child folder depth) where new folder will be created</param>
        /// <returns>New folder path</returns>
        private string InsertFolderIntoPath(string folderPath, string folderName, int folderIndex) {
            // Empty segments are dropped, so a path with leading separators such as
            // "\\Store\Inbox\Sub" splits into Store, Inbox and Sub.
            var array = folderPath.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var item = string.Empty;
            // folderIndex must be at least 1; when the path has fewer segments than folderIndex,
            // the new folder is appended, so "Inbox" with index 2 gives "Inbox\name".
            if (folderIndex <= array.Length) {
                item = array[folderIndex - 1];
                // The search for the target segment starts after the first segment, so text inside
                // the first segment is never matched: for "Inbox\box" with index 2, it finds "box"
                // at 6 rather than 2, giving "Inbox\name\box".
                return folderPath.Insert(folderPath.IndexOf(item, folderPath.IndexOf(array[0], StringComparison.Ordinal) + array[0].Length, StringComparison.Ordinal), folderName + "\\");
            }
            return folderPath + "\\" + folderName;
        }
        #endregion

        #region Public merge methods
        public void MergeInit(BackgroundWorker worker) {
            // Counters are reset here, so the same instance can run another merge.
            ErrorCount = 0;
            NewFilesCount = 0;
            FailedFilesCount = 0;
            EmptyFilesCount = 0;
            WarningList = new List<string>();

            backgroundWorker = worker;

            var startDate = DateTime.Now;
            Logger.Logger.Log("Started merging. Merge type: " + mergerSettings.MergeType);
            try {
                TotalFilesCount = mergerSettings.PstFiles.Count;
                MergeSelectedFolders();
            } catch (Exception ex) {
                throw ex;
            } finally {
                Logger.Logger.Log("Finished merging by type: " + mergerSettings.MergeType + " in: " +
                                      (DateTime.Now - startDate));

                // Runs even when the merge throws, so the worker always receives a final 100
                // percent report with the last progress state.
                backgroundWorker.ReportProgress(100, progressReporter);
            }
        }

        private void MergeSelectedFolders() {
            // Rebuilt on each run; ItemListAdd reads the EntryID position from it.
            columnIndexes = new Dictionary<string, int>();
            columnIndexes.Add("EntryID", 0);
            columnIndexes.Add("LastModificationTime", 1);

            columns = new uint[2];
            columns[columnIndexes["EntryID"]] = 0x0FFF0102u; // PR_ENTRYID
            columns[columnIndexes["LastModificationTime"]] = 0x30080040u; // PR_LAST_MODIFICATION_TIME

            progressReporter = new ReportProgress(mergerSettings.PstFiles.Count);

            #region Destination
            // Clearing both makes MoveItemsToDestinationPst open the destination afresh for the
            // first file of this run.
            destinationRdoSession = null;
            destinationRdoStore = null;
            #endregion

            try {
                // Files are processed in list order; Merge absorbs most failures itself, so the
                // loop moves past a bad file.
                foreach (var fileInfo in mergerSettings.PstFiles) {
                    var startDate = DateTime.Now;
                    Logger.Logger.Log("Started merging file: " + fileInfo.Path);

                    progressReporter.CurrentFile = fileInfo.Path;
                    // Incremented before the merge, so reports sent during Merge already count the
                    // file in progress.
                    progressReporter.ProcessedFiles++;
                    Merge(fileInfo);

                    Logger.Logger.Log("Finished merging file: " + fileInfo.Path + " in: " + (DateTime.Now - startDate));

                    // Checked only between files here; Merge and its stages also check
                    // cancellation and return early.
                    if (backgroundWorker.CancellationPending) {
                        break;
                    }
                }
            } catch (NotEnoughSpaceException ex) {
                // Only these two exceptions leave Merge; they stop the loop, so no later file is
                // attempted.
                Logger.Logger.Log("Not enough free space", LogErrorTypes.FatalError);
                Logger.Logger.Log(ex, LogErrorTypes.FatalError);
                ErrorCount++;
                throw ex;
            } catch (DestinationPstNotAvailableException ex) {
                Logger.Logger.Log(string.Format(ErrorTexts.ErrorDestinationStoreNotAvailable, ex.FullDestinationPath), LogErrorTypes.FatalError);
                Logger.Logger.Log(ex, LogErrorTypes.FatalError);
                ErrorCount++;
                throw ex;
            } finally {
                #region Destination PST release
                // Runs on success, cancellation and abort alike, releasing the shared destination
                // before the source session.
                RedemptionHelper.ReleaseComObject(destinationRdoStore);

                if (destinationRdoSession != null) {
                    if (destinationRdoSession.LoggedOn) {
                        destinationRdoSession.Logoff();
                    }
                    RedemptionHelper.ReleaseComObject(destinationRdoSession);
                }
                #endregion

                #region Logoff source session
                if (redemptionHelper.RdoSession != null) {
                    if (redemptionHelper.RdoSession.LoggedOn) {
                        redemptionHelper.RdoSession.Logoff();
                    }
                    RedemptionHelper.ReleaseComObject(redemptionHelper.RdoSession);
                    // Cleared so the next run passes null to GetStore, as the destination open
                    // does, instead of a released session.
                    redemptionHelper.RdoSession = null;
                }
                #endregion
            }
        }

        private void Merge(PstInfo pstFile) {
            RDOStore store = null;
            RDOFolder2 folder = null;
            try {
                // Reported before the store is opened, so the worker shows the file while logon is
                // in progress.
                progressReporter.CurrentProgressStatus = ProgressStatus.Initializing;
                backgroundWorker.ReportProgress(progressReporter.CurrentProgress, progressReporter);

                // GetStore takes the password by ref and may change it; it returns the session and
                // the store as a pair.
                var tmpPwd = pstFile.DecryptedPassword;
                var getStoreResult = redemptionHelper.GetStore(redemptionHelper.RdoSession, pstFile.Path, ref tmpPwd);
                store = getStoreResult.Value;
                // The returned session is kept on the helper so the next source file opens its
                // store in the same session.
                redemptionHelper.RdoSession = getStoreResult.Key;

                // A non-empty password coming back from GetStore is stored on pstFile in encrypted
                // form.
                if (!string.IsNullOrEmpty(tmpPwd))
                    pstFile.EncryptedPassword = PasswordEncryption.Encrypt(tmpPwd, "ENCRYPTION_PASSWORD_PLACEHOLDER");

                // A null store means the source could not be opened; the exception is caught below
                // and becomes a warning.
                if (store == null) {
                    throw new SourcePstNotAvailableException("Source PST file is not available.", pstFile.Path);
                }

                // A fresh dictionary for each file, filled by the collecting thread and read only
                // after that thread has ended.
                itemList = new Dictionary<string, List<string>>();
                // Collection starts at the IPM root, the top of the folder tree that holds mail
                // folders.
                folder = (RDOFolder2)store.IPMRootFolder;
                progressReporter.CollectedItems = 0;

                var startDate = DateTime.Now;
                Logger.Logger.Log("Started collecting items");

                // Collecting runs on its own thread while this thread keeps reporting progress.
                var thread = StartCollectItemsThread((RDOFolder)folder, pstFile.Path);
                // Each pass reports once, then waits up to 19 more one-second steps with DoEvents
                // between them, so a report goes out about every 20 seconds and the loop ends
                // within about a second of the thread finishing.
                while (thread.IsAlive) {
                    Thread.Sleep(1000);
                    backgroundWorker.ReportProgress(progressReporter.CurrentProgress, progressReporter);

                    for (var i = 1; i < 20; i++) {
                        Thread.Sleep(1000);
                        if (!thread.IsAlive)
                            break;

                        System.Windows.Forms.Application.DoEvents();
                    }
                }

                progressReporter.ProcessedCollectingFiles++;

                Logger.Logger.Log("Finished collecting items in: " + (DateTime.Now - startDate));
                // Cancelling after collection skips the move step, so nothing from this file
                // reaches the destination.
                if (backgroundWorker.CancellationPending) {
                    return;
                }

                // A file with no collected entry IDs counts as both failed and empty; its warning
                // uses the path truncated to 55 characters.
                if (itemList.Count > 0) {
                    MoveItemsToDestinationPst(ref store, pstFile);
                } else {
                    FailedFilesCount++;
                    EmptyFilesCount++;
                    Logger.Logger.Log(string.Format(ErrorTexts.WarningNoItemsToMerge, pstFile.Path), LogErrorTypes.Error);
                    if (!WarningList.Contains(string.Format(ErrorTexts.WarningNoItemsToMerge, pstFile.Path.TruncatePath(55))))
                        WarningList.Add(string.Format(ErrorTexts.WarningNoItemsToMerge, pstFile.Path.TruncatePath(55)));
                }
            } catch (StoreLogonException ex) {
                // A logon failure only adds a warning, so the next file is still processed.
                FailedFilesCount++;
                Logger.Logger.Log(string.Format(ErrorTexts.WarningFailedToOpen, ex.StorePath), LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);

                if (!WarningList.Contains(string.Format(ErrorTexts.WarningFailedToOpen, ex.StorePath.TruncatePath(55))))
                    WarningList.Add(string.Format(ErrorTexts.WarningFailedToOpen, ex.StorePath.TruncatePath(55)));
            } catch (NotEnoughSpaceException ex) {
                // Counted here and rethrown, so MergeSelectedFolders stops the run.
                FailedFilesCount++;
                throw ex;
            } catch (DestinationPstNotAvailableException ex) {
                FailedFilesCount++;
                throw ex;
            } catch (SourcePstNotAvailableException ex) {
                FailedFilesCount++;
                var sourceNotAvailable = string.Format(ErrorTexts.WarningSourceStoreNotAvailable, ex.FullSourcePath);
                Logger.Logger.Log(sourceNotAvailable, LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);

                if (!WarningList.Contains(sourceNotAvailable))
                    WarningList.Add(sourceNotAvailable);
            } catch (Exception ex) {
                // Any other error counts the file as failed and adds a warning, letting the loop
                // continue.
                FailedFilesCount++;
                var failToMergeFile = string.Format(ErrorTexts.WarningFailedToMergeFile, pstFile.Path);
                Logger.Logger.Log(failToMergeFile, LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);
                if (!WarningList.Contains(failToMergeFile))
                    WarningList.Add(failToMergeFile);
            } finally {
                // Runs on every exit path, including cancellation and rethrown exceptions.
                RedemptionHelper.ReleaseComObject(folder);
                RedemptionHelper.ReleaseComObject(store);
                RedemptionHelper.ReleaseComObject(store);
            }
        }

        /// <summary>
        /// Converts the binary EntryID value of one table row into a string, the form later passed
        /// in bulk to MoveMultiple or CopyMultiple, and files it under folderPath.
        /// </summary>
        private void ItemListAdd(string folderPath, Array row) {
            MAPIUtils utils = null;
            try {
                utils = new MAPIUtilsClass();
                var entryId = utils.HrArrayToString(row.GetValue(columnIndexes["EntryID"]));

                #region Create a key (folder path) if doesn't already exist
                // The first row from a folder creates its list; later rows append to it.
                if (!itemList.ContainsKey(folderPath)) {
                    itemList.Add(folderPath, new List<string>());
                }

                itemList[folderPath].Add(entryId);
                #endregion
            } catch (Exception ex) {
                // A failure on one row adds a warning once per folder and returns, so the caller
                // keeps reading rows.
                var failMessage = string.Format(ErrorTexts.WarningFailedToAddItem, folderPath);
                Logger.Logger.Log(failMessage, LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);
                if (!WarningList.Contains(failMessage))
                    WarningList.Add(failMessage);
            } finally {
                // A MAPIUtils object is created for each row and released here.
                RedemptionHelper.ReleaseComObject(utils);
            }
        }

        /// <summary>
        /// Visits a folder and then each of its subfolders recursively, depth first, adding entry
        /// IDs through ItemListAdd.
        /// </summary>
        private void CollectItemsToMerge(RDOFolder folder, string pstPath) {
            RDOFolders tmpFolders = null;
            MAPIUtils utils = null;
            RDOItems tmpItems = null;
            try {
                tmpFolders = folder.Folders;
                utils = new MAPIUtilsClass();

                // An ignored or hidden folder's own items are skipped, but its subfolders are
                // still visited by the loop below.
                if (IsFolderIgnored(mergerSettings.IgnoredFolders, pstPath, ((RDOFolder2)folder).FolderPath) == false &&
                    RedemptionHelper.IsFolderHidden(folder) == false) {
                    tmpItems = folder.Items;
                    var table = tmpItems.MAPITable;
                    // Columns are set before any row is read, so each row is an array ordered as
                    // in columns.
                    table.Columns = columns;
                    table.GoToFirst();
                    // GetRow returns null past the last row, so an empty folder yields null at
                    // once and adds nothing.
                    var row = table.GetRow() as Array;

                    progressReporter.CollectingItemsFolder = ((RDOFolder2)folder).FolderPath;
                    backgroundWorker.ReportProgress(progressReporter.CurrentProgress, progressReporter);

                    // RowCount is added before rows are read, so the counter includes rows that
                    // cancellation keeps from being read.
                    progressReporter.CollectedItems += table.RowCount;

                    while (row != null) {
                        ItemListAdd(((RDOFolder2)folder).FolderPath, row);
                        row = table.GetRow() as Array;

                        // Cancellation stops row reading here, and the subfolder loop breaks on it
                        // as well.
                        if (backgroundWorker.CancellationPending)
                            break;
                    }

                    RedemptionHelper.ReleaseComObject(table);
                }

                // Each subfolder is released right after its visit; an exception from one
                // subfolder does not stop its siblings.
                foreach (RDOFolder subFolder in tmpFolders) {
                    try {
                        if (backgroundWorker.CancellationPending) {
                            break;
                        }
                        CollectItemsToMerge(subFolder, pstPath);
                    } catch (Exception) {
                    } finally {
                        RedemptionHelper.ReleaseComObject(subFolder);
                    }
                }
            } catch (Exception ex) {
                // A failure anywhere in this folder adds a warning keyed by its path; entry IDs
                // already gathered stay in itemList.
                var failMessage = string.Format(ErrorTexts.WarningFailedToCollectItems, ((RDOFolder2)folder).FolderPath);
                Logger.Logger.Log(failMessage, LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);
                if (!WarningList.Contains(failMessage))
                    WarningList.Add(failMessage);
            } finally {
                RedemptionHelper.ReleaseComObject(tmpItems);
                RedemptionHelper.ReleaseComObject(utils);
                RedemptionHelper.ReleaseComObject(tmpFolders);
            }
        }

        /// <summary>
        /// Moves or copies each folder group from itemList into the destination store, finding or
        /// creating the destination folder first.
        /// </summary>
        private void MoveItemsToDestinationPst(ref RDOStore store, PstInfo pstFile) {
            RDOFolder destinationPath = null;
            RDOFolder currentDestinationFolder = null;
            RDOFolder sourceFolder = null;
            RDOItems sourceItems = null;

            // One progress step per folder group of this file.
            progressReporter.TotalFolders = itemList.Count;
            progressReporter.ProcessedFolders = 0;

            try {
                progressReporter.CurrentProgressStatus = ProgressStatus.Merging;
                backgroundWorker.ReportProgress(progressReporter.CurrentProgress, progressReporter);

                #region Get destination store
                // Opened only when missing, so the first file of a run opens the destination with
                // an empty password and later files reuse it.
                if (destinationRdoSession == null || destinationRdoStore == null) {
                    var tmpPwd = string.Empty;
                    var getStoreResult = redemptionHelper.GetStore(null, mergerSettings.DestinationPath,
                                                               ref tmpPwd);
                    destinationRdoStore = getStoreResult.Value;
                    destinationRdoSession = getStoreResult.Key;
                }

                if (destinationRdoStore == null) {
                    // Propagates through Merge to MergeSelectedFolders, which stops the run.
                    throw new DestinationPstNotAvailableException("Destination PST file is not available.", mergerSettings.DestinationPath);
                }
                #endregion

                // Counted once the destination is available, before any folder is moved.
                NewFilesCount++;
                destinationPath = destinationRdoStore.IPMRootFolder;

                foreach (var folderPath in itemList.Keys) {
                    try {
                        var mergeStart = DateTime.Now;
                        Logger.Logger.Log("Started moving/copying " + itemList[folderPath].Count + " items from folder: " + folderPath);
                        // The source folder is looked up again from its saved path, since
                        // collection released its folder objects.
                        sourceFolder = RedemptionHelper.GetFolderFromPath(ref store, folderPath);
                        sourceItems = sourceFolder.Items;
                        // With SeparateStructure, the file's own folder goes in at depth 2, so
                        // "Inbox\A" with SeparateStructureFolder "F" becomes "Inbox\F\A";
                        // otherwise the source path is used as is.
                        currentDestinationFolder = RedemptionHelper.GetFolderFromPath(ref store, ref destinationRdoStore, folderPath,
                            (mergerSettings.SeparateStructure)
                            ? InsertFolderIntoPath(folderPath, pstFile.SeparateStructureFolder, 2)
                            : folderPath);

                        if (currentDestinationFolder == null) {
                            // A missing folder is created with a folder type derived from the
                            // source folder's default message class.
                            currentDestinationFolder =
                                RedemptionHelper.CreateFolder(ref destinationRdoStore, ref store,
                                    (mergerSettings.SeparateStructure)
                                    ? InsertFolderIntoPath(folderPath, pstFile.SeparateStructureFolder, 2)
                                    : folderPath, folderPath,
                                    RedemptionHelper.GetRdoFolderTypeFromItemType(
                                            sourceFolder.DefaultMessageClass),
                                    mergerSettings.SeparateStructure);
                        }

                        // If creation fails, the group is skipped; the finally still counts the
                        // folder as processed.
                        if (currentDestinationFolder == null)
                            continue;

                        // All entry IDs of the folder are handed over in one call.
                        if (mergerSettings.MergeType == MergeTypes.Move) {
                            sourceItems.MoveMultiple(itemList[folderPath].ToArray(), currentDestinationFolder);
                        } else {
                            sourceItems.CopyMultiple(itemList[folderPath].ToArray(), currentDestinationFolder);
                        }

                        Logger.Logger.Log("Finished moving items in: " + (DateTime.Now - mergeStart));
                    } catch (Exception ex) {
                        // A full disk, recognised by the MAPI error name in the message, becomes
                        // NotEnoughSpaceException, which leaves the loop and stops the run; any
                        // other error adds a warning and the next folder follows.
                        if (ex.Message.Contains("MAPI_E_NOT_ENOUGH_DISK")) {
                            throw new NotEnoughSpaceException(ErrorTexts.ErrorNotEnoughFreeSpace);
                        }

                        var failMessage = string.Format(ErrorTexts.WarningFailedToMoveItems, folderPath);
                        Logger.Logger.Log(failMessage, LogErrorTypes.Error);
                        Logger.Logger.Log(ex, LogErrorTypes.Error);
                        if (!WarningList.Contains(failMessage))
                            WarningList.Add(failMessage);
                    } finally {
                        // Released after each folder, since the same variables are reused in the
                        // next pass.
                        RedemptionHelper.ReleaseComObject(currentDestinationFolder);
                        RedemptionHelper.ReleaseComObject(sourceItems);
                        RedemptionHelper.ReleaseComObject(sourceFolder);
                        progressReporter.ProcessedFolders++;
                        backgroundWorker.ReportProgress(progressReporter.CurrentProgress, progressReporter);
                    }

                    if (backgroundWorker.CancellationPending)
                        break;
                }
            } catch (StoreLogonException ex) {
                // The known exceptions pass through unchanged for Merge to count; anything else is
                // logged as fatal first.
                throw ex;
            } catch (DestinationPstNotAvailableException ex) {
                throw ex;
            } catch (NotEnoughSpaceException ex) {
                throw ex;
            } catch (Exception ex) {
                Logger.Logger.Log("Failed to move/copy any folder..", LogErrorTypes.FatalError);
                throw ex;
            } finally {
                // Only the root folder is released; the destination store stays open for the next
                // source file.
                RedemptionHelper.ReleaseComObject(destinationPath);
            }
        }
        #endregion

        #region Starting threads
        /// <summary>
        /// The thread is marked as background so it does not keep the process alive; the caller
        /// polls IsAlive to learn when collection is done.
        /// </summary>
        private Thread StartCollectItemsThread(RDOFolder folder, string pstPath) {
            var thread = new Thread(() => {
                CollectItemsToMerge(folder, pstPath);
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
        #endregion
    }
}
