using System;
using System.Reflection;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The string hash (CommandProviderDirectoryManager, internal): 32-bit FNV-1a over the UTF-16
    /// code units, 0 for null and the offset basis for an empty string.
    /// </summary>
    public class StringHashTests
    {
        private static uint Hash(string value)
        {
            Type type = Type.GetType("GraphicsAssigner.CommandProviderDirectoryManager, GraphicsAssigner", true);
            MethodInfo method = type.GetMethod("DisconnectEditor", BindingFlags.Static | BindingFlags.NonPublic);
            return (uint)method.Invoke(null, new object[] { value });
        }

        [Fact]
        public void HashIsFnv1aWithNullAsZero()
        {
            Assert.Equal(0xE40C292Cu, Hash("a"));
            Assert.Equal(2166136261u, Hash(string.Empty));
            Assert.Equal(0u, Hash(null));
        }
    }
}
