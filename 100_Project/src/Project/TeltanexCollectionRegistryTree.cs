/*
 * SolutionFactoryRegistryTree implements this contract, treating each name as a folder and
 * AttachConfig as its file name.
 */
using System;

using PRIRORA.ProjectLib;

namespace Project
{
    public interface TeltanexCollectionRegistryTree
    {
        void ProcessSolution(String name);

        void CopyBookmark(String name);

        string AttachConfig();
    }
}
