/*
 * An exception that keeps the full path of an unavailable source store beside its message.
 */
using System;

namespace JaldaRel.Data.CustomExceptions {
    public class SourcePstNotAvailableException : Exception {
        public SourcePstNotAvailableException(string message, string path) : base(message) {
            FullSourcePath = path;
        }

        public string FullSourcePath { get; private set; }
    }
}
