using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The server's path store made afresh, as the start's "Path Store" step makes it (013's DiskLoader, the one
    /// PathBuilder, which the "Paths" step hands its paths to). The path builder and block builder, registered once
    /// per process, and the PATH level the store adds are put back as they were on Dispose.
    /// </summary>
    internal sealed class PathStoreScope : IDisposable
    {
        private static readonly FieldInfo s_blockBuilder = typeof(Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_pathBuilder = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly CmdLevel s_root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);

        private readonly object m_blockBuilder = s_blockBuilder.GetValue(null);
        private readonly object m_pathBuilder = s_pathBuilder.GetValue(null);
        private readonly CmdBase m_pathLevel = s_root.RegisterProcess("PATH");

        public PathStoreScope()
        {
            s_blockBuilder.SetValue(null, null);
            s_pathBuilder.SetValue(null, null);
            Store = (PathBuilder)Activator.CreateInstance(typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.DiskLoader"));
        }

        /// <summary>The path store (a DiskLoader).</summary>
        public PathBuilder Store { get; }

        private sealed class NoBlocks : PathConfig
        {
            public override IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity)
            {
                return new Path.ProcessingBlockType[0];
            }
        }

        private sealed class NoBlockBuilder : PathProcessingBlockBuilder
        {
            public NoBlockBuilder() : base(new NoBlocks()) { }
        }

        /// <summary>
        /// Hands the store every path of the regularity, without blocks, as a store of its own (DiskLoader.InsertControl),
        /// for tests of what reads paths rather than of the "Paths" step that makes them.
        /// </summary>
        public void InsertPaths(AssignerRegularity regularity)
        {
            if (s_blockBuilder.GetValue(null) == null)
                Path.RegisterProcessingBlockBuilder(new NoBlockBuilder());
            var paths = new SimplePathStore();
            foreach (int regular in regularity.AllRegulars())
                paths.StorePath(new Path(regularity, regular));
            Store.GetType().GetMethod("InsertControl").Invoke(Store, new object[] { regularity, paths });
        }

        public void Dispose()
        {
            CmdBase pathLevel = s_root.RegisterProcess("PATH");
            if (pathLevel != null && pathLevel != m_pathLevel) s_root.RemoveCmd(pathLevel);
            s_blockBuilder.SetValue(null, m_blockBuilder);
            s_pathBuilder.SetValue(null, m_pathBuilder);
        }
    }
}
