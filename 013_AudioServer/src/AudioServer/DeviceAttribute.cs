/*
 * Describes one device component by name, two labels, a component type and a position, which is
 * checked against the allowed ranges on construction. A stream stack can be attached later, once,
 * through CloseBookmark and read back through ConnectDatabase, which yields null until then.
 * OrderTreeNode matches two attributes by type and position alone.
 */
using System;
using PRIRORA.NetworkTypes;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace AudioServer
{
    internal class DeviceAttribute
    {
        private readonly string label;
        private readonly string fullLabel;
        private readonly string name;
        private readonly double xpos;
        private readonly double ypos;
        private readonly double zpos;
        private readonly FormatComponentType type;
        private StreamStack query;

        public DeviceAttribute(string name, string label, string fullLabel, FormatComponentType type, double xpos = 0.0, double ypos = 0.0, double zpos = 0.0)
        {
            query = null;

            this.name = name;
            this.label = label;
            this.fullLabel = fullLabel;
            this.type = type;
            this.xpos = xpos;
            this.ypos = ypos;
            this.zpos = zpos;

            // X spans -1.0 to 1.0, while Y only spans 0.0 to 1.0; the 0.0 defaults pass both
            // checks.
            PriroraAssert.Assert(XPos >= -1.0);
            PriroraAssert.Assert(XPos <= 1.0);
            PriroraAssert.Assert(YPos >= 0.0);
            PriroraAssert.Assert(YPos <= 1.0);

            // Height may only vary when top speakers are supported; otherwise every attribute must
            // lie on the z = 0 plane.
            if (Options.Options.SupportsTopSpeakers)
            {
                PriroraAssert.Assert(ZPos >= 0.0);
                PriroraAssert.Assert(ZPos <= 1.0);
            }
            else
            {
                PriroraAssert.Assert(ZPos == 0.0);
            }
        }

        public string Label
        {
            get
            {
                return (label);
            }
        }

        public string FullLabel
        {
            get
            {
                return (fullLabel);
            }
        }

        public string Name
        {
            get
            {
                return (name);
            }
        }

        public double XPos
        {
            get
            {
                return (xpos);
            }
        }

        public double YPos
        {
            get
            {
                return (ypos);
            }
        }

        public double ZPos
        {
            get
            {
                return (zpos);
            }
        }

        public FormatComponentType ComponentType
        {
            get
            {
                return (type);
            }
        }

        public StreamStack ConnectDatabase
        {
            get
            {
                return (query);
            }
        }

        /// <summary>
        /// Attaches the stream stack once: it asserts a non-null argument and that none is attached
        /// yet, so a second call trips the assertion.
        /// </summary>
        public void CloseBookmark(StreamStack parentUri)
        {
            PriroraAssert.Assert(parentUri != null);
            PriroraAssert.Assert(query == null);
            query = parentUri;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Name, labels and the attached stream stack are ignored, so two attributes with different
        /// names but the same type at (0.5, 1.0, 0.0) return true. double.Equals treats two NaN
        /// coordinates as equal, and a null argument fails on the first property access.
        /// </summary>
        public bool OrderTreeNode(DeviceAttribute x)
        {
            if (ComponentType != x.ComponentType)
                return false;

            if (!XPos.Equals(x.XPos))
                return false;

            if (!YPos.Equals(x.YPos))
                return false;

            return ZPos.Equals(x.ZPos);
        }
    }
}
