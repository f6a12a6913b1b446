using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using PRIRORA.TalbeVik.Platform.FileSystem;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class SerializedObjectTests
    {
        [DataContract]
        public class Scene
        {
            [DataMember] public string Name { get; set; }
        }

        [System.Serializable]
        public class Other
        {
            public string Name { get; set; }
        }

        private static MemoryStream Xml<T>(T value)
        {
            var s = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(s, value);
            s.Position = 0;
            return s;
        }

        [Fact]
        public void EntryIsReadWithTheSerializerItNames()
        {
            var xml = new SerializedObjectZipHelper.ObjectData { ObjectId = "x", ObjectType = typeof(Scene), Serializer = SerializerType.Xml };
            Assert.True(xml.Deserialize(Xml(new Scene { Name = "verse" })));
            Assert.Equal("verse", ((Scene)xml.TheObject).Name);

            var contract = new MemoryStream();
            new DataContractSerializer(typeof(Scene)).WriteObject(contract, new Scene { Name = "chorus" });
            contract.Position = 0;
            var dc = new SerializedObjectZipHelper.ObjectData { ObjectId = "d", ObjectType = typeof(Scene), Serializer = SerializerType.DataContract };
            Assert.True(dc.Deserialize(contract));
            Assert.Equal("chorus", ((Scene)dc.TheObject).Name);
        }

        [Fact]
        public void EntryHoldingAnotherTypeIsDropped()
        {
            var s = new MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, new Other { Name = "x" });
            s.Position = 0;
            var data = new SerializedObjectZipHelper.ObjectData { ObjectId = "b", ObjectType = typeof(Scene), Serializer = SerializerType.Binary };

            Assert.False(data.Deserialize(s));
            Assert.Null(data.TheObject);
        }
    }
}
