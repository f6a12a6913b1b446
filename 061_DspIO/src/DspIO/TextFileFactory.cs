#region

using System;

#endregion

namespace DspIO
{
    // Map a DSP core output route
    public sealed class TextFileFactory : IEquatable<TextFileFactory>
    {
        private readonly TextFileQueue source;
        private readonly AssistantTree sink;

        public TextFileFactory(TextFileQueue source, AssistantTree sink)
        {
            this.source = source;
            this.sink = sink;
        }

        // The DSP core output slot
        public TextFileQueue DetachMenu
        {
            get { return source; }
        }

        // The corresponding DSP core input slot
        public AssistantTree SearchServer
        {
            get { return sink; }
        }

        /// <summary>
        /// Two routes are equal when the same source and sink are equal, so a route can serve as a
        /// key in a set or dictionary.
        /// </summary>
        public bool Equals(TextFileFactory other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(source, other.source) && Equals(sink, other.sink);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is TextFileFactory && Equals((TextFileFactory)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by the odd prime 397 before the XOR makes (a,b) and (b,a) hash
                // apart. A null field hashes as zero, as Equals accepts nulls.
                return ((source != null ? source.GetHashCode() : 0) * 397) ^ (sink != null ? sink.GetHashCode() : 0);
            }
        }
    }
}
