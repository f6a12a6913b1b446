using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// One surface's quick link: the paths linked (all of one regularity), the input origin the link
    /// acts on, and whether its linking is suspended.
    /// </summary>
    internal class StoreDictionary
    {
        /// <summary>
        /// How an update changes the linked paths.
        /// </summary>
        internal enum DiskOptions
        {
            /// <summary>The given paths replace the linked ones (none: the link is emptied).</summary>
            nameToken,
            /// <summary>The given paths are added to the linked ones.</summary>
            reasonCount,
            /// <summary>The given paths are taken out of the linked ones.</summary>
            syncObjectLength,
        }

        private readonly object syncRoot = new object();

        private readonly HashSet<Path> paths = new HashSet<Path>();

        /// <param name="inputOriginId">The surface (a SurfaceId as a short) whose input the link acts on.</param>
        public StoreDictionary(int inputOriginId)
        {
            DeployCommand = inputOriginId;
        }

        /// <summary>
        /// The input origin the link acts on; null for input from any origin.
        /// </summary>
        public int? DeployCommand { get; }

        public bool LinkSuspended { get; private set; }

        /// <summary>
        /// The regularity of the linked paths (NotSet while the link is empty and unset).
        /// </summary>
        public AssignerRegularity ReplacePage { get; private set; } = AssignerRegularity.NotSet;

        /// <summary>
        /// A copy of the linked paths.
        /// </summary>
        public HashSet<Path> CopyCondition()
        {
            lock (syncRoot)
            {
                return new HashSet<Path>(paths);
            }
        }

        /// <summary>
        /// A copy of the linked paths when the link holds <paramref name="path"/>, is not suspended and
        /// acts on input from <paramref name="inputOrigin"/>; else none.
        /// </summary>
        public HashSet<Path> CopyCondition(int? inputOrigin, Path path)
        {
            lock (syncRoot)
            {
                if (LinkSuspended || (DeployCommand.HasValue && DeployCommand != inputOrigin) || !paths.Contains(path))
                {
                    return new HashSet<Path>();
                }
                return new HashSet<Path>(paths);
            }
        }

        /// <summary>
        /// Replaces, adds or removes the paths of the regulars given, of the regularity given. A
        /// replace sets the link's regularity, and so does an add to an empty link.
        /// </summary>
        public void UpdateStub(AssignerRegularity regularity, HashSet<int> regulars, DiskOptions action)
        {
            var given = (regulars ?? new HashSet<int>())
                .Select(regular => PathBuilder.Instance.PathStore.FindPath(regularity, regular))
                .Where(path => path != null);
            lock (syncRoot)
            {
                switch (action)
                {
                    case DiskOptions.nameToken:
                        paths.Clear();
                        ReplacePage = regularity;
                        paths.UnionWith(given);
                        break;
                    case DiskOptions.reasonCount:
                        if (paths.Count == 0)
                        {
                            ReplacePage = regularity;
                        }
                        paths.UnionWith(given);
                        break;
                    case DiskOptions.syncObjectLength:
                        paths.ExceptWith(given);
                        break;
                }
            }
        }

        /// <summary>
        /// Suspends or resumes the link's linking.
        /// </summary>
        public void InsertEmulator(bool suspended)
        {
            LinkSuspended = suspended;
        }
    }
}
