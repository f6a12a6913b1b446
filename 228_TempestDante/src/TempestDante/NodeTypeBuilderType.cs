/*
 * Holds a node specification together with an action and runs that action for a given environment,
 * always passing the stored specification as the second argument. Both parts are exposed unchanged
 * through read-only properties.
 */
using System;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{

    internal sealed class NodeTypeBuilderType
    {
        private readonly NodeSpecification nodeSpecification;
        private readonly Action<TempestDanteEnvironment, NodeSpecification> action;

        public NodeTypeBuilderType(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
        {
            this.nodeSpecification = nodeSpecification;
            this.action = action;
        }


        public NodeSpecification SearchDevice
        {
            get
            {
                return nodeSpecification;
            }
        }

        public Action<TempestDanteEnvironment, NodeSpecification> AllocateTemplate
        {
            get
            {
                return action;
            }
        }

        /// <summary>
        /// The stored delegate runs through the AllocateTemplate property, so the caller supplies
        /// only the environment.
        /// </summary>
        public void CheckAction(TempestDanteEnvironment environment)
        {
            AllocateTemplate(environment, SearchDevice);
        }
    }

}
