/*
 * Holds one node and the action that applies its event, so the event can be queued and later
 * replayed against any number of processors.
 */
using System;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante 
{
    /// <summary>
    /// A node event paired with the action that applies it to a processor.
    /// </summary>
    sealed class SolutionStreamMemoryResolver {
        readonly NodeSpecification node;
        readonly Action<TempestDanteEnvironment, NodeSpecification> action;

        public SolutionStreamMemoryResolver(NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> action) {
            this.node   = node;
            this.action = action;}

        public NodeSpecification LoadEditor {
            get { return node;}}


        public Action<TempestDanteEnvironment, NodeSpecification> CopyResource {
            get { return action;}}


        /// <summary>
        /// Invokes the stored action with c first and the stored node second.
        /// </summary>
        public void CheckPath(TempestDanteEnvironment c) {
            CopyResource(c, LoadEditor);}}

}
