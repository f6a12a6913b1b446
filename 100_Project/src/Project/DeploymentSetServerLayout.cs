/*
 * Turns ProjectItemMemento objects into bytes and back through a supplied protobuf-net
 * RuntimeTypeModel, and reports Protobuf as its scheme. During construction it gathers every
 * assembly that holds a type known to the model. It then switches on enum passthrough for each
 * enum type in those assemblies, so enum values are handled as their numeric value without being
 * checked against defined members.
 */
using System;
using System.IO;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using ProtoBuf.Meta;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    public class DeploymentSetServerLayout : IMementoSerializer
    {
        private readonly RuntimeTypeModel model;

        public DeploymentSetServerLayout(RuntimeTypeModel nextPropStore)
        {
            this.model = nextPropStore;
            // This must follow the model assignment because it reads model.GetTypes().
            EnableEnumPassthru();
        }

        public byte[] Serialize(ProjectItemMemento memento)
        {
            byte[] newBuffer;
            using (MemoryStream  ms = new MemoryStream())
            {
                model.Serialize(ms, memento);
                // ToArray copies only the bytes written, and it runs before the stream is
                // disposed.
                newBuffer = ms.ToArray();
            }

            return newBuffer;
        }

        public ProjectItemMemento Deserialize(byte[] data)
        {
            using (MemoryStream  ms = new MemoryStream( data ))
            {
                // Passing null as the existing instance makes the model build a new memento from
                // the bytes.
                return (ProjectItemMemento)model.Deserialize(ms, null, typeof(ProjectItemMemento));
            }

        }

        MementoSerializationScheme IMementoSerializer.Scheme
        {
            get { return MementoSerializationScheme.Protobuf; }
        }

        private void EnableEnumPassthru()
        {
            // The set keeps each assembly once, even when the model holds many types from the same
            // assembly.
            System.Collections.Generic.HashSet<System.Reflection.Assembly> assemblies = new System.Collections.Generic.HashSet<System.Reflection.Assembly>();
            var typeEnumerator = model.GetTypes().GetEnumerator();
            while (typeEnumerator.MoveNext())
            {
                var typeInfo = (MetaType)typeEnumerator.Current;
                if (!assemblies.Contains(typeInfo.Type.Assembly))
                {
                    assemblies.Add(typeInfo.Type.Assembly);
                }
            }

            foreach (var asm in assemblies)
            {
                var types = asm.GetTypes();
                foreach (var type in types)
                {
                    if (!type.IsEnum)
                        continue;

                    // EnumPassthru is set only when the model returns a meta type for the enum.
                    var itemType = model[type];
                    if (itemType != null) itemType.EnumPassthru = true;
                }
            }

        }

        public override string ToString()
        {
            // Lists the scheme followed by the model's types as formatted by
            // ToolboxOptionsServerLayout.SearchPartition.
            return $"{((IMementoSerializer)this).Scheme} types: {ToolboxOptionsServerLayout.SearchPartition(model.GetTypes())}";
        }
    }
}
