/*
 * Resolves a function id to an automated entity by finding the function through the assigner and
 * narrowing it step by step through expected types.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal static class WindowTable
    {
        /// <summary>
        /// Each failed step returns null with errorMsg naming that step. Success returns the entity
        /// with an empty message.
        /// </summary>
        public static AutomatedEntity OrderResource(FunctionId dst, out string errorMsg)
        {
            AutomatedEntity player = null;

            // The lookup goes through the assigner's internal interface and searches locally only.
            AssignableFunction func = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(dst);
            if (func == null)
            {
                errorMsg = "Failed to find Function";
            }
            else
            {
                GenericAssignerFunction genAssignerFunc = func as GenericAssignerFunction;
                if (genAssignerFunc == null)
                {
                    errorMsg = "Loaded Function isn't GenericAssignerFunction";
                }
                else
                {
                    SnapshotStorageGenericStorage fileCopiedStorage = genAssignerFunc.GenericFunction.GenericStorage as SnapshotStorageGenericStorage;
                    if (fileCopiedStorage == null)
                    {
                        errorMsg = "Loaded Function isn't SnapshotStorageGenericStorage";
                    }
                    else
                    {
                        // Even storage of the right type can yield no AutomatedEntity, which is
                        // reported as its own failure.
                        player = fileCopiedStorage.GetAutomatedEntity() as AutomatedEntity;
                        if (player == null)
                        {
                            errorMsg = "Loaded Function doesn't have AutomatedEntity";
                        }
                        else
                        {
                            errorMsg = string.Empty;
                        }
                    }
                }
            }
            return player;
        }
    }
}
