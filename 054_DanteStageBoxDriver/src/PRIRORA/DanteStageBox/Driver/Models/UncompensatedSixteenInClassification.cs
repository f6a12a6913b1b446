/*
 * Classification for the 16 In Dante Stage Box model; SixteenInClassification supplies its model
 * id, and this class returns a fixed default device name.
 */
using System;
using JetBrains.Annotations;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    public sealed class UncompensatedSixteenInClassification
        : SixteenInClassification
    {
        public UncompensatedSixteenInClassification()
            : base("16 In Dante Stage Box")
        {
        }


        public override String DefaultName
        {
            get
            {
                return "PRIRORA-NetIO-SBi16";
            }
        }
    }
}
