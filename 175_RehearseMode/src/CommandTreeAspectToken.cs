/*
 * Pairs an AssignerRegularity with an int and prints them as "Regularity.Regular";
 * DeploymentStreamAspectToken turns both parts into assigner function IDs.
 */
namespace RehearseMode
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Holds function IDs.
    /// </summary>
    public struct CommandTreeAspectToken
    {
        public AssignerRegularity Regularity { get; set; }

        public int Regular { get; set; }

        public override string ToString()
        {
            return string.Format("{0}.{1}", this.Regularity, this.Regular);
        }
    }
}
