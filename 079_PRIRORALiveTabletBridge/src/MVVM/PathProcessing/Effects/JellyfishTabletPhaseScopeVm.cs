/*
 * Turns meter levels of graph nodes into a closed polar curve of ninety x,y points published as
 * PhaseScopeValues. UpdateNodeInfo runs on load and on each node list change, and fills
 * m_displayNodeInfo and m_nodeThetas in the same angle-sorted order. UpdateGraphValues reads both
 * arrays, draws nothing until they hold nodes, and blends each point from its two neighbouring
 * nodes.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System;
    using System.Linq;
    using NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    public class JellyfishTabletPhaseScopeVm : TabletPhaseScopeViewModel
    {
        private JellyfishGraphPrepareEventArgs.NodeInfo[] m_displayNodeInfo;
        private const double LevelScale = 1.0 / 3.0;
        private const int NumPlotPoints = 90;
        private double[] m_nodeThetas;

        private const int MaxNumNodes = 8;

        private const double s_thetaInc = 2 * Math.PI / NumPlotPoints;

        public JellyfishTabletPhaseScopeVm()
            : base(EffectsRackType.JellyfishPhaseScope)
        {
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            // The handler is attached once, and node info is read now and again whenever the graph
            // reports a node list change.
            JellyfishGraph.NodeInfoListChanged -= UpdateNodeInfo;
            JellyfishGraph.NodeInfoListChanged += UpdateNodeInfo;
            UpdateNodeInfo(this, EventArgs.Empty);
        }

        private void UpdateNodeInfo(object o, EventArgs e)
        {
            if (JellyfishGraph == null || JellyfishGraph.NodeInfoList == null) return;
            m_displayNodeInfo = JellyfishGraph.NodeInfoList
                .Where(node => node.ComponentType == FormatComponentType.Xyz
                    && !double.IsNaN(node.DisplayAngle)
                    && !double.IsInfinity(node.DisplayAngle))
                .OrderBy(node => node.DisplayAngle).ToArray();
            // Degrees to radians; index i matches m_displayNodeInfo[i], so the thetas rise.
            m_nodeThetas = m_displayNodeInfo.Select(node => Math.PI * node.DisplayAngle / 180.0).ToArray();
        }

        protected override void UpdateGraphValues()
        {
            if (m_displayNodeInfo == null || m_displayNodeInfo.Length == 0)
                return;

            var displayNodeLevels = new double[m_displayNodeInfo.Length];
            for (var i = 0; i < m_displayNodeInfo.Length; i++)
            {
                var display = MeterSlotsLib.MeterSlots.GetRawMeterValue(m_displayNodeInfo[i].MeterEntry);
                if (double.IsNaN(display) || display <= 0)
                    displayNodeLevels[i] = 0.0;
                else
                {
                    // Raw 1 gives 1, raw 0.01 gives 1/3, and raw 0.001 or less clamps to 0.
                    displayNodeLevels[i] = 1 + LevelScale * Math.Log10(display);
                    if (displayNodeLevels[i] < 0)
                        displayNodeLevels[i] = 0;
                }
            }

            foreach (var q in m_nodeThetas)
                if (double.IsInfinity(q) || double.IsNaN(q)) return;

            var graphValues = new double[2 * NumPlotPoints];
            var th = 0.0;
            for (var i = 0; i < NumPlotPoints; i++)
            {
                // This is the first node past th, wrapping to node 0 beyond the last node; the
                // previous node is then taken cyclically.
                var iAng = Array.FindIndex(m_nodeThetas, d => th < d);
                if (iAng == -1)
                    iAng = 0;
                var iAngPrev = iAng == 0 ? m_nodeThetas.Length - 1 : iAng - 1;

                var angPrev = m_nodeThetas[iAngPrev];
                // Angles shift by whole turns so that angPrev ≤ th < ang even across the wrap;
                // with a single node, ang ends up a full turn above angPrev.
                if (angPrev > th)
                    angPrev -= 2 * Math.PI;
                var ang = m_nodeThetas[iAng];
                while (ang <= angPrev)
                    ang += 2 * Math.PI;
                // Maps th to 0..π/2 so the cos² and sin² weights sum to 1: with nodes at 0 and π,
                // th = π/2 gives a weight of 0.5 each.
                var angFrac = (Math.PI / 2) * (th - angPrev) / (ang - angPrev);

                // Floored at 0.01 so the curve never collapses to the centre.
                var z = Math.Max((displayNodeLevels[iAngPrev] * Math.Pow(Math.Cos(angFrac), 2) +
                    displayNodeLevels[iAng] * Math.Pow(Math.Sin(angFrac), 2)) * JellyfishGraph.ZoomVm.Value.InputValue, 0.01);
                // th = 0 points up (+y), and growing th turns toward −x.
                var x = -z * Math.Sin(th);
                var y = z * Math.Cos(th);

                graphValues[i * 2] = x;
                graphValues[i * 2 + 1] = y;

                th += s_thetaInc;
            }
            PhaseScopeValues = graphValues;
        }  
    }
}
