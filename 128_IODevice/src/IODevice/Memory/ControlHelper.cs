/*
 * Extension helpers that split each uint into two 16-bit halves and print uint sequences as a hex
 * dump. RebuildNode and DetachMenu take the low half, SearchServer and OrderDisk take the high
 * half, and RebuildStore prints both halves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    public static class ControlHelper
    {
        /// <summary>
        /// Mask 0xFFFF, which RebuildNode uses to keep only the low 16 bits.
        /// </summary>
        [UsedImplicitly]
        public const uint childHandler = ushort.MaxValue;

        public static ushort RebuildNode(this uint childHandler)
        {
            return (ushort) (childHandler & ControlHelper.childHandler);
        }

        public static IEnumerable<ushort> DetachMenu(this IEnumerable<uint> childHandler)
        {
            return childHandler.Select(RebuildNode);
        }

        public static ushort SearchServer(this uint childHandler)
        {
            return (ushort) (childHandler >> 16);
        }

        public static IEnumerable<ushort> OrderDisk(this IEnumerable<uint> childHandler)
        {
            return childHandler.Select(SearchServer);
        }

        public static string RebuildStore(this IEnumerable<uint> childHandler)
        {
            var builder = new StringBuilder();
            Action<int> appendAddress = address => builder.Append("@").Append(address.ToString("x3")).Append("  ");
            ushort index = 0;
            foreach (var value in childHandler)
            {
                if (index%8 == 0)
                {
                    builder.AppendLine();
                    appendAddress.Invoke(index);
                }
                builder.Append(value.RebuildNode().ToString("x4"));
                builder.Append(":");
                builder.Append(value.SearchServer().ToString("x4"));
                index++;
                if (index%8 != 0)
                {
                    builder.Append("|");
                }
            }
            return builder.ToString();
        }
    }
}
