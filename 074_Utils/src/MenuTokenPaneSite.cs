/*
 * Abstract base whose DeepClone always throws NotSupportedException.
 */
using System;

namespace PRIRORA.UtilsLib
{
    abstract class MenuTokenPaneSite : TeltanexConverterPaneSite
    {
        public object DeepClone() => throw new NotSupportedException();
    }
}
