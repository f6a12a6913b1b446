/*
 * Carries an array of node specifications as event data. Calling the params constructor with no
 * arguments yields an empty array. Each NodeSpecification wraps one device, and since
 * SpecifiesDevice is always true, ToString always takes the device branch.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Browsing
{
    public class NodesEventArgs : EventArgs
    {
        private readonly NodeSpecification[] _nodes;

        public NodesEventArgs(params NodeSpecification[] nodes)
        {
            // The caller's array reference is kept as is, so later changes to that array show
            // through Nodes.
            _nodes = nodes;
        }

        public NodeSpecification[] Nodes
        {
            get { return _nodes; }
        }
    }

    public sealed class NodeSpecification
    {
        private readonly SolteRen.Browsing.Device _device;

        public NodeSpecification(SolteRen.Browsing.Device device)
        {
            _device = device;
        }

        public SolteRen.Browsing.Device Device { get { return _device; } }

        public bool SpecifiesDevice { get { return true; } }

        public override string ToString()
        {
            if (SpecifiesDevice)
            {
                return new System.Text.StringBuilder("Dante device ").Append(Device).ToString();
            }
            return "Dante network node";
        }
    }
}
