/*
 * Runs the merger end to end against store files it writes itself. Store writes indented text
 * lines as a .pst file, Created asks the helper for an empty destination store, and Merge fills a
 * Settings object, precomputes the ignored folders of each source on disk, then runs the merge
 * through MergeInit. The tests read destination and source back as text to see which folders and
 * items moved. Each test instance gets its own random temp folder, deleted in Dispose. Password
 * prompts are answered through AnswerPasswordDialogs, and profile tests point RDO_PROFILE at a
 * text file and clear it afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JaldaRel.Data.Classes;
using JaldaRel.Data.CustomExceptions;
using JaldaRel.Data.Enums;
using JaldaRel.Data.Helpers;
using JaldaRel.Merger;
using JaldaRel.Merger.Helpers;
using Redemption;
using Xunit;

namespace JaldaRel.Tests {
    public class MergerTests : IDisposable {
        private const string Key = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// A random name per test instance keeps one test's files apart from another's; Dispose
        /// removes the whole tree.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly RedemptionHelper helper = new RedemptionHelper();

        public MergerTests() {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() {
            Directory.Delete(folder, true);
        }

        private string Store(string name, params string[] lines) {
            var path = Path.Combine(folder, name + ".pst");
            File.WriteAllLines(path, lines);
            return path;
        }

        private string Text(string path) {
            return File.ReadAllText(path);
        }

        private PstMerger Merge(string destination, MergeTypes type, bool separate, params PstInfo[] sources) {
            var settings = new Settings { DestinationPath = destination, MergeType = type, SeparateStructure = separate };
            foreach (var source in sources) {
                settings.PstFiles.Add(source);
                // Only sources present on disk get an ignored-folder entry, so a missing source
                // reaches the merger without one and is reported there as a warning.
                if (File.Exists(source.Path))
                    settings.IgnoredFolders[source.Path] = helper.GetDefaultIgnoredFolders(source);
            }
            var merger = new PstMerger(helper, settings);
            // Progress reporting is turned on for the worker the merger reports through; results
            // are asserted as soon as this returns, so the merge has finished inside MergeInit.
            merger.MergeInit(new BackgroundWorker { WorkerReportsProgress = true });
            return merger;
        }

        private string Created(string name) {
            var path = Path.Combine(folder, name + ".pst");
            helper.CreatePst(path);
            return path;
        }

        /// <summary>
        /// Each line is a folder or an item, and its indent gives the nesting: a folder line holds
        /// a name, a message class and optional attributes such as default=Inbox or hidden, and an
        /// item line holds an id, a class and a subject.
        /// </summary>
        private static readonly string[] Mailbox = {
            "folder Inbox | IPM.Note | default=Inbox",
            "  item 0A01 | IPM.Note | Hello",
            "  folder Sub/Projects | IPM.Note",
            "    item 0A02 | IPM.Note | Plan",
        };

        [Fact]
        public void MoveTakesTheItemsOutOfTheSourceIntoTheSameFolders() {
            var source = Store("source", Mailbox);
            var destination = Created("merged");

            var merger = Merge(destination, MergeTypes.Move, false, new PstInfo { Path = source });

            Assert.Empty(merger.WarningList);
            Assert.Equal(1, merger.NewFilesCount);
            var merged = Text(destination);
            // Items get new ids in the destination, hence \w+ instead of 0A01; the pattern still
            // needs Hello under Inbox and Plan under Sub/Projects, in that order and at those
            // depths.
            Assert.Matches(@"folder Inbox \| IPM\.Note[^\n]*\n  item \w+ \| IPM\.Note \| Hello\s*\n  folder Sub/Projects[^\n]*\n    item \w+ \| IPM\.Note \| Plan", merged);
            // After a move no item line is left in the source; only items are checked, not
            // folders.
            Assert.DoesNotContain("item", Text(source));
        }

        [Fact]
        public void CopyKeepsTheSourceAndSeparateStructurePutsEachSourceInItsOwnFolder() {
            var source = Store("source", Mailbox);
            var destination = Created("merged");

            var merger = Merge(destination, MergeTypes.Copy, true, new PstInfo { Path = source, SeparateStructureFolder = "From source" });

            Assert.Empty(merger.WarningList);
            Assert.Contains("Hello", Text(source));
            // With SeparateStructure the source's Inbox lands one level down, inside the folder
            // named by SeparateStructureFolder.
            Assert.Matches(@"folder From source \| IPM\.Note[^\n]*\n  folder Inbox[^\n]*\n    item \w+ \| IPM\.Note \| Hello", Text(destination));

            // A second copy into the same destination checks that the backslash in Archive\2025
            // makes two nested folders; the pattern starts at a newline, so Archive must be an
            // unindented top-level line.
            merger = Merge(destination, MergeTypes.Copy, true, new PstInfo { Path = Store("Inbox", Mailbox), SeparateStructureFolder = "Archive\\2025" });

            Assert.Empty(merger.WarningList);
            Assert.Matches(@"\nfolder Archive[^\n]*\n  folder 2025[^\n]*\n    folder Inbox[^\n]*\n      item \w+ \| IPM\.Note \| Hello\s*\n      folder Sub/Projects[^\n]*\n        item \w+ \| IPM\.Note \| Plan", Text(destination));
        }

        [Fact]
        public void IgnoredAndHiddenFoldersAreNotMerged() {
            var source = Store("source",
                "folder Inbox | IPM.Note | default=Inbox",
                "  item 0A01 | IPM.Note | Kept",
                "folder Outbox | IPM.Note | default=Outbox",
                "  item 0A02 | IPM.Note | Unsent",
                "folder Junk E-mail | IPM.Note | default=Junk",
                "  item 0A03 | IPM.Note | Spam",
                "folder Secret | IPM.Note | hidden",
                "  item 0A04 | IPM.Note | Hidden",
                "folder Calendar | IPM.Appointment | default=Calendar",
                "  item 0A05 | IPM.Appointment | Meeting");
            var destination = Created("merged");

            // The expectations need the Outbox, Junk, hidden and appointment folders left out
            // while the Inbox item still arrives.
            Merge(destination, MergeTypes.Copy, false, new PstInfo { Path = source });

            var merged = Text(destination);
            Assert.Contains("Kept", merged);
            Assert.DoesNotContain("Unsent", merged);
            Assert.DoesNotContain("Spam", merged);
            Assert.DoesNotContain("Hidden", merged);
            Assert.DoesNotContain("Meeting", merged);
        }

        [Fact]
        public void MissingAndEmptySourcesGiveTheirWarnings() {
            var missing = Path.Combine(folder, "missing.pst");
            var empty = Store("empty", "folder Inbox | IPM.Note");
            var destination = Created("merged");

            var merger = Merge(destination, MergeTypes.Move, false, new PstInfo { Path = missing }, new PstInfo { Path = empty });

            // A missing file and an empty one both count as failed, and only the empty one also
            // counts as empty.
            Assert.Equal(2, merger.FailedFilesCount);
            Assert.Equal(1, merger.EmptyFilesCount);
            // Warnings follow the order of the sources: the missing path is shown in full, the
            // empty one cut by TruncatePath to 55 characters.
            Assert.Equal(new[] {
                "Source PST/OST file (" + missing + ") is not available.",
                "No items to merge in PST/OST file \"" + empty.TruncatePath(55) + "\"."
            }, merger.WarningList);
        }

        [Fact]
        public void MissingDestinationStopsTheMerge() {
            var source = Store("source", Mailbox);
            var destination = Path.Combine(folder, "nowhere.pst");

            // The destination is never created, so the merge stops with the path it looked for,
            // and the source keeps its item even though the merge type is Move.
            var ex = Assert.Throws<DestinationPstNotAvailableException>(() => Merge(destination, MergeTypes.Move, false, new PstInfo { Path = source }));

            Assert.Equal(destination, ex.FullDestinationPath);
            Assert.Contains("Hello", Text(source));
        }

        [Fact]
        public void StoredPasswordOpensAProtectedStoreAndAWrongOneFails() {
            // A leading password line makes the store require s3cret; it is encrypted with the
            // same key string that PstInfo.DecryptedPassword decrypted with in the data tests,
            // which is why the first merge needs no dialog.
            var source = Store("source", new[] { "password: s3cret" }.Concat(Mailbox).ToArray());
            var destination = Created("merged");
            var info = new PstInfo { Path = source, EncryptedPassword = PasswordEncryption.Encrypt("s3cret", Key) };

            Merge(destination, MergeTypes.Copy, false, info);
            Assert.Contains("Hello", Text(destination));

            var wrong = new PstInfo { Path = source, EncryptedPassword = PasswordEncryption.Encrypt("wrong", Key) };
            // No passwords are queued, so any prompt is cancelled; without this scope a dialog
            // raised by the wrong stored password would wait for input and block the test.
            using (AnswerPasswordDialogs()) {
                Assert.Throws<SourcePstNotAvailableException>(() => helper.GetDefaultIgnoredFolders(wrong));
            }
        }

        [Fact]
        public void PasswordTypedInTheDialogOpensTheStoreAndIsKept() {
            var source = Store("source", new[] { "password: s3cret" }.Concat(Mailbox).ToArray());
            var destination = Created("merged");
            var info = new PstInfo { Path = source };

            // The first dialog gets the wrong password and the second the right one; a third would
            // be cancelled.
            using (AnswerPasswordDialogs("wrong", "s3cret")) {
                var ignored = helper.GetDefaultIgnoredFolders(info);
                // Mailbox holds only Inbox and Sub/Projects, so no default folders are ignored.
                Assert.Empty(ignored);
            }

            // The typed password is kept on the PstInfo, and the merge below runs with no dialog
            // handler, so it has to open the store with that kept value.
            Assert.Equal("s3cret", info.DecryptedPassword);
            Merge(destination, MergeTypes.Copy, false, info);
            Assert.Contains("Plan", Text(destination));
        }

        /// <summary>
        /// Answers each password dialog that opens on this thread with the next password, then with Cancel.
        /// </summary>
        private static IDisposable AnswerPasswordDialogs(params string[] passwords) {
            // Answers are used in the order the dialogs appear; an empty array means every prompt
            // is cancelled.
            var answers = new Queue<string>(passwords);
            EventHandler answer = (sender, e) => {
                // Idle fires whenever this thread's message loop runs out of work, including the
                // loop of an open modal dialog, which lets the handler run while the dialog waits;
                // with no visible logon form it does nothing.
                var dialog = Application.OpenForms.OfType<FormLogon>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                if (answers.Count == 0) {
                    dialog.Cancel.PerformClick();
                    return;
                }
                dialog.TextBoxPass.Text = answers.Dequeue();
                dialog.OK.PerformClick();
            };
            Application.Idle += answer;
            // Disposing removes the handler so later prompts are no longer answered; callers must
            // dispose it, normally with using.
            return new Unsubscribe(() => Application.Idle -= answer);
        }

        /// <summary>
        /// Wraps an action as IDisposable so a using block runs it once at its end.
        /// </summary>
        private class Unsubscribe : IDisposable {
            private readonly Action action;
            public Unsubscribe(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }

        [Fact]
        public void DefaultPstPathIsTheFirstStoreOfTheProfile() {
            var store = Store("profile store", "folder Inbox | IPM.Note");
            var profile = Path.Combine(folder, "profile.txt");
            File.WriteAllLines(profile, new[] { store });
            try {
                // The helper reads its profile from the file named by RDO_PROFILE, one store path
                // per line; the finally block clears it so later tests see no profile.
                Environment.SetEnvironmentVariable("RDO_PROFILE", profile);
                Assert.Equal(store, helper.GetDefaultPstPath());
            } finally {
                Environment.SetEnvironmentVariable("RDO_PROFILE", null);
            }
            // With no profile the default path is an empty string, not null.
            Assert.Equal(string.Empty, helper.GetDefaultPstPath());
        }

        [Fact]
        public void ConnectPstAddsAnExistingStoreToTheDefaultProfile() {
            var store = Store("attached", "folder Inbox | IPM.Note");
            var profile = Path.Combine(folder, "profile.txt");
            File.WriteAllText(profile, "");
            try {
                Environment.SetEnvironmentVariable("RDO_PROFILE", profile);
                // A path that does not exist leaves the profile file empty and raises no
                // exception.
                RedemptionHelper.ConnectPst(new RDOSessionClass(), Path.Combine(folder, "missing.pst"));
                Assert.Equal("", Text(profile));

                RedemptionHelper.ConnectPst(new RDOSessionClass(), store);
                // An existing store is appended as a line and, being the first, becomes the
                // default path.
                Assert.Equal(new[] { store }, File.ReadAllLines(profile));
                Assert.Equal(store, helper.GetDefaultPstPath());
            } finally {
                Environment.SetEnvironmentVariable("RDO_PROFILE", null);
            }
        }

        [Fact]
        public void CreateFolderDecodesNamesAndAddsATypeSuffixWhereTheTypesDiffer() {
            RDOStore source = new RDOSessionClass().LogonPstStore(Store("source",
                "folder Contacts | IPM.Contact",
                "folder 50% off/now | IPM.Note"));
            RDOStore destination = new RDOSessionClass().LogonPstStore(Store("merged", "folder Contacts | IPM.Note"));

            // The destination's Contacts folder holds notes while the source's holds contacts, so
            // a new folder Contacts_Contacts with the contact class is made instead of mixing
            // types.
            var contacts = RedemptionHelper.CreateFolder(ref destination, ref source, "\\\\merged\\Contacts", "\\\\source\\Contacts", "IPF.Contact", false);
            // Folder names in paths are percent-encoded, %25 for % and %2F for a slash, so this
            // refers to the source folder 50% off/now while the destination path stays encoded.
            var offer = RedemptionHelper.CreateFolder(ref destination, ref source, "\\\\merged\\50%25 off%2Fnow", "\\\\source\\50%25 off%2Fnow", "IPF.Note", false);

            Assert.Equal("\\\\merged\\Contacts_Contacts", ((RDOFolder2)contacts).FolderPath);
            Assert.Equal("IPM.Contact", contacts.DefaultMessageClass);
            // A repeat call finds the suffixed folder and returns the same object rather than
            // making a second one.
            Assert.Same(contacts, RedemptionHelper.CreateFolder(ref destination, ref source, "\\\\merged\\Contacts", "\\\\source\\Contacts", "IPF.Contact", false));
            Assert.Equal("\\\\merged\\50%25 off%2Fnow", ((RDOFolder2)offer).FolderPath);
            Assert.Same(offer, RedemptionHelper.GetFolderFromPath(ref destination, "\\\\merged\\50%25 off%2Fnow"));

            // The requested note type matches the destination's Contacts, so the child is placed
            // under it with no suffix, at the destination path given rather than the source's
            // Archive path.
            var archived = RedemptionHelper.CreateFolder(ref destination, ref source, "\\\\merged\\Contacts\\Old", "\\\\source\\Archive\\Old", "IPF.Note", false);
            Assert.Equal("\\\\merged\\Contacts\\Old", ((RDOFolder2)archived).FolderPath);
        }

        [Theory]
        [InlineData("IPM.Note.SMIME", "IPF.Note")]
        [InlineData("IPM.Schedule.Meeting.Request", "IPF.Note")]
        [InlineData("IPF.Appointment", "IPF.Appointment")]
        [InlineData("IPM.Activity", "IPF.Journal")]
        [InlineData("ipm.task", "IPF.Task")]
        public void FolderTypeFollowsTheItemClassPrefix(string itemType, string folderType) {
            Assert.Equal(folderType, RedemptionHelper.GetRdoFolderTypeFromItemType(itemType));
        }
    }
}
