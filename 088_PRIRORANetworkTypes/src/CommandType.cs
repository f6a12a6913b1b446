/*
 * Command kinds, each with display text in its Description attribute. The explicit numbers 0 to 14
 * are the stored identity, so renumbering changes what existing values mean.
 */
namespace PRIRORA.NetworkTypes {
    using System;
    using ProtoBuf;
    using System.ComponentModel;

    public enum CommandType {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Save")]
        UserSave = 1,
        [Description("Load")]
        UserLoad = 2,
        [Description("Clear")]
        Clear = 3,
        [Description("Background Save")]
        BackgroundSave = 4,
        [Description("App Restore")]
        ClientRestore = 5,
        [Description("Copy Data")]
        ClientCopy = 6,
        [Description("Check for Unsaved Data")]
        CheckUnsaved = 7,
        [Description("Showfile Shutdown")]
        SafeShutdown = 8,
        [Description("Wait for Console Configuration")]
        WaitForConsoleConfig = 9,
        /// <summary>
        /// UserRemoteSave and UserRemoteLoad reuse the texts "Save" and "Load" of UserSave and
        /// UserLoad, so a description alone cannot tell the local and remote commands apart.
        /// </summary>
        [Description("Save")]
        UserRemoteSave = 10,
        [Description("Load")]
        UserRemoteLoad = 11,
        [Description("Template Save")]
        UserRemoteSaveTemplate = 12,
        [Description("Template Load")]
        UserRemoteLoadTemplate = 13,
        [Description("Notes Update")]
        UserRemoteNotesUpdate = 14,
    }
}
