using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;
using Xunit;

namespace PRIRORA.Tests.WelveZoImplementation
{
    public class WordStreamTests
    {
        private static object Call(string typeName, string methodName, params object[] args)
        {
            var type = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation." + typeName, true);
            var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static IEnumerator<byte> Bytes(params byte[] bytes)
        {
            return ((IEnumerable<byte>)bytes).GetEnumerator();
        }

        [Fact]
        public void ByteWordConversion_ReadsBigEndianWordsAndWritesThemBack()
        {
            var words = (uint[])Call("ByteWordConversion", "ReadWords", Bytes(0x01, 0x02, 0x03, 0x04, 0xAA, 0xBB, 0xCC, 0xDD), 2u);
            Assert.Equal(new uint[] { 0x01020304u, 0xAABBCCDDu }, words);

            var bytes = ((IEnumerable<byte>)Call("ByteWordConversion", "ToBytes", (IEnumerable<uint>)words)).ToArray();
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0xAA, 0xBB, 0xCC, 0xDD }, bytes);
        }

        [Fact]
        public void ByteWordConversion_TooFewBytesForAWordThrows()
        {
            Assert.Throws<ArgumentException>(() => Call("ByteWordConversion", "ReadWord", Bytes(0x01, 0x02, 0x03)));
        }

        [Fact]
        public void ParameterIdConversion_ReadsAndWritesTheIdAsOneWord()
        {
            var id = Enum.GetValues(typeof(ParameterId)).Cast<ParameterId>().Last();
            var word = (uint)id;
            var read = (ParameterId)Call("ParameterIdConversion", "ReadParameterId",
                Bytes((byte)(word >> 24), (byte)(word >> 16), (byte)(word >> 8), (byte)word));
            Assert.Equal(id, read);

            var words = ((IEnumerable<uint>)Call("ParameterIdConversion", "ToWords", id)).ToArray();
            Assert.Equal(new[] { word }, words);
        }

        [Fact]
        public void UInt32Words_DecodeTakesExactlyOneWord()
        {
            var words = ((IEnumerable<uint>)new uint[] { 7u, 8u }).GetEnumerator();
            var type = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.Streaming.UInt32Words", true);
            var decoded = (uint)type.GetMethod("Decode").Invoke(null, new object[] { words });

            Assert.Equal(7u, decoded);
            Assert.True(words.MoveNext());
            Assert.Equal(8u, words.Current);
        }

        [Fact]
        public void ByteStream_StopsAtItsDeclaredLength()
        {
            var stream = new ByteStream(new byte[] { 1, 2, 3, 4, 5 }, 3);
            var read = new List<byte>();
            while (stream.MoveNext())
            {
                read.Add(stream.Current);
            }

            Assert.Equal(new byte[] { 1, 2, 3 }, read);
            Assert.True(stream.ReachedEnd);
            Assert.Equal(3u, stream.Position);
        }

        [Fact]
        public void ByteStream_CopyResumesAtThePositionAndMergeTakesOnlyUnreadBytes()
        {
            var first = new ByteStream(new byte[] { 1, 2, 3 }, 3);
            first.MoveNext();
            var copy = new ByteStream(first);
            Assert.Equal(1u, copy.Position);
            Assert.True(copy.MoveNext());
            Assert.Equal(2, copy.Current);

            var merged = new ByteStream(new[] { first, new ByteStream(new byte[] { 9 }, 1) });
            var read = new List<byte>();
            while (merged.MoveNext())
            {
                read.Add(merged.Current);
            }
            Assert.Equal(new byte[] { 2, 3, 9 }, read);
        }

        [Fact]
        public void ByteStream_DisposedStreamRefusesToRead()
        {
            var stream = new ByteStream(new byte[] { 1 }, 1);
            stream.Dispose();
            Assert.Throws<ObjectDisposedException>(() => stream.MoveNext());
        }
            // A header provider of two header words (0xA0, then the body's word count), built at run
        // time since the interface is internal to the part.
        private static object NewHeader()
        {
            var iface = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.FunctionHelper", true);
            var name = new AssemblyName("WordStreamTests.Header");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }),
                new object[] { iface.Assembly.GetName().Name }));
            var type = assembly.DefineDynamicModule(name.Name).DefineType("Header", TypeAttributes.Public, typeof(HeaderBase), new[] { iface });
            foreach (var m in iface.GetMethods())
            {
                var target = typeof(HeaderBase).GetMethod(m.Name == "get_ViewMenuItemAndPublishAssistant" ? "Count" : "Words");
                var parameters = m.GetParameters().Select(p => p.ParameterType).ToArray();
                var impl = type.DefineMethod(m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, m.ReturnType, parameters);
                var il = impl.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                if (parameters.Length == 1)
                {
                    il.Emit(OpCodes.Ldarg_1);
                }
                il.Emit(OpCodes.Call, target);
                il.Emit(OpCodes.Ret);
                type.DefineMethodOverride(impl, m);
            }
            return Activator.CreateInstance(type.CreateType());
        }

        public class HeaderBase
        {
            public virtual uint Count() { return 2; }
            public virtual IEnumerable<uint> Words(IEnumerable<uint> body) { return new uint[] { 0xA0u, (uint)body.Count() }; }
        }

        [Fact]
        public void MessageFragmenter_SplitsSegmentsBelowTheLimitEachUnderTheHeader()
        {
            var type = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.MessageFragmenter", true);
            var fragmenter = Activator.CreateInstance(type, NewHeader(), new[] { new uint[] { 1u }, new uint[] { 2u, 3u } });
            var next = type.GetMethod("NextFragment");

            // Header (8 bytes) + first segment (4) = 12 < 16; the second segment would reach 20.
            var first = (byte[])next.Invoke(fragmenter, new object[] { 16u });
            Assert.Equal(new byte[] { 0, 0, 0, 0xA0, 0, 0, 0, 1, 0, 0, 0, 1 }, first);
            var second = (byte[])next.Invoke(fragmenter, new object[] { 20u });
            Assert.Equal(new byte[] { 0, 0, 0, 0xA0, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0, 3 }, second);
            Assert.False((bool)type.GetProperty("HasMoreSegments").GetValue(fragmenter));
        }

        [Fact]
        public void MessageFragmenter_ASegmentThatCannotFitGivesNull()
        {
            var type = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.MessageFragmenter", true);
            var fragmenter = Activator.CreateInstance(type, NewHeader(), new[] { new uint[] { 1u, 2u } });

            Assert.Null(type.GetMethod("NextFragment").Invoke(fragmenter, new object[] { 16u }));
            Assert.True((bool)type.GetProperty("HasMoreSegments").GetValue(fragmenter));
        }

        private static MessagingPartProfile Profile(uint multiPartTotal, uint multiPartIndex)
        {
            var headerType = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.MessageHeader", true);
            var header = Activator.CreateInstance(headerType, BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { ProtocolVersions.VersionOneDotFour, ProtocolVersions.VersionOne, 5u, multiPartTotal, multiPartIndex, 4u, false }, null);
            return (MessagingPartProfile)Activator.CreateInstance(typeof(MessagingPartProfile), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { header }, null);
        }

        [Fact]
        public void MessagingPartProfile_TellsASinglePartFromTheFinalPartOfAMultiPartMessage()
        {
            var single = Profile(0u, 0u);
            Assert.False(single.IsFromMultiPart);
            Assert.False(single.IsFinalPart);

            var middle = Profile(3u, 1u);
            Assert.True(middle.IsFromMultiPart);
            Assert.False(middle.IsFinalPart);
            Assert.Equal(5u, middle.MultiPartId);

            Assert.True(Profile(3u, 2u).IsFinalPart);
        }

        [Fact]
        public void UnsupportedMessageComposer_RefusesEveryMessage()
        {
            var baseType = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.UnsupportedMessageComposer", true);
            var name = new AssemblyName("WordStreamTests.Composer");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }),
                new object[] { baseType.Assembly.GetName().Name }));
            var type = assembly.DefineDynamicModule(name.Name).DefineType("Composer", TypeAttributes.Public, baseType);
            // The base holds no state, so its constructor (internal to the part) need not run.
            var composer = (IComposesMessages)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type.CreateType());

            Assert.Throws<NotSupportedException>(() => composer.ComposeMessages<PRIRORA.WelveZo.Implementation.Operations.EchoOperation>(null, "echo"));
            Assert.Throws<NotSupportedException>(() => composer.ComposeMessages(new PRIRORA.WelveZo.Implementation.Operations.EchoOperation(), null, "echo"));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // The runtime lets a dynamic assembly that carries this attribute reach another assembly's
    // internal types (here, to implement the part's internal header-provider interface).
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        public string AssemblyName { get; }
    }
}
