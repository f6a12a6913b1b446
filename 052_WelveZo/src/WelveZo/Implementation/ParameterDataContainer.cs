/*
 * Gathers the bodies of one multipart message into fixed slots by part index. A slot is filled
 * only once: an out-of-range index or a later body for a filled slot is ignored. IsComplete turns
 * true once every slot holds a body, and at once if there are zero slots.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
    internal class ParameterDataContainer
    {
        private readonly uint _id;
        private readonly IEnumerable<byte>[] _bodies;

        internal ParameterDataContainer(uint id, uint numberOfBodies)
        {
            _id = id;
            _bodies = new IEnumerable<byte>[numberOfBodies];
        }

        internal uint MultiPartId => _id;
        internal IEnumerable<byte>[] Bodies => _bodies;

        internal bool IsComplete
        {
            get { return Bodies.All(p => p != null); }
        }

        internal void AddBody(uint bodyIndex, IEnumerable<byte> bytes)
        {
            if (bodyIndex >= (uint)Bodies.Length)
            {
                return;
            }

            var currentBody = Bodies[bodyIndex];
            if (currentBody == null)
            {
                Bodies[bodyIndex] = bytes;
            }
        }
    }
}
