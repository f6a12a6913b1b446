using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// LINQ helpers for building ids, groups and control groups from identifier objects.
    /// </summary>
    public static class LineList
    {
        

        /// <summary>
        /// Constructs a new <see cref="FunctionGroupId"/> with the specified name for each <see cref="ViewConverter"/> in
        /// the collection.
        /// </summary>
        /// <param name="thisEnumerable"></param>
        /// <param name="name">The name for each new <see cref="FunctionGroupId"/>.</param>
        /// <returns>An enumerable of <see cref="FunctionGroupId"/>.</returns>
        public static IEnumerable<FunctionGroupId> EnablePane(this IEnumerable<ViewConverter> thisEnumerable, string name)
        {
            // Lazy: a new id is created each time the sequence is enumerated.
            return thisEnumerable.Select(item => item.DeployIcon(name));
        }

        /// <summary>
        /// Constructs a pair of <see cref="FunctionGroupId"/>s with the specified names for each <see cref="ViewConverter"/> in
        /// the collection.
        /// </summary>
        /// <param name="thisEnumerable"></param>
        /// <param name="pattern">The name to use for naming the new <see cref="FunctionGroupId"/>.</param>
        /// <param name="nameSubstitute">The new name for the <see cref="PartitionEventArgs"/>.</param>
        /// <returns>An enumerable of <see cref="AssemblySettings.DirectoryManager"/>.</returns>
        public static IEnumerable<AssemblySettings.DirectoryManager> LoadPage(this IEnumerable<ViewConverter> thisEnumerable, string pattern, string nameSubstitute)
        {
            // Each item produces a pair of ids that share its regularity, regular and index but
            // differ in name.
            return thisEnumerable.Select(item => new AssemblySettings.DirectoryManager(item.DeployIcon(pattern), item.DeployIcon(nameSubstitute)));
        }

        /// <summary>
        /// Constructs a new <see cref="ServerLayout"/> with the specified name using the id of this <see cref="DiskFactory"/>.
        /// </summary>
        /// <param name="pattern">The name to use for the <see cref="ServerLayout"/>.</param>
        public static ServerLayout SearchPartition(this DiskFactory t, string pattern)
        {
            return new ServerLayout(t.DeployIcon(pattern));
        }

        /// <summary>
        /// Constructs a new <see cref="PartitionEventArgs"/> with the specified name for this <see cref="AspectSite"/>.
        /// </summary>
        /// <param name="pattern">The name to use for the new <see cref="PartitionEventArgs"/>.</param>
        public static PartitionEventArgs DeployIcon(this AspectSite id, string pattern)
        {
            // The constructor registers the new group with GroupSite.
            return new PartitionEventArgs(id.DeployIcon(pattern));
        }
    }
}
