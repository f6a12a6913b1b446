/*
 * Checks the parameter states that accompany a Result. Ok, OkWithChanges and ResizeResponse
 * require a non-null sequence. OkWithChanges and ResizeResponse also require every collection and
 * every state inside it to be non-null.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;
    internal static class TemplateOptions {
        public static bool CloseActivator(Result result) {
            switch (result) {
                case Result.Ok:
                case Result.OkWithChanges:
                case Result.ResizeResponse:
                   return true;
            }

            return false;
        }

        public static bool ClearServer(Result result)
        {
            switch (result)
            {
                case Result.OkWithChanges:
                case Result.ResizeResponse:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every other result accepts a null sequence. For Ok a non-null sequence is not inspected
        /// further, so Ok with a collection whose States is null passes.
        /// </summary>
        public static void AttachConnection(this Result result, IEnumerable<ParameterStateCollection> parameterStates) {
            if (parameterStates == null) {
                if (CloseActivator(result)) {
                    throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + result);
                }

                return;
            }

            // Materialized once, so the two checks below do not enumerate the caller's sequence
            // twice.
            var parameterStateCollections = parameterStates.ToArray();

            if (ClearServer(result)) {
                if (parameterStateCollections.Any(c => c.States == null) || parameterStateCollections.SelectMany(c => c.States).Any(s => s == null)) {
                    throw new ArgumentException("parameterStates");
                }
            }
        }
    }
}
