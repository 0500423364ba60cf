/*
 * An exception that carries only a message about too little space.
 */
using System;

namespace JaldaRel.Data.CustomExceptions {
    public class NotEnoughSpaceException : Exception {
        public NotEnoughSpaceException(string message) : base(message) {
        }
    }
}
