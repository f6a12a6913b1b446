/*
 * Four operation kinds, Read_Info, Read_Constants, Write_Constants and Status, valued 0 to 3.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public enum PageResolverRegistryTree
    {
        Read_Info,
        Read_Constants,
        Write_Constants,
        Status,
    }
}
