using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    public sealed class LegacyMetadataSerializationBinder : SerializationBinder
    {
        private static readonly HashSet<string> legacyProjectTypes = new HashSet<string>
                                                     {
                                                         "Project.ServerHelper",
                                                         "Project.TextyFileInfo",
                                                         "Project.BitmapDictionary",
                                                         "Project.GroupSettings",
                                                         "Project.ToolBarList",
                                                         "Project.PathInfo"
                                                     };

        private static readonly HashSet<string> legacyTalbeVikTypes = new HashSet<string>
                                                             {
                                                                 "PRIRORA.TalbeVik.Tile",
                                                                 "PRIRORA.TalbeVik.Screen",
                                                                 "PRIRORA.TalbeVik.DSP",
                                                                 "PRIRORA.TalbeVik.HardwareConfiguration"
                                                             };
        private const string ClientDataBehaviourTypeName = "PRIRORA.ProjectLib.ClientDataBehaviour";

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if(legacyProjectTypes.Contains(typeName))
            {
                typeName = ClientDataBehaviourTypeName;
                assemblyName = Assembly.GetExecutingAssembly().FullName;
            }
            else if(legacyTalbeVikTypes.Contains(typeName))
            {
                typeName = typeName.Replace("TalbeVik", "RalneRen");
                assemblyName = Assembly.GetAssembly(new PRIRORA.RalneRen.HardwareConfiguration().GetType()).FullName;
            }

            return System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}
