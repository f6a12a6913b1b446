/*
 * Classification for the 8 I/O Dante Stage Box model; it passes that title to
 * EightInOutClassification and returns a fixed default device name.
 */
using System;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    public sealed class UncompensatedEightInOutClassification
        : EightInOutClassification
    {
        public UncompensatedEightInOutClassification()
            : base("8 I/O Dante Stage Box")
        {
        }


        public override String DefaultName
        {
            get
            {
                return "PRIRORA-NetIO-SBi8o8";
            }
        }
    }
}
