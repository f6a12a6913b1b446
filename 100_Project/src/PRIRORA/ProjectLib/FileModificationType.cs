/*
 * Two file modification kinds: copy to background dir and deletion in temp dir.
 */
namespace PRIRORA.ProjectLib
{
    public enum FileModificationType
    {
        CopyToBackgroundDir,
        DeletionInTempDir
    }
}
