/*
 * Contract of four methods, three returning booleans; CheckOptions also gives a string out.
 */
namespace AudioServer;

internal interface GroupSettings
{
    bool CleanCommand();
    bool CheckOptions(out string message);
    void ReduceIcon();
    bool ProcessBookmark();
}
