using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// This build maps the paths of the regularities PathDisplayNumMapConstants lists: the
    /// path number map viewer shows a path only once the audio server has published its regularity's
    /// display number map. While it lives, a fresh viewer (the program makes one at its start, and its
    /// map controls can be made once per assigner, so on a fresh assigner) reads the given
    /// regularities' maps as the audio server publishes them at first, one to one; the process's
    /// viewer and assigner are put back on Dispose.
    /// </summary>
    public sealed class PathNumMapFixture : IDisposable
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class MapFunction : AssignerFunction
        {
            public MapFunction(AssignerRegularity regularity, List<int> map)
                : base(new NetworkFunctionId(regularity + "PathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                       DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(map))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object m_oldViewer = s_theViewer.GetValue(null);
        private readonly object m_oldAssigner = s_theAssigner.GetValue(null);

        public PathNumMapFixture(params AssignerRegularity[] regularities)
        {
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            foreach (var regularity in regularities)
            {
                var map = Enumerable.Repeat(-1, regularity.Max() + 1).ToList();
                foreach (var regular in regularity.AllRegulars())
                    map[regular] = regular;
                new MapFunction(regularity, map);
            }
            s_theViewer.SetValue(null, null);
            new PathNumMapViewer();
        }

        public void Dispose()
        {
            s_theViewer.SetValue(null, m_oldViewer);
            lock (typeof(Assigner))
                s_theAssigner.SetValue(null, m_oldAssigner);
        }
    }
}
