/*
 * Records one protocol version paired with the action taken on the marked member in that version,
 * and exposes both through ISpecifiesVersionedAction. AllowMultiple lets a member carry several,
 * such as an addition and a later deprecation. The feature and deprecation attributes are
 * subclasses of it with fixed arguments.
 */
using System;
using Action = PRIRORA.WelveZo.VersionedAction;

namespace PRIRORA.WelveZo.Annotations
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Enum |
        AttributeTargets.Property |
        AttributeTargets.Field,
        AllowMultiple = true)]
    public class VersionActionAttribute : Attribute, ISpecifiesVersionedAction
    {
        private readonly Version m_version;
        private readonly Action m_action;

        public VersionActionAttribute(ushort majorVersion, ushort minorVersion, Action action)
            : this(new Version(majorVersion, minorVersion), action)
        {
        }

        public VersionActionAttribute(Version version, Action action)
        {
            m_version = version;
            m_action = action;
        }

        public Version Version
        {
            get { return m_version; }
        }

        public Action Action
        {
            get { return m_action; }
        }

        /// <summary>
        /// For new VersionActionAttribute(1, 2, VersionedAction.Deprecate) this yields "Deprecate
        /// in 1.2".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} in {1}", Action, Version);
        }

    }
}
