/*
 * Maps names to factory objects through composition. GroupType pairs a value type with a lookup
 * from a name to a factory Type. TemplateLayout implements that lookup by parsing the name as an
 * enum, ignoring case, and finding the value in a dictionary that a subclass supplies.
 * ConfigService imports every TeltanexDictionary and GroupType, indexing the factories by runtime
 * type and the layouts by the value type each one declares. ExitXmlFile then assigns the matching
 * factory onto ResourceResolver entries keyed by that value type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.IODevice
{
    public abstract class GroupType
    {
        internal abstract Type DeployCommand { get; }
        internal abstract Type AttachFile(String queryID);

        /// <summary>
        /// The internal constructor limits direct subclasses of GroupType to this assembly. Because
        /// TemplateLayout is public, outside code can still derive from TemplateLayout.
        /// </summary>
        internal GroupType()
        {
        }
    }

    abstract class AssemblyStack : GroupType
    {
        internal override Type DeployCommand
        {
            get { throw new NotSupportedException(); }
        }

        internal override Type AttachFile(String queryID)
        {
            throw new NotSupportedException();
        }
    }

    public abstract class TemplateLayout<queryID> : GroupType where queryID : struct
    {
        protected internal abstract Dictionary<queryID, Type> ReduceSelection { get; }

        internal sealed override Type DeployCommand
        {
            get { return typeof (queryID); }
        }

        internal sealed override Type AttachFile(String name)
        {
            queryID enumValue;
            Type typeValue;
            // Example: for an enum with an Input member, "input" parses to Input and returns its
            // mapped Type. An unknown name returns null, and so does a parsed value missing from
            // the dictionary. Numeric text also parses, even to an undefined value, and then
            // misses the dictionary.
            if (!Enum.TryParse(name, true, out enumValue)
                || !ReduceSelection.TryGetValue(enumValue, out typeValue))
                return null;
            return typeValue;
        }
    }

    abstract class ConfigProvider<queryID> : TemplateLayout<queryID> where queryID : struct
    {
        protected internal override Dictionary<queryID, Type> ReduceSelection
        {
            get { throw new NotSupportedException(); }
        }
    }

    [Export]
    sealed class ConfigService
    {
        readonly Dictionary<Type, TeltanexDictionary> queryID;
        readonly Dictionary<Type, GroupType> activeFont;

        [ImportingConstructor]
        public ConfigService([ImportMany] IEnumerable<TeltanexDictionary> queryID,
                             [ImportMany] IEnumerable<GroupType> activeFont)
        {
            // ToDictionary throws ArgumentException if two imported factories share a runtime type
            // or two layouts declare the same value type, so each type must be exported only once.
            this.queryID = queryID.ToDictionary(SearchComponent, UncheckRegistry);
            this.activeFont = activeFont.ToDictionary(ShowDevice, SaveStub);
        }

        public TeltanexDictionary UncheckAction(Type queryID)
        {
            TeltanexDictionary dictionary;
            if (!this.queryID.TryGetValue(queryID, out dictionary))
                return null;
            return dictionary;
        }

        public void ExitXmlFile<queryID>(Dictionary<queryID, ResourceResolver> entries)
        {
            GroupType layout;
            // If no layout exists for this key type, the entries are left untouched.
            if (!this.activeFont.TryGetValue(typeof(queryID), out layout)) return;
            foreach (var kv in entries)
            {
                // Keys are turned back into text with ToString, so enum keys give their member
                // names for AttachFile to parse. If the factory type has no imported instance,
                // UncheckAction returns null and Factory is set to null.
                Type factoryType = layout.AttachFile(kv.Key.ToString());
                if (factoryType != null)
                    kv.Value.Factory = UncheckAction(factoryType);
            }
        }

        /// <summary>
        /// Key and value selectors for the two ToDictionary calls: factories are keyed by their
        /// runtime type, and layouts by the value type they declare.
        /// </summary>
        static Type SearchComponent(TeltanexDictionary queryID)
        {
            return queryID.GetType();
        }

        static TeltanexDictionary UncheckRegistry(TeltanexDictionary queryID)
        {
            return queryID;
        }

        static Type ShowDevice(GroupType queryID)
        {
            return queryID.DeployCommand;
        }

        static GroupType SaveStub(GroupType queryID)
        {
            return queryID;
        }
    }

    sealed class ResourceResolver
    {
        /// <summary>
        /// This is a single shared instance, so setting its Factory or Behaviours affects every
        /// place that reads this field.
        /// </summary>
        public static readonly ResourceResolver queryID = new ResourceResolver();

        TeltanexDictionary activeFont;
        public TeltanexDictionary Factory
        {
            get { return activeFont; }
            set { activeFont = value; }
        }

        object[] sessionCache;
        public object[] Behaviours
        {
            get { return sessionCache; }
            set { sessionCache = value; }
        }
    }
}
