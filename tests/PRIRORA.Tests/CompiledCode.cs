using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace PRIRORA.Tests
{
    /// <summary>
    /// Reads a method's compiled code from its assembly file, for the view models that hold WPF types: Mono cannot load
    /// such a type (once it has failed, no later reflection on it works), so their scopes are read without loading it.
    /// </summary>
    internal static class CompiledCode
    {
        /// <summary>
        /// The whole number a method of the type loads just before it stores the named field or calls the named method
        /// (ldc.i4.s, ldc.i4.0 to ldc.i4.8, or ldc.i4 before stfld, call or callvirt). A nested type is named
        /// "Outer+Inner"; with no method name, the type's one method that stores or calls the member is read (a lambda).
        /// </summary>
        public static int ConstantBefore(string assemblyFile, string typeFullName, string methodName, string memberName)
        {
            using (var pe = new PEReader(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile))))
            {
                MetadataReader reader = pe.GetMetadataReader();
                TypeDefinition type = reader.TypeDefinitions.Select(reader.GetTypeDefinition)
                    .Single(t => FullName(reader, t) == typeFullName);
                var found = type.GetMethods().Select(reader.GetMethodDefinition)
                    .Where(m => (methodName == null || reader.GetString(m.Name) == methodName) && m.RelativeVirtualAddress != 0)
                    .Select(m => pe.GetMethodBody(m.RelativeVirtualAddress).GetILBytes())
                    .Select(code => new { code, at = Enumerable.Range(5, Math.Max(0, code.Length - 9)).SingleOrDefault(i => (code[i] == 0x7D || code[i] == 0x28 || code[i] == 0x6F)
                        && MemberName(reader, BitConverter.ToInt32(code, i + 1)) == memberName) })
                    .Single(c => c.at != 0);
                byte[] il = found.code;
                int at = found.at;
                return il[at - 2] == 0x1F ? (sbyte)il[at - 1]
                    : il[at - 1] >= 0x16 && il[at - 1] <= 0x1E ? il[at - 1] - 0x16 : BitConverter.ToInt32(il, at - 4);
            }
        }

        /// <summary>
        /// Where a method of the type first calls the named method (call or callvirt): its offset in the compiled code.
        /// </summary>
        public static int FirstCallAt(string assemblyFile, string typeFullName, string methodName, string memberName)
        {
            using (var pe = new PEReader(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile))))
            {
                MetadataReader reader = pe.GetMetadataReader();
                TypeDefinition type = reader.TypeDefinitions.Select(reader.GetTypeDefinition)
                    .Single(t => FullName(reader, t) == typeFullName);
                MethodDefinition method = type.GetMethods().Select(reader.GetMethodDefinition).Single(m => reader.GetString(m.Name) == methodName);
                byte[] il = pe.GetMethodBody(method.RelativeVirtualAddress).GetILBytes();
                return Enumerable.Range(0, il.Length - 4).First(i => (il[i] == 0x28 || il[i] == 0x6F)
                    && MemberName(reader, BitConverter.ToInt32(il, i + 1)) == memberName);
            }
        }

        private static string FullName(MetadataReader reader, TypeDefinition type)
        {
            return type.GetDeclaringType().IsNil ? reader.GetString(type.Namespace) + "." + reader.GetString(type.Name)
                : FullName(reader, reader.GetTypeDefinition(type.GetDeclaringType())) + "+" + reader.GetString(type.Name);
        }

        private static string MemberName(MetadataReader reader, int token)
        {
            // Operand bytes of other instructions may look like a token: its row must exist.
            var table = (TableIndex)(token >> 24);
            if ((token & 0xFFFFFF) == 0 || (table != TableIndex.Field && table != TableIndex.MethodDef && table != TableIndex.MemberRef)
                || (token & 0xFFFFFF) > reader.GetTableRowCount(table))
                return null;
            switch (table)
            {
                case TableIndex.Field:
                    return reader.GetString(reader.GetFieldDefinition(MetadataTokens.FieldDefinitionHandle(token & 0xFFFFFF)).Name);
                case TableIndex.MethodDef:
                    return reader.GetString(reader.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(token & 0xFFFFFF)).Name);
                case TableIndex.MemberRef:
                    return reader.GetString(reader.GetMemberReference(MetadataTokens.MemberReferenceHandle(token & 0xFFFFFF)).Name);
                default:
                    return null;
            }
        }
    }
}
