/*
 * Declares the callback types that IDirectoryEvents raises when query results arrive or the data
 * is cleared.
 */
namespace GraphicsAssigner
{
    public delegate void TextFileTreeHandler(TextFileTree queryResult);
    public delegate void DirectoryDictionaryHandler(DirectoryDictionary queryInfo);
    public delegate void ClearedHandler();
}
