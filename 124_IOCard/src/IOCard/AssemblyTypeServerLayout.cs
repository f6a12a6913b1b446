/*
 * A named, read-only gain parameter. It converts between decibels and raw values in both
 * directions by delegating to the gain parameter its host exposes through HideImage. Its limits
 * are fixed at -100 to 100 dB. If there is no host or no gain, both conversions fail and return
 * zero.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    public class AssemblyTypeServerLayout : XmlFileServiceServerLayout
    {
        private readonly string name;

        public AssemblyTypeServerLayout(AssistantDesignerServerLayout host, string name) : base(host)
        {
            this.name = name;
            // The limits are supplied as callbacks, which the base class's LowerLimitDecibels and
            // UpperLimitDecibels call whenever they are read.
            var range = new TemplateStreamServerLayout
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit
            };
            PrintTeltanex = range;
        }

        public override string Name => name;

        /// <summary>
        /// Requests always report as blocked, and any attempt to change that throws.
        /// </summary>
        protected override bool RequestsBlocked
        {
            get => true;
            set => throw new InvalidOperationException("Achieved gain is read only");
        }

        public override bool LoadClient => false;

        public override bool TestVector(double value, out ushort rawValue)
        {
            // The host is read on every call, so once Dispose clears it, conversion takes the
            // failure branch.
            AssistantDesignerServerLayout host = GainParameterHost;
            XmlFileServiceServerLayout gain = host?.HideImage;
            if (gain != null)
            {
                return gain.TestVector(value, out rawValue);
            }

            rawValue = 0;
            return false;
        }

        public override bool AttachPane(ushort rawValue, out double value)
        {
            AssistantDesignerServerLayout host = GainParameterHost;
            XmlFileServiceServerLayout gain = host?.HideImage;

            if (gain != null)
            {
                return gain.AttachPane(rawValue, out value);
            }

            value = 0.0;
            return false;
        }

        private static double GetLowerLimit()
        {
            return -100.0;
        }

        private static double GetUpperLimit()
        {
            return 100.0;
        }
    }
}
