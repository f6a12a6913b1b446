#region Using

using System;

#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/FunctionListDatabaseEditor.cs

#region Using

#pragma warning disable IDE0005 // Using directive is unnecessary
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.DanteDotNet.Browsing;
using SolteRen;

using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;

// ReSharper disable SuggestVarOrType_Elsewhere
#pragma warning restore IDE0005 // Using directive is unnecessary

#endregion

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Tools for operating on <see cref="IEnumerable{T}"/> Dante node filters.
	/// </summary>
	internal static class NodeFilterExtensions
	{
		#region Public Methods

		/// <summary>
		/// Matches node filters against a sequence of <see cref="TempestDanteEnvironment"/>s.
		/// </summary>
		/// <param name="tempestDanteEnvironments">The Node's <see cref="TempestDanteEnvironment"/>s.</param>
		/// <param name="nodeSpecification">The Node discovered on the network.</param>
		/// <returns><paramref name="tempestDanteEnvironments"/> which pass filter pattern matching.</returns>
		public static IEnumerable<TempestDanteEnvironment> MatchNodeFilters(this IEnumerable<TempestDanteEnvironment> tempestDanteEnvironments, NodeSpecification nodeSpecification)
		{
			// ToArray evaluates every predicate immediately, so the caller's loop sees a fixed set
			// even if filters change. A filter set with an empty Filters list matches nothing,
			// while a null one matches everything.
			return
				tempestDanteEnvironments
			      .Select(e => new { environment = e, nodeFilters = e.NodeFilters })
			      .Where (e => e.nodeFilters == null || e.nodeFilters.Filters.Any(f => f.Predicate (nodeSpecification)))
			      .Select(e => e.environment)
			      .ToArray();
		}

		#endregion
	}
}

#endregion
