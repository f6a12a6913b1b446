/*
 * Maps an assigner regularity to the solo priority level its solo functions belong to. It returns
 * null when the option is off or the regularity has no level.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal static class FormType
    {
        public static NetworkType.SoloPriorityLevel? OrderResource(AssignerRegularity nameToken)
        {
            if (!Options.Options.HasSoloPriority)
                return null;

            // A slave regularity is judged by its master, so it gets the same level as the
            // master's functions.
            AssignerRegularity parentInstance = 
                AssignerRegularityHelper.IsSlaveRegularity(nameToken) ? 
                AssignerRegularityHelper.GetMasterRegularity(nameToken) : nameToken;

            switch (parentInstance)
            {
                // Channel regularities map to Input, and the listed master, matrix, aux and stem
                // ones map to Bus, so PerAux yields Bus. Any other value falls through to null.
                case AssignerRegularity.PerDryChan:
                case AssignerRegularity.PerChan:
                    return NetworkType.SoloPriorityLevel.Input;
                case AssignerRegularity.PerMaster:
                case AssignerRegularity.PerMatrixChan:
                case AssignerRegularity.PerDryAux:
                case AssignerRegularity.PerDryStem:
                case AssignerRegularity.PerDryMaster:
                case AssignerRegularity.PerAux:
                case AssignerRegularity.PerStem:
                    return NetworkType.SoloPriorityLevel.Bus;
            }
            return null;
        }
    }
}
