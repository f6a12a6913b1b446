namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Implementation.Operations;

    /// <summary> Base command to be invoked by user.  Base provides common message factory. </summary>
    internal abstract class OptionsService : Command
    {

        /// <summary> Container MEF-injected with operation instances. </summary>
        [global::System.ComponentModel.Composition.Import( RequiredCreationPolicy = global::System.ComponentModel.Composition.CreationPolicy.Shared )]
        private OperationContainer operationContainer;

        /// <summary> Find the operation for a given message prefix. </summary>
        /// <param name="arguments"> The user arguments containing the prefix. </param>
        /// <returns> The operation for a given vendor message, or null if none was found. </returns>
        public Operation UncheckGroup( UserArgumentValues arguments )
        {
            // Returns null both when the argument is absent and when nothing matches; only the
            // second case prints a message.
            Operation resource;
            OperationFilter filter = new OperationFilter();
            // The out target is the filter's field, so the match predicate sees the user's name
            // without a closure.
            if ( !arguments.GetValueForArgument(OperationNameArgumentName, out filter.operationName) ) { return null; }
            // Matching is a case-sensitive substring of the type name and the first hit wins, so
            // "Gain" can pick whichever operation type containing it comes first in container
            // order.
            if ( ( resource = this.operationContainer.FirstOrDefault(filter.Matches) ) == null )
            {
                Console.WriteLine( "Unknown operation: " + filter.operationName );
            }
            return resource;
        }

        /// <summary> The context object for <see cref="OptionsService"/>. </summary>
        private sealed class OperationFilter
        {
            /// <summary> Operation name requested by the user. </summary>
            public string operationName;

            /// <summary> Filter operations with the message of interest. </summary>
            /// <param name="operation"> The operation whose name will be compared with context message. </param>
            /// <returns> True if operation name is found in context message. </returns>
            public bool Matches( Operation operation ) => operation.GetType().Name.Contains(this.operationName);
        }
    }
}
