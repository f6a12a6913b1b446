/*
 * Two immutable generic pairs, each holding two values set once in the constructor and exposed
 * through getters, with value equality over both values. CommandManager pairs a device name with a
 * device ID. ConnectionStack pairs an ID with a codec, and TemplateLoader uses it as the
 * intermediate element when it builds its parameter-to-codec dictionary. Equals and GetHashCode
 * agree with each other, so instances work as dictionary keys or set members.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Groups a device name and a device ID.
    /// </summary>
    internal sealed class CommandManager<T0, T1>
    {

        #region Fields

        /// <summary>
        /// Hidden from the debugger so only the deviceName property is shown; readonly keeps the
        /// pair unchanged after construction, which keeps its hash code stable.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 deviceNameValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 deviceIdValue;

        #endregion

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [DebuggerHidden]
        public CommandManager(T0 deviceName, T1 deviceId)
        {
            // Values are stored as given with no null check; a null name or ID is allowed and is
            // handled by ToString, Equals and GetHashCode.
            this.deviceNameValue = deviceName;
            this.deviceIdValue = deviceId;
        }


        /// <summary>
        /// Gets the device name.
        /// </summary>
        public T0 deviceName
        {
            get { return deviceNameValue; }
        }


        /// <summary>
        /// Gets the device ID.
        /// </summary>
        public T1 deviceId
        {
            get { return deviceIdValue; }
        }


        /// <exclude/>
        [DebuggerHidden]
        public override string ToString()
        {
            // For the pair ("disk", 3) this builds "{ deviceName = disk, deviceId = 3 }"; a null
            // value appends nothing, giving "{ deviceName = , deviceId = 3 }".
            var builder = new System.Text.StringBuilder();
            builder.Append("{ ");
            builder.Append("deviceName = ");
            builder.Append(deviceNameValue);
            builder.Append(", ");
            builder.Append("deviceId = ");
            builder.Append(deviceIdValue);
            builder.Append(" }");
            return builder.ToString();
        }


        /// <exclude/>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for any other type, so a CommandManager with different type
            // arguments, or a ConnectionStack holding the same values, compares unequal; the
            // default comparers treat two null values as equal.
            var other = value as CommandManager<T0, T1>;
            return other != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceNameValue, other.deviceNameValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(deviceIdValue, other.deviceIdValue);
        }


        /// <exclude/>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starting from a fixed seed, each element hash h is folded in as hash = -1521134295 *
            // hash + h; overflow wraps in the default unchecked context, and since the same
            // comparers as Equals are used, equal pairs always get equal hashes.
            int hash = 1883045361;
            hash = (-1521134295) * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceNameValue);
            hash = (-1521134295) * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(deviceIdValue);
            return hash;
        }
    }

    /// <summary>
    /// Keeps a parameter ID and a byte order encoder together.
    /// </summary>
    internal sealed class ConnectionStack<T0, T1>
    {

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 idValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wordStreamValue;

        #endregion

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [DebuggerHidden]
        public ConnectionStack(T0 id, T1 wordStream)
        {
            this.idValue = id;
            this.wordStreamValue = wordStream;
        }


        /// <summary>
        /// Gets the parameter ID.
        /// </summary>
        public T0 id
        {
            get { return idValue; }
        }


        /// <summary>
        /// Gets the byte order encoder.
        /// </summary>
        public T1 wordStream
        {
            get { return wordStreamValue; }
        }


        /// <exclude/>
        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("{ ");
            builder.Append("id = ");
            builder.Append(idValue);
            builder.Append(", ");
            builder.Append("wordStream = ");
            builder.Append(wordStreamValue);
            builder.Append(" }");
            return builder.ToString();
        }


        /// <exclude/>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as ConnectionStack<T0, T1>;
            return other != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(idValue, other.idValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wordStreamValue, other.wordStreamValue);
        }


        /// <exclude/>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Uses a different seed than CommandManager but the same mixing steps, so the two pair
            // types hash identical contents differently.
            int hash = (-283858870);
            hash = (-1521134295) * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(idValue);
            hash = (-1521134295) * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wordStreamValue);
            return hash;
        }
    }

}
