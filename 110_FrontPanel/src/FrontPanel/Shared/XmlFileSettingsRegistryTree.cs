/*
 * Event arguments carrying the enabled enum set. ConfigResolverRegistryTree fills EnumHashSet with
 * a fresh copy on each change.
 */
using System;
using System.Collections.Generic;

namespace FrontPanel.Shared
{
    public class XmlFileSettingsRegistryTree<T> : EventArgs where T : struct
    {
        private HashSet<T> _enumHashSet;

        public XmlFileSettingsRegistryTree()
        {}

        public HashSet<T> EnumHashSet
        {
            get { return this._enumHashSet; }
            set { this._enumHashSet = value; }
        }
    }
}
