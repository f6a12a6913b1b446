/*
 * Serializes ProjectItemMemento objects to and from byte arrays with a protobuf-net
 * RuntimeTypeModel supplied by the caller. The constructor visits every assembly that holds a type
 * registered in the model. For each enum type there that the model returns a MetaType for, it
 * turns on enum passthrough. Serialize and Deserialize then share that model through in-memory
 * streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class ProtoBufSerializer : IMementoSerializer
    {
        #region Private Members

        private readonly RuntimeTypeModel model;

        #endregion

        #region Public Methods

        public ProtoBufSerializer(RuntimeTypeModel model)
        {
            //For each assembly holding a type of the model, enable Enum passthrough
            var typeAssemblies = new HashSet<Assembly>();
            // The HashSet keeps each defining assembly once, so an assembly holding many model
            // types is scanned only once below.
            foreach (var type in model.GetTypes().Cast<MetaType>())
            {
                if (!typeAssemblies.Contains(type.Type.Assembly))
                    typeAssemblies.Add(type.Type.Assembly);
            }

            foreach (var assembly in typeAssemblies)
            {
                // Every type in the assembly is examined, including enums not used by any model
                // type.
                foreach (var type in assembly.GetTypes())
                {
                    if (type.IsEnum)
                    {
                        //Lets Enum values that this build doesn't know pass through instead of failing
                        var metaType = model[type];
                        if (metaType != null)
                        {
                            metaType.EnumPassthru = true;
                        }
                    }
                }
            }
            this.model = model;
        }

        #endregion

        #region IMementoSerializer Members

        public byte[] Serialize(ProjectItemMemento memento)
        {
            byte[] mementoSerialized;
            using (var stream = new MemoryStream())
            {
                model.Serialize(stream, memento);
                // ToArray copies the written bytes out before the stream is disposed.
                mementoSerialized = stream.ToArray();
            }

            return mementoSerialized;
        }

        public ProjectItemMemento Deserialize(byte[] data)
        {
            ProjectItemMemento memento;
            using (var stream = new MemoryStream(data))
            {
                // Passing null as the existing value makes the model build a fresh
                // ProjectItemMemento from the stream.
                memento = (ProjectItemMemento)model.Deserialize(stream, null, typeof(ProjectItemMemento));
            }

            return memento;
        }

        MementoSerializationScheme IMementoSerializer.Scheme => MementoSerializationScheme.ProtocolBuffers;

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Scheme is implemented explicitly, so it is reached through a cast to the interface.
            return string.Format(@"{0} types: {1}", ((IMementoSerializer)this).Scheme, model.GetTypes().Cast<Type>().AsString(false, true, " ", null, null));
        }
        #endregion
    }
}
