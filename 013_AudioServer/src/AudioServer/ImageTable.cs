/*
 * An abstract base for DAW processing blocks that adds RegisterImage, which returns each
 * disableable DAW assigner function of the block to its default value; functions of other types
 * are skipped.
 */
namespace AudioServer
{
    using System.Linq;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
    using PRIRORA.NetworkTypes;

    internal abstract class ImageTable : ProcessingBlock
    {
        /// <summary>
        /// The last base argument is always false here.
        /// </summary>
        protected ImageTable(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.NotSet, bool flag = false)
            : base(regularity, regular, autoSection, ledColour, flag, false)
        {
        }

        public void RegisterImage()
        {
            foreach (var dawAssignerFunction in AllDisableableAssignerFunctions.OfType<DawAssignerFunction>())
            {
                dawAssignerFunction.ResetToDefaultValue();
            }
        }
    }
}
