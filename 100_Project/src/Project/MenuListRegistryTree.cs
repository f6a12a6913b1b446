/*
 * File processing outcomes, from CompilationCancelled (0) to CannotParseFile (3).
 */
namespace Project
{
    public enum MenuListRegistryTree
    {
        CompilationCancelled = 0,
        CannotOpenFile,
        ProcessingFile,
        CannotParseFile,
    }
}
