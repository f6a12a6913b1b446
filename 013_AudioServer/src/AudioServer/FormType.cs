using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal static class FormType
    {
        /// <summary>
        /// Returns null when the console has no solo priority or the regularity is not listed.
        /// NetworkType.UnregisterProject logs and ignores a function with no level.
        /// </summary>
        public static NetworkType.SoloPriorityLevel? OrderResource(AssignerRegularity nameToken)
        {
            if (!Options.Options.HasSoloPriority)
                return null;

            // A slave takes its master's level.
            AssignerRegularity parentInstance = 
                AssignerRegularityHelper.IsSlaveRegularity(nameToken) ? 
                AssignerRegularityHelper.GetMasterRegularity(nameToken) : nameToken;

            switch (parentInstance)
            {
                case AssignerRegularity.VirtualMono:
                case AssignerRegularity.PhysicalMono:
                    return NetworkType.SoloPriorityLevel.Input;
                case AssignerRegularity.CentreSection:
                case AssignerRegularity.Matrix1:
                case AssignerRegularity.Matrix2:
                case AssignerRegularity.Matrix3:
                case AssignerRegularity.Matrix4:
                case AssignerRegularity.AUX:
                case AssignerRegularity.CONTROL_ROOM:
                    return NetworkType.SoloPriorityLevel.Bus;
            }
            return null;
        }
    }
}
