/*
 * Declares a contract with a read-only flag and two parameterless operations.
 */
using System;

namespace SystemStartSequencer {
    public interface ComponentConverter {
        Boolean IncreaseDisk { get; }
        void ShowMethod();
        void QuoteDockingPane();
    }
}
