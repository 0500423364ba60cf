/*
 * An exception that keeps the full path of an unusable destination store beside its message.
 */
using System;

namespace JaldaRel.Data.CustomExceptions {
    public class DestinationPstNotAvailableException : Exception {
        public DestinationPstNotAvailableException(string message, string path) : base(message) {
            FullDestinationPath = path;
        }

        public string FullDestinationPath { get; private set; }
    }
}
