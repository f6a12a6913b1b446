/*
 * Pairs a node with an action that takes an environment and that node, so the action can later be
 * run against whichever environment the caller supplies.
 */
using System;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante {
	internal sealed class NodeActionBinding {
		private readonly NodeSpecification node;
		private readonly Action<TempestDanteEnvironment, NodeSpecification> action;
		public NodeActionBinding(NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> action) {
			this.node = node;
			this.action = action;
		}

		public NodeSpecification Node { get { return node; } }
		public Action<TempestDanteEnvironment, NodeSpecification> Action { get { return action; } }

		public void Invoke(TempestDanteEnvironment environment) {
			Action(environment, Node);
		}
	}
}
