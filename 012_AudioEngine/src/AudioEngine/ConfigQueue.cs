namespace AudioEngine
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    /// <summary>
    /// Writes data (messages, commands, etc) to a memory byte array.
    /// </summary>
    public class ConfigQueue
    {
        #region const
        /// <summary>
        /// The initial size of the data byte array.
        /// </summary>
        private const int DefaultSize = 128;
        #endregion const

        #region fields
        #region readonly
        /// <summary>
        /// Internal storage for the command data.
        /// </summary>
        private readonly byte[] data;

        /// <summary>
        /// The writer.
        /// </summary>
        private readonly BinaryWriter writer;
        #endregion readonly

        #region non-const, non-readonly
        /// <summary>
        /// The command number.
        /// </summary>
        private int commandNum;
        #endregion non-const, non-readonly
        #endregion fields

        #region ctor
        /// <summary>
        /// Prevents a default instance of the ConfigQueue class from being created.
        /// </summary>
        /// <param name="size">Initial size of data array.</param>
        private ConfigQueue(int size)
        {
            // The array has a fixed size, and the MemoryStream over it cannot grow. Writing past
            // size throws NotSupportedException instead of resizing.
            data = new byte[size];
            writer = new BinaryWriter(new MemoryStream(data));
        }
        #endregion ctor

        #region methods
        /// <summary>
        /// Returns a new ConfigQueue instance.
        /// </summary>
        /// <param name="command">The command number.</param>
        /// <param name="size">The initial data array size.</param>
        /// <returns>
        /// New ConfigQueue instance with no data.
        /// </returns>
        public static ConfigQueue UnregisterEditor(int command, int size = 128)
        {
            ConfigQueue queue = new ConfigQueue(size);

            // The command number is set here once. Its setter is private, so it cannot change
            // after creation.
            queue.CommandNum = command;

            return queue;
        }

        /// <summary>
        /// Used to write a bool value to the data array.
        /// </summary>
        /// <param name="value">Bool value to be written.</param>
        public void QuoteOptions(bool value)
        {
            // BinaryWriter writes a bool as one byte, 0 or 1.
            writer.Write(value);
        }

        /// <summary>
        /// Used to write a bool array to the data array.
        /// </summary>
        /// <param name="values">Byte array to be written.</param>
        /// <remarks>Calling this assumes that the DSP is using the same size bool array.</remarks>
        public void NavigateSolution(bool[] values)
        {
            foreach (bool v in values)
            {
                QuoteOptions(v);
            }
        }

        /// <summary>
        /// Used to write a byte value to the data array.
        /// </summary>
        /// <param name="value">Byte value to be written.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "byte", Justification = "BYTE is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void SplitStore(byte value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Used to write an int value to the data array.
        /// </summary>
        /// <param name="value">Int value to be written.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void DisconnectDialog(int value)
        {
            // Numbers are written little-endian by BinaryWriter. For example, the int 5 becomes 05
            // 00 00 00.
            writer.Write(value);
        }

        /// <summary>
        /// Used to write an int array to the data array.
        /// </summary>
        /// <param name="values">Int array to be written.</param>
        /// <remarks>Calling this assumes that the DSP is using the same size int array.</remarks>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void SortForm(int[] values)
        {
            foreach (int v in values)
            {
                DisconnectDialog(v);
            }
        }

        /// <summary>
        /// Used to write an unsigned short value to the data array.
        /// </summary>
        /// <param name="value">Ushort value to be written.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ushort", Justification = "USHORT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void LoadWindow(ushort value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Used to write an unsigned short array to the data array.
        /// </summary>
        /// <param name="values">Ushort array to be written.</param>
        /// <remarks>Calling this assumes that the DSP is using the same size ushort array.</remarks>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ushort", Justification = "USHORT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void QuoteSymbol(ushort[] values)
        {
            foreach (ushort v in values)
            {
                writer.Write(v);
            }
        }

        /// <summary>
        /// Used to write an unsigned int value to the data array.
        /// </summary>
        /// <param name="value">Uint value to be written.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void RebuildImage(uint value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Used to write an unsigned int array to the data array.
        /// </summary>
        /// <param name="values">Uint array to be written.</param>
        /// <remarks>Calling this assumes that the DSP is using the same size int array.</remarks>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type in the method name.")]
        public void ResolveDockingPane(uint[] values)
        {
            foreach (uint v in values)
            {
                RebuildImage(v);
            }
        }

        /// <summary>
        /// Used to write a float value to the data array.
        /// </summary>
        /// <param name="value">Float value to be written.</param>
        public void CheckMenuItem(float value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Used to write a float array to the data array.
        /// </summary>
        /// <param name="values">Float array to be written.</param>
        /// <remarks>Calling this assumes that the DSP is using the same size byte array.</remarks>
        public void HideMethod(float[] values)
        {
            foreach (float v in values)
            {
                float writeFloat = (float)v;
                CheckMenuItem(writeFloat);
            }
        }

        /// <summary>
        /// Used to write a double value to the data array.
        /// </summary>
        /// <param name="value">Double value to be written.</param>
        public void ExtractBuilder(double value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Used to write a string to the data array.
        /// </summary>
        /// <param name="value">String value to be written.</param>
        public void DisposeDirectory(string value)
        {
            foreach (char t in value)
            {
                // Each char is cut to its low byte, so characters above U+00FF are silently
                // garbled. "ab" is written as 61 62 00.
                writer.Write((byte)t);
            }

            // The null terminator means a name of length n takes n+1 bytes.
            writer.Write((byte)0);
        }

        /// <summary>
        /// Used to write a byte array to the data array.
        /// </summary>
        /// <param name="values">Byte array to be written.</param>
        public void ProcessNetwork(byte[] values)
        {
            writer.Write(values);
        }

        /// <summary>
        /// Used to write a byte array to the data array.
        /// </summary>
        /// <param name="buffer">Byte array to be written.</param>
        /// <param name="index">Starting point of the write operation.</param>
        /// <param name="count">Number of bytes to write.</param>
        public void ProcessNetwork(byte[] buffer, int index, int count)
        {
            this.writer.Write(buffer, index, count);
        }
        #endregion methods

        #region Properties
        /// <summary>
        /// Gets the raw data byte array.
        /// </summary>
        public byte[] InsertPane
        {
            get
            {
                // The whole backing array is returned, unused tail included. Readers must stop at
                // LoadControl.
                return data;
            }
        }

        /// <summary>
        /// Gets the command number.
        /// </summary>
        public int CommandNum
        {
            get
            {
                return commandNum;
            }

            private set
            {
                commandNum = value;
            }
        }

        /// <summary>
        /// Gets the length of the data written to the array.
        /// </summary>
        public int LoadControl
        {
            get
            {
                // The stream position is the number of bytes written so far, because the stream is
                // never moved back.
                return (int)writer.BaseStream.Position;
            }
        }
        #endregion Properties
    }
}
