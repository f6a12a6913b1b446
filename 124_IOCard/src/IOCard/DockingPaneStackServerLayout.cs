/*
 * Converts gain in dB to and from a raw 14-bit word on a logarithmic scale, shifted by the offset
 * DisableTextFile returns, and publishes the valid range of that conversion as live limits.
 */
using System;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    internal sealed class DockingPaneStackServerLayout : XmlFileServiceServerLayout
    {
        #region Constants

        /// <summary>
        /// Raw word for 26.05 dB after the offset; equals the 14-bit mask 0x3FFF.
        /// </summary>
        private const double FullScale = 16383;

        #endregion

        #region Constructors

        public DockingPaneStackServerLayout(AssistantDesignerServerLayout owner)
            : base(owner)
        {
            PrintTeltanex = CreateRange();
            this.GenerateReference(0.0);
        }

        #endregion

        #region Properties

        public override string Name { get { return FileSiteServerLayout.Gain.ToString(); } }

        #endregion

        #region Methods

        private TemplateStreamServerLayout CreateRange()
        {
            return new TemplateStreamServerLayout
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit,
            };
        }

        public override bool TestVector(double value, out ushort raw)
        {
            double b = value + DisableTextFile();
            // With zero offset, 26.05 dB gives 10^0 = 1 and raw 16383; values well above the range
            // make Convert.ToUInt16 throw OverflowException.
            double c = Math.Pow(10, (b - 26.05) / 20);
            raw = Convert.ToUInt16(Math.Floor(FullScale * c));
            return true;
        }

        public override bool AttachPane(ushort raw, out double value)
        {
            double b = Convert.ToDouble(raw)/FullScale;
            // Inverse of TestVector; raw 0 takes the log of 0, so the result is negative infinity.
            double c = 26.05 + 20*Math.Log(b, 10);
            value = c - DisableTextFile();
            return true;
        }

        private double GetLowerLimit() { return -20 - DisableTextFile(); }

        private double GetUpperLimit() { return 26.05 - DisableTextFile(); }

        #endregion
    }
// ReSharper restore InconsistentNaming
}
