/*
 * Pairs a node specification with an action. CloseStub calls that action with the given
 * environment and the stored specification. Both values are fixed at construction and exposed
 * read-only through LoadActivity and IncreaseAction, and CloseStub reads them through those
 * properties each time it runs.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.TempestDante;

    /// <summary>
    /// Item which can be serviced
    /// </summary>
    internal sealed class WindowTypeActivityService
    {
        private readonly NodeSpecification nodeSpecification;
        private readonly Action<TempestDanteEnvironment, NodeSpecification> action;

        public WindowTypeActivityService(NodeSpecification nodeSpecification,
            Action<TempestDanteEnvironment, NodeSpecification> action)
        {
            this.nodeSpecification = nodeSpecification;
            this.action = action;
        }

        public NodeSpecification LoadActivity
        {
            get { return nodeSpecification; }
        }

        public Action<TempestDanteEnvironment, NodeSpecification> IncreaseAction
        {
            get { return action; }
        }

        public void CloseStub(TempestDanteEnvironment environment)
        {
            IncreaseAction(arg1: environment, arg2: LoadActivity);
        }
    }
}
