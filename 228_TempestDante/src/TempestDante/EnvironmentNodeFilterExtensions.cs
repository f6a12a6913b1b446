/*
 * Narrows a set of environments to those whose node filters accept one node. Each environment is
 * paired with its filter specification, the pairs are tested, and the survivors are unwrapped back
 * to environments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante {
	internal static class EnvironmentNodeFilterExtensions {

		public static IEnumerable<TempestDanteEnvironment> AcceptingNode(this IEnumerable<TempestDanteEnvironment> environments, NodeSpecification node) {
			// An environment with no specification accepts every node, and one with an empty
			// filter list accepts none. ToArray runs the predicates now rather than when the
			// result is enumerated.
			return environments.Select(PairWithFilters).Where(pair => pair.nodeFilters == null || pair.nodeFilters.Filters.Any(filter => filter.Predicate(node))).Select(GetEnvironment).ToArray();
		}

		private static AssistantConverterStubLoader<TempestDanteEnvironment, NodeFilterSpecification> PairWithFilters(TempestDanteEnvironment environment) {
			return new AssistantConverterStubLoader<TempestDanteEnvironment, NodeFilterSpecification>(environment, environment.NodeFilters);
		}

		private static TempestDanteEnvironment GetEnvironment(AssistantConverterStubLoader<TempestDanteEnvironment, NodeFilterSpecification> pair) {
			return pair.environment;
		}
	}
}
