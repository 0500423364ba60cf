/*
 * Exercises the data layer: path lookups in the settings, confirm flags read from the current
 * user's registry, password encryption, path truncation for display, merge progress maths and the
 * log file. Each test builds its own objects, and the registry test removes its subkey before and
 * after so no values carry over between runs.
 */
using System;
using System.IO;
using JaldaRel.Data;
using JaldaRel.Data.Classes;
using JaldaRel.Data.Enums;
using JaldaRel.Data.Helpers;
using JaldaRel.Merger;
using Microsoft.Win32;
using Xunit;

namespace JaldaRel.Tests {
    public class DataTests {
        [Fact]
        public void SettingsFindsAndRemovesPstFilesIgnoringCase() {
            var settings = new Settings();
            settings.PstFiles.Add(new PstInfo { Path = "/mail/Archive.pst" });

            Assert.True(settings.ContainsPstFile("/MAIL/archive.PST"));
            Assert.Same(settings.PstFiles[0], settings.GetPstFile("/mail/archive.pst"));
            Assert.Null(settings.GetPstFile("/mail/other.pst"));

            settings.RemovePstFile("/mail/other.pst");
            Assert.Single(settings.PstFiles);
            settings.RemovePstFile("/mail/Archive.pst");
            Assert.Empty(settings.PstFiles);
        }

        [Fact]
        public void ConfirmFlagsAreOnUnlessTheRegistrySaysZero() {
            const string subKey = "SOFTWARE\\braveBex\\PSTMerger";
            var settings = new Settings();
            try {
                // The settings object exists before the key is written, yet its flags change
                // afterwards, so the expected values show the flags are read on each access; a
                // missing key counts as on.
                Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
                Assert.True(settings.ShowConfirmMerge);
                Assert.True(settings.ShowConfirmMove);

                using (var key = Registry.CurrentUser.CreateSubKey(subKey)) {
                    key.SetValue("ShowConfirmMerge", 0);
                    key.SetValue("ShowConfirmMove", 1);
                }
                Assert.False(settings.ShowConfirmMerge);
                Assert.True(settings.ShowConfirmMove);
            } finally {
                Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
            }
        }

        [Fact]
        public void PasswordsRoundTripOnlyWithTheSameKey() {
            var encrypted = PasswordEncryption.Encrypt("pässword", "ENCRYPTION_PASSWORD_PLACEHOLDER");

            Assert.NotEqual("pässword", encrypted);
            Assert.Equal("pässword", new PstInfo { EncryptedPassword = encrypted }.DecryptedPassword);
            // Assert.Equal sits inside ThrowsAny, so the test passes whether Decrypt throws with
            // the other key or returns a different string.
            Assert.ThrowsAny<Exception>(() => Assert.Equal("pässword", PasswordEncryption.Decrypt(encrypted, "another key")));
        }

        [Fact]
        public void TruncatePathKeepsShortPathsAndCutsTheMiddleOfLongOnes() {
            Assert.Equal("/short.pst", "/short.pst".TruncatePath(55));

            // With 30 characters allowed, the result must keep the leading /home/user/ and the
            // trailing Archive.pst, joined by an ellipsis in the middle, and be exactly 30 long.
            var truncated = "/home/user/mail/archives/2019/a-long-folder-name/more/Archive.pst".TruncatePath(30);

            Assert.Equal(30, truncated.Length);
            Assert.StartsWith("/home/user/", truncated);
            Assert.EndsWith("Archive.pst", truncated);
            Assert.Contains("...", truncated);
        }

        [Fact]
        public void ProgressCountsFinishedFilesAndTheMergedShareOfTheCurrentOne() {
            var progress = new ReportProgress(4) { ProcessedFiles = 1, CurrentProgressStatus = ProgressStatus.Initializing };
            Assert.Equal(0, progress.CurrentProgress);

            progress.CurrentProgressStatus = ProgressStatus.Merging;
            progress.TotalFolders = 2;
            progress.ProcessedFolders = 1;
            // Initializing with one file gives 0, so ProcessedFiles already counts the file being
            // merged; each of the four files is worth 25, and half of the current file's folders
            // gives 12.5, expected as 12 with the fraction dropped.
            Assert.Equal(12, progress.CurrentProgress);

            progress.ProcessedFiles = 4;
            progress.ProcessedFolders = 2;
            // All four files counted and both folders done gives exactly 100.
            Assert.Equal(100, progress.CurrentProgress);
        }

        [Fact]
        public void LoggerWritesToTheDatedLogFile() {
            var message = "test message " + Guid.NewGuid();

            Logger.Logger.Log(message);

            // The expected log sits under the application-data folder, with the current month and
            // day in its file name.
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", "PSTMerger", "Logs",
                string.Format("PSTMerger_{0:MM}_{0:dd}.log", DateTime.Now));
            Assert.Contains("Log type \"Info\": " + message, File.ReadAllText(log));
        }
    }
}
