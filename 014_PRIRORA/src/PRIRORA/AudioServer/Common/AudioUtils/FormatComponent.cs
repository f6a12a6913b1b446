using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils {
    /// <summary>
    /// Represents a format component
    /// A format is made of one or more components
    /// </summary>
    public class FormatComponent {
        /// <summary>
        /// The parent format
        /// </summary>
        private Format parentFormat;

        /// <summary>
        /// Create a new format component
        /// </summary>
        /// <param name="name">Internal name, based on label. Must be unique when combined with parent format name</param>
        /// <param name="label">Internal label, exposed for advanced uses, such as core config files</param>
        /// <param name="fullLabel">Human-readable label to use for labelling buttons</param>
        /// <param name="componentType">The function of this component</param>
        /// <param name="xPos">X position relative to origin (-1 left to +1 right)</param>
        /// <param name="yPos">Y position relative to origin (0 front to 1 rear)</param>
        public FormatComponent(string name, string label, string fullLabel, FormatComponentType componentType, double xPos = 0, double yPos = 0, double zPos = 0) {
            // Stays null until a Format claims this component in its constructor.
            parentFormat = null;

            Name = name;
            Label = label;
            FullLabel = fullLabel;
            ComponentType = componentType;
            XPos = xPos;
            YPos = yPos;
            ZPos = zPos;

            // X must be in -1..1 and Y in 0..1, matching the documented position ranges.
            PriroraAssert.Assert(XPos >= -1);
            PriroraAssert.Assert(XPos <= 1);
            PriroraAssert.Assert(YPos >= 0);
            PriroraAssert.Assert(YPos <= 1);
            // Height is allowed only when top speakers are supported; otherwise every component
            // must lie at ZPos 0.
            if (Options.Options.SupportsTopSpeakers)
            {
                PriroraAssert.Assert(ZPos >= 0);
                PriroraAssert.Assert(ZPos <= 1);
            }
            else
            {
                PriroraAssert.Assert(ZPos == 0);
            }
        }

        /// <summary>
        /// Short label for this component, suitable for display on GUI screens
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Full length 'internal' label for this component, used for producing bus names, configuration keys and so on
        /// </summary>
        public string FullLabel { get; }

        /// <summary>
        /// Unique name to identify this, used by protocol buffers and core configuration keys.
        /// This should be unique within the parent Format
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// X position relative to horizontal origin
        /// -1 left to 1 right
        /// </summary>
        public double XPos { get; }

        /// <summary>
        /// Y position relative to vertical origin
        /// 0 front to 1 rear
        /// </summary>
        public double YPos { get; }

        /// <summary>
        /// Z position relative to origin
        /// 0 to 1
        /// </summary>
        public double ZPos { get; }

        /// <summary>
        /// Get the type of this component
        /// </summary>
        public FormatComponentType ComponentType { get; }

        /// <summary>
        /// Get the parent format, if any
        /// </summary>
        public Format ParentFormat { get { return parentFormat; } }

        /// <summary>
        /// Set the parent format. Can only be set once
        /// </summary>
        /// <param name="parentFormat"></param>
        public void SetParentFormat(Format parentFormat) {
            // Parent may be set once, to a non-null format.
            PriroraAssert.Assert(parentFormat != null);
            PriroraAssert.Assert(this.parentFormat == null);
            this.parentFormat = parentFormat;
        }

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Determines whether this FormatComponent is positionally equivalent to another.
        /// At the moment, this means the XPos, YPos, ZPos and ComponentType are the same.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsPositionallyEquivalentTo(FormatComponent other) {
            // Uses exact double equality, so positions that differ by rounding are not equivalent.
            // Names and labels are ignored.
            return ComponentType == other.ComponentType && XPos.Equals(other.XPos) && YPos.Equals(other.YPos) && ZPos.Equals(other.ZPos);
        }
    }
}
