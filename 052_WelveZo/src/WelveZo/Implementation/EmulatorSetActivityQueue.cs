using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Provides helper methods to serialize and deserialize <see cref="ParameterStateCollection"/> values.
    /// </summary>
	/// <remarks>
	/// Semantics of this extension of <see cref="Result"/> may be considered unsupported,
	/// so this may eventually be removed.
	/// </remarks>
    internal static class EmulatorSetActivityQueue
    {
        /// <summary>
        /// Checks whether a result requires parameter states array.
        ///
        /// <paramref name="result"/> values have preceding zero-length arrays in the wire format.
        /// </summary>
        /// <param name="result">result value to check</param>
        /// <returns><c>true</c> if parameter states array is required,
        /// <c>false</c> otherwise</returns>
        public static bool PublishDeployment(Result result)
        {
	        switch (result)
	        {
		        // TargetOwnerSet is required but missing from FindStore. For that result, entries
		        // with null States lists are not rejected.
		        case Result.TargetOwnerSet:
		        case Result.SourceTavern:
		        case Result.DomainCounter:
			        return true;
		        default:
			        return false;
	        }
        }

        /// <summary>
        /// Checks whether a result allows parameter states array.
        ///
        /// Results that allow a parameter states array to be passed along also
        /// allow that array to be <c>null</c>.
        /// </summary>
        /// <param name="result">result value to check</param>
        /// <returns><c>true</c> if parameter states array is allowed,
        /// <c>false</c> otherwise</returns>
        public static bool FindStore(Result result)
        {
	        // Every result in this list is also in PublishDeployment, so a result that allows
	        // states always requires them too.
	        switch (result)
	        {
		        case Result.SourceTavern:
		        case Result.DomainCounter:
			        return true;
		        default:
			        return false;
	        }
        }

        /// <summary>
        /// Validates a parameter states array against a result.
        /// </summary>
        /// <param name="result">result value to validate the array against</param>
        /// <param name="parameterStates">array to validate against the result</param>
        public static void BuildAssistant(
            this Result result,
            IEnumerable<ParameterStateCollection> parameterStates)
        {
	        // A null array is rejected only for results that require states. For every other
	        // result it is accepted silently.
	        if (parameterStates == null)
	        {
		        if (PublishDeployment(result))
		        {
			        throw new ArgumentNullException("parameterStates",
				        $"Parameter states must be provided for result {result}");
		        }
	        }
	        else
	        {
		        // The sequence is materialized once, so the two checks below do not enumerate it
		        // twice.
		        ParameterStateCollection[] states = parameterStates.ToArray();

		        // For results outside FindStore, a non-null array is accepted without any inner
		        // check.
		        if (FindStore(result))
		        {
			        // The first test runs first, so SelectMany never touches a null States list.
			        if (states.Any(x => x.States == null)
			            || states.SelectMany(x => x.States.AsEnumerable()).Any(x => x == null))
			        {
				        throw new ArgumentException("parameterStates");
			        }
		        }
	        }
        }
    }
}
