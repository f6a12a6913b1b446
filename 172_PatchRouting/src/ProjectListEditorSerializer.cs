/*
 * Interface with a string array property and methods from Address to
 * DatabaseSettingsEditorSerializer and back, returning a nullable Address.
 */
using PRIRORA.SolraLor;

namespace PatchRouting {
    internal interface ProjectListEditorSerializer {
        string[] DisconnectPage { get; }

        DatabaseSettingsEditorSerializer ViewServer(Address parentUri, out string cancelAvailable);
        Address? ConnectDatabase(DatabaseSettingsEditorSerializer parentUri, out string cancelAvailable);
    }
}
