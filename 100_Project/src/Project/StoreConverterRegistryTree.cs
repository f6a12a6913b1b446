using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Project
{
    /// <summary>
    /// When deserialising legacy objects, this class checks the stored name and maps it to the correct assembly + type.
    /// This is done because conceptually the files moved from one namespace to another.
    /// </summary>
    public sealed class StoreConverterRegistryTree : SerializationBinder
    {
        private const string imported = "PRIRORA.ProjectLib.ClientDataBehaviour";
        

        private static readonly HashSet<string> _mappings = new HashSet<string>()
        {
            "Project.ServerHelper",
            "Project.TextyFileInfo",
            "Project.BitmapDictionary",
            "Project.GroupSettings",
            "Project.ToolBarList",
            "Project.PathInfo"
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type controlType = null;
            if (_mappings.Contains(typeName))
            {
                typeName = imported;
                assemblyName = Assembly.GetExecutingAssembly().FullName;
            }

            // Get the type that was deserialized from the stream.
            controlType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

            return controlType;
        }
    }
}
