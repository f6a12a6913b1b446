/*
 * A path whose in-use state is set from outside: AllocateOutline stores the flag and then raises
 * the in-use change notification, and RegisterImage resets every ImageTable among the path's
 * processing blocks to its DAW defaults.
 */
namespace AudioServer
{
    using System.Linq;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;

    internal class AssemblySerializer : Path
    {
        private bool inUse;

        public AssemblySerializer(AssignerRegularity regularity, int regular)
            : base(regularity, regular)
        {
            inUse = false;
        }

        public override bool InUse
        {
            get
            {
                return inUse;
            }
        }

        public void AllocateOutline(bool value)
        {
            inUse = value;
            OnInUseChanged(false);
        }

        public void RegisterImage()
        {
            foreach (ImageTable processingBlock in AllProcessingBlocks.OfType<ImageTable>())
            {
                processingBlock.RegisterImage();
            }
        }
    }
}
