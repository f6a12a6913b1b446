/*
 * Thrown when USB Blaster cables can't be read or none is free.
 */
using System;
using System.IO;

namespace PRIRORA.AudioEngineLib.UsbBlaster
{
    [Serializable]
    internal sealed class CableException : IOException
    {
        public CableException(string message) : base(message)
        {
            
        }
    }
}
