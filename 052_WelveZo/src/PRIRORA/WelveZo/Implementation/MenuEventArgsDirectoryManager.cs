/*
 * Validates parameter state collections against an operation result. DataMismatch, Complete and
 * Failed require the collections to be present, and Complete and Failed also require every
 * collection's States, and each state in it, to be non-null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class MenuEventArgsDirectoryManager
    {
        public static bool AttachComponent(Result result)
        {
            return result == Result.DataMismatch || result == Result.Complete || result == Result.Failed;
        }

        public static bool ReplaceDomain(Result result)
        {
            return result == Result.Complete || result == Result.Failed;
        }

        public static void ConnectToolbox(this Result result, IEnumerable<ParameterStateCollection> parameterStates)
        {
            if (parameterStates == null)
            {
                if (AttachComponent(result))
                {
                    throw new ArgumentNullException(
                        "parameterStates", "Parameter states must be provided for result " + result);
                }
                // A null sequence is accepted for any other result.
                return;
            }

            // The sequence is enumerated once here. For DataMismatch its contents are not checked.
            var collections = parameterStates.ToArray();

            if (ReplaceDomain(result))
            {
                if (collections.Any(it => it.States == null) ||
                    collections.SelectMany(it => it.States).Any(data => data == null))
                {
                    throw new ArgumentException("parameterStates");
                }
            }
        }
    }
}
