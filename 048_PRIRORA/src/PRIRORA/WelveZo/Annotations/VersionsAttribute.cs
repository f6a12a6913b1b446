/*
 * Holds a list of versions for any target, and copies the array both on construction and on each
 * read, so callers cannot change the stored list.
 */
using System;

namespace PRIRORA.WelveZo.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public class VersionsAttribute : Attribute
    {
        private readonly Version[] m_versions;

        public VersionsAttribute(params Version[] versions)
        {
            m_versions = (Version[]) versions.Clone();
        }

        public Version[] Versions
        {
            get { return (Version[]) m_versions.Clone(); }
        }

    }
}
