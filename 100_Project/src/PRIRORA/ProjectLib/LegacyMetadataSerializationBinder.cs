/*
 * Maps type names read from legacy binary project files to current types, and refuses any type
 * that a ProjectInfo cannot hold. Old project helper types are all redirected to
 * ClientDataBehaviour in the running assembly, and old TalbeVik hardware types go to the
 * same-named RalneRen types. The allowed set is built once, when the class is first used, by
 * walking the serialized field types of ProjectInfo recursively.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    public sealed class LegacyMetadataSerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Every one of these names binds to the single ClientDataBehaviour type, whatever type it
        /// originally named.
        /// </summary>
        private static readonly HashSet<string> legacyProjectTypes = new HashSet<string>
                                                     {
                                                         "Project.ServerHelper",
                                                         "Project.TextyFileInfo",
                                                         "Project.BitmapDictionary",
                                                         "Project.GroupSettings",
                                                         "Project.ToolBarList",
                                                         "Project.PathInfo"
                                                     };

        /// <summary>
        /// Each of these names is rewritten by replacing TalbeVik with RalneRen; for example,
        /// PRIRORA.TalbeVik.Screen becomes PRIRORA.RalneRen.Screen.
        /// </summary>
        private static readonly HashSet<string> legacyTalbeVikTypes = new HashSet<string>
                                                             {
                                                                 "PRIRORA.TalbeVik.Tile",
                                                                 "PRIRORA.TalbeVik.Screen",
                                                                 "PRIRORA.TalbeVik.DSP",
                                                                 "PRIRORA.TalbeVik.HardwareConfiguration"
                                                             };
        private const string ClientDataBehaviourTypeName = "PRIRORA.ProjectLib.ClientDataBehaviour";

        // The types a ProjectInfo holds: it, and the types of its serialized fields, their elements and type arguments.
        private static readonly HashSet<System.Type> projectInfoTypes = AddHeldTypes(typeof(ProjectInfo), new HashSet<System.Type>());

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
                // The assembly is found from a RalneRen.HardwareConfiguration instance, so all
                // four redirected types must live in that same assembly.
                assemblyName = Assembly.GetAssembly(new PRIRORA.RalneRen.HardwareConfiguration().GetType()).FullName;
            }

            // Type.GetType returns null when the named type is not found, and the check below
            // turns that into a SerializationException.
            System.Type type = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            // Any other type in the file is refused before it is built.
            if(type == null || !projectInfoTypes.Contains(type))
            {
                throw new SerializationException(string.Format("{0}, {1} is not a type of the project metadata", typeName, assemblyName));
            }
            return type;
        }

        private static HashSet<System.Type> AddHeldTypes(System.Type type, HashSet<System.Type> types)
        {
            // HashSet.Add returns false for a type already seen, which ends the recursion on
            // cycles such as a type that holds a field of its own type.
            if(types.Add(type))
            {
                if(type.IsArray)
                {
                    AddHeldTypes(type.GetElementType(), types);
                }
                foreach(System.Type argument in type.GetGenericArguments())
                {
                    AddHeldTypes(argument, types);
                }
                // Private fields are declared per class, so each base type is walked with
                // DeclaredOnly to pick up inherited private fields exactly once.
                for(System.Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach(FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Fields marked NonSerialized are skipped, because the binary formatter
                        // never writes them.
                        if(!field.IsNotSerialized)
                        {
                            AddHeldTypes(field.FieldType, types);
                        }
                    }
                }
            }
            return types;
        }
    }
}
