using System;
using AudioEngine;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// This is an abstract class from which all hardware objects must be derived
    /// </summary>
    public abstract class ProcessBlock
    {
        /// <summary>
        /// Absolute tolerance used when comparing float and double values read back from the
        /// hardware.
        /// </summary>
        private const double epsilon = 0.00001;
        /// <summary>
        /// Shared by every derived block type.
        /// </summary>
        static protected SeverityTraceSource s_trace = new SeverityTraceSource("ProcessBlock");

        /// <summary>
        /// List for connections this class uses to send messages
        /// </summary>
        protected readonly ISendsToConnections m_connections;
        /// <summary>
        /// The number of this hardware object
        /// </summary>
        protected readonly int m_num;
        /// <summary>
        /// Whether this hardware object is used
        /// </summary>
        protected bool m_used;
        /// <summary>
        /// Lock guarding the state of this hardware object
        /// </summary>
        protected object m_lock = new object();

        /// <summary>
        /// Derived objects must call this to construct
        /// </summary>
        /// <param name="connections">List of connections we will be send messages to</param>
        /// <param name="blockNum">The block number of this hardware object</param>
        protected ProcessBlock(ISendsToConnections connections, int blockNum)
        {
            m_connections = connections;
            m_num = blockNum;
            // New blocks start unused until a caller sets Used.
            m_used = false;
        }

        /// <summary>
        /// Derived objects override this to perform device specific operations whenever a device reboot is needed
        /// </summary>
        /// <remarks>
        /// <para>
        /// The AudioEngine CreateProcessingBlockMap() function calls this after instantiating the hardware object
        /// and before calling GetNumOutputs, GetNumInputs, GetOutputSlot, GetInputRoute, or SetInputRoute
        /// methods. Derived objects should not call any of these functions during their constructor, but it is
        /// safe to do so after Init has been called.
        /// </para>
        /// </remarks>
        public abstract void Init();

        /// <summary>
        /// Get the number of _outputs
        /// </summary>
        public abstract int NumOutputs { get; }

        /// <summary>
        /// Get the number of _inputs
        /// </summary>
        public abstract int NumInputs { get; }

        /// <summary>
        /// Resend any messages relating to this block
        /// </summary>
        /// <remarks>
        /// <para>
        /// This function causes any messages that originate in the processing block to be resent.
        /// It is called for all blocks by Connection.UpdateRouteForLegacyUnroutedOutputs()
        /// after a legacy connection is made which does not allow routing. It affects some messages which would have been sent to all connections.
        /// </para>
        /// </remarks>
        public abstract void ResendMessages(ISendsToConnections connectionsForResend);

        /// <summary>
        /// Check the current state of the processing block, returning an error if the state does not match the expected state
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is called at the end of a transaction over each network connection.
        /// It is used to carry out consistency checking. For all the blocks on the connection, the method performs
        /// internal consistency checking and compares the information in the algorithm with the information sent over
        /// networks to confirm a match. It is used by the core Assigner to verify completion of an assignment transaction.
        /// </para>
        /// </remarks>
        /// <param name="connection">List of connections we will be querying for values for comparison</param>
        /// <returns>Whether the check was successful</returns>
        public abstract bool Check(Connection connection);

        /// <summary>
        /// Get the _output slot of an _output
        /// </summary>
        /// <param name="output">The _output to get</param>
        /// <returns>The _output slot</returns>
        public virtual int GetOutputSlot(int output)
        {
            // Blocks with outputs must override this. Blocks with NumOutputs of 0 may leave it, as
            // long as it is never called.
            throw new NotImplementedException("Call to base class ProcessBlock.GetOutputSlot is invalid - it must be overriden or never called (e.g. if NumOutputs=0)");
        }

        /// <summary>
        /// Route an _input
        /// </summary>
        /// <param name="input">The _input to route to</param>
        /// <param name="route">The destination of the route</param>
        public virtual void SetInputRoute(int input, int route)
        {
            // Every block that takes routing must override this. The base version always throws.
            throw new NotImplementedException("ProcessBlock.SetInputRoute must be overridden");
        }

        /// <summary>
        /// Get the _input routed to an _input
        /// </summary>
        /// <param name="input">The _input to get</param>
        /// <returns>The route of the _input</returns>
        public virtual int GetInputRoute(int input)
        {
            // Every block that reports routing must override this. The base version always throws.
            throw new NotImplementedException("ProcessBlock.GetInputRoute must be overridden");
        }

        /// <summary>
        /// Gets the number of this hardware object
        /// </summary>
        public int Num => m_num;

        /// <summary>
        /// Gets/sets whether this hardware object is used
        /// </summary>
        public bool Used { get => m_used; set => m_used = value; }

        /// <summary>
        /// Sends an int message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        protected void SendMessage(int messageCode)
        {
            // Capacity 4 holds the block number only.
            TxMessage msg = TxMessage.Allocate(messageCode, 4);
            msg.AddInt(m_num);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int and a bool message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="b1">The bool to send</param>
        protected void SendBoolMessage(int messageCode, bool b1)
        {
            // Capacity 5 is a 4-byte block number plus one byte for the bool.
            TxMessage msg = TxMessage.Allocate(messageCode, 5);
            msg.AddInt(m_num);
            msg.AddBool(b1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends two ints and a bool message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The first int to send</param>
        /// <param name="b1">The bool to send</param>
        protected void SendIntBoolMessage(int messageCode, int i1, bool b1)
        {
            // Capacity 9 is two 4-byte ints plus one bool byte.
            TxMessage msg = TxMessage.Allocate(messageCode, 9);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            msg.AddBool(b1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends two ints to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The first int to send</param>
        protected void SendIntMessage(int messageCode, int i1)
        {
            // Capacity 8 is the block number plus one int.
            TxMessage msg = TxMessage.Allocate(messageCode, 8);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int array to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="array">The int array to send</param>
        protected void SendIntArrayMessage(int messageCode, int[] array)
        {
            // Capacity is 4 bytes for the block number plus 4 per element. For example, three ints
            // give 16 bytes. A null array throws before anything is sent.
            TxMessage msg = TxMessage.Allocate(messageCode, 4 + (array.Length * 4));
            msg.AddInt(m_num);
            foreach (int value in array)
            {
                msg.AddInt(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a uint message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="u1">The uint to send</param>
        protected void SendUIntMessage(int messageCode, uint u1)
        {
            // Capacity 8 is the block number plus one uint.
            TxMessage msg = TxMessage.Allocate(messageCode, 8);
            msg.AddInt(m_num);
            msg.AddUInt(u1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends two uints and a float message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="u1">The first uint to send</param>
        /// <param name="u2">The second uint to send</param>
        /// <param name="f">The float to send</param>
        protected void SendUIntUIntFloatMessage(int messageCode, uint u1, uint u2, float f)
        {
            // Capacity 16 is the block number, two uints and a 4-byte float. The values are
            // written in parameter order.
            TxMessage msg = TxMessage.Allocate(messageCode, 16);
            msg.AddInt(m_num);

            msg.AddUInt(u1);
            msg.AddUInt(u2);
            msg.AddFloat(f);

            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends two ints and a uint message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The first int to send</param>
        /// <param name="u2">The uint to send</param>
        protected void SendIntUIntMessage(int messageCode, int i1, uint u2)
        {
            // Capacity 12 is three 4-byte values.
            TxMessage msg = TxMessage.Allocate(messageCode, 12);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            msg.AddUInt(u2);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an uint array to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="array">The uint array to send</param>
        protected void SendUIntArrayMessage(int messageCode, uint[] array)
        {
            // Capacity is 4 plus 4 per uint. An empty array sends the block number alone.
            TxMessage msg = TxMessage.Allocate(messageCode, 4 + (array.Length * 4));
            msg.AddInt(m_num);
            foreach (uint value in array)
            {
                msg.AddUInt(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends two ints message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The first int to send</param>
        /// <param name="i2">The second int to send</param>
        protected void SendIntIntMessage(int messageCode, int i1, int i2)
        {
            // Capacity 12 is the block number plus two ints.
            TxMessage msg = TxMessage.Allocate(messageCode, 12);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            msg.AddInt(i2);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a float message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="f1">The float to send</param>
        protected void SendFloatMessage(int messageCode, float f1)
        {
            // Capacity 8 is the block number plus a 4-byte float.
            TxMessage msg = TxMessage.Allocate(messageCode, 8);
            msg.AddInt(m_num);
            msg.AddFloat(f1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a float array to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="array">The float array to send</param>
        protected void SendFloatArrayMessage(int messageCode, float[] array)
        {
            // Capacity is 4 plus 4 per float. For example, two floats give 12 bytes.
            TxMessage msg = TxMessage.Allocate(messageCode, 4 + (array.Length * 4));
            msg.AddInt(m_num);
            foreach (float value in array)
            {
                msg.AddFloat(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a double message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="d1">The double to send</param>
        protected void SendDoubleMessage(int messageCode, double d1)
        {
            // Capacity 12 is the 4-byte block number plus an 8-byte double.
            TxMessage msg = TxMessage.Allocate(messageCode, 12);
            msg.AddInt(m_num);
            msg.AddDouble(d1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a double array to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="array">The double array to send</param>
        protected void SendDoubleArrayMessage(int messageCode, double[] array)
        {
            // Capacity is 4 plus 8 per double. For example, two doubles give 20 bytes.
            TxMessage msg = TxMessage.Allocate(messageCode, 4 + (array.Length * 8));
            msg.AddInt(m_num);
            foreach (double value in array)
            {
                msg.AddDouble(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int and a float message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The int to send</param>
        /// <param name="f1">The float to send</param>
        protected void SendIntFloatMessage(int messageCode, int i1, float f1)
        {
            // Capacity 12 is the block number, one int and one float.
            TxMessage msg = TxMessage.Allocate(messageCode, 12);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            msg.AddFloat(f1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int and a float array message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The int to send</param>
        /// <param name="array">The float array to send</param>
        protected void SendIntFloatArrayMessage(int messageCode, int i1, float[] array)
        {
            // Capacity is 8 for the block number and the int, plus 4 per float. For example, three
            // floats give 20 bytes.
            TxMessage msg = TxMessage.Allocate(messageCode, 8 + (array.Length * 4));
            msg.AddInt(m_num);
            msg.AddInt(i1);
            foreach (float value in array)
            {
                msg.AddFloat(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int and a double message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The int to send</param>
        /// <param name="d1">The double to send</param>
        protected void SendIntDoubleMessage(int messageCode, int i1, double d1)
        {
            // Capacity 16 is two 4-byte ints plus an 8-byte double.
            TxMessage msg = TxMessage.Allocate(messageCode, 16);
            msg.AddInt(m_num);
            msg.AddInt(i1);
            msg.AddDouble(d1);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends an int and a double array message to all connections for this hardware object
        /// </summary>
        /// <param name="messageCode">The message code to send</param>
        /// <param name="i1">The int to send</param>
        /// <param name="array">The double array to send</param>
        protected void SendIntDoubleArrayMessage(int messageCode, int i1, double[] array)
        {
            // Capacity is 8 plus 8 per double. For example, one double gives 16 bytes.
            TxMessage msg = TxMessage.Allocate(messageCode, 8 + (array.Length * 8));
            msg.AddInt(m_num);
            msg.AddInt(i1);
            foreach (double value in array)
            {
                msg.AddDouble(value);
            }
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the bool setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="b1">The bool to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckBool(Connection connection, int messageCode, string errStr, bool b1)
        {
            // Only the block number goes into the query. The expected value is never sent; it is
            // only compared with the reply.
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // A null reply counts as a failed check and writes no FAIL line.
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }

            // Reply fields must be read in the order they arrive: the block number first, then the
            // values. Reordering these reads shifts every value.
            int recNum = rcc.BatchBuildGroup();
            bool recB1 = rcc.SearchPath();
            // The reply is released before comparing, so both the pass and the fail paths release
            // it.
            ConnectionConverter.HideTreeNode(rcc);

            // A reply for a different block number fails the check even when the value matches.
            if (recNum != m_num || recB1 != b1)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", b1=" + b1 + ", recB1=" + recB1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the bool array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="array">The bool array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckBoolArray(Connection connection, int messageCode, string errStr, bool[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();

            // Exactly array.Length values are read, so the expected array sets how many values are
            // taken from the reply.
            bool[] recBArr = new bool[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recBArr[i] = rcc.SearchPath();
            }
            ConnectionConverter.HideTreeNode(rcc);

            // If the block number does not match, the check has already failed and no values are
            // compared.
            bool check = (recNum == m_num);
            // The loop condition includes check, so comparison stops at the first mismatch.
            for (int i = 0; (i < array.Length) & check; i++)
            {
                check &= (recBArr[i] == array[i]);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum);
                // On failure, the log prints every expected and received pair, not just the first
                // mismatch.
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", i" + i + "=" + array[i] + ", recI" + i + "=" + recBArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int, bool setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The first int to add to the tree and compare against</param>
        /// <param name="i1">The first int to add to the tree and compare against</param>
        /// <param name="b1">The bool to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntBool(Connection connection, int messageCode, string errStr, int si1, int i1, bool b1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 goes into the query to pick what is read back. It is not compared; the reply's
            // second int is compared with i1.
            msg.AddInt(si1);

            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            // The second field of the reply is the int compared with i1.
            int recI1 = rcc.BatchBuildGroup();
            bool recB1 = rcc.SearchPath();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1 || recB1 != b1)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", b1=" + b1 + ", recB1=" + recB1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="i1">The int to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckInt(Connection connection, int messageCode, string errStr, int i1)
        {
            // Only the block number is sent. The reply must hold the block number followed by one
            // int.
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="array">The int array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckIntArray(Connection connection, int messageCode, string errStr, int[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // A null reply fails the check before anything is read.
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();

            // The received values are read in full before any comparison, so the reply is consumed
            // the same way whether or not the values match.
            int[] recIArr = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recIArr[i] = rcc.BatchBuildGroup();
            }
            ConnectionConverter.HideTreeNode(rcc);

            // The block number is checked first. After that, each element must match exactly
            // because these are integers.
            bool check = (recNum == m_num);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                check &= (recIArr[i] == array[i]);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", i" + i + "=" + array[i] + ", recI" + i + "=" + recIArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the uint array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="array">The uint array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckUIntArray(Connection connection, int messageCode, string errStr, uint[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();

            uint[] recIArr = new uint[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // SaveStub reads each element as a uint, matching the expected uint array.
                recIArr[i] = rcc.SaveStub();
            }
            ConnectionConverter.HideTreeNode(rcc);

            bool check = (recNum == m_num);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                check &= (recIArr[i] == array[i]);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", i" + i + "=" + array[i] + ", recI" + i + "=" + recIArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the uint setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="i1">The uint to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckUInt(Connection connection, int messageCode, string errStr, uint i1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            // The value is read as a uint and compared exactly.
            uint recI1 = rcc.SaveStub();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="i1">The first int to add to the tree and compare against</param>
        /// <param name="i2">The second int to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckIntInt(Connection connection, int messageCode, string errStr, int i1, int i2)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            // The reply order is the block number, then i1, then i2.
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            int recI2 = rcc.BatchBuildGroup();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1 || recI2 != i2)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", i2=" + i2 + ", recI2=" + recI2);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int, int setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The first int to add to the tree and compare against</param>
        /// <param name="i1">The second int to add to the tree and compare against</param>
        /// <param name="i2">The third int to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntInt(Connection connection, int messageCode, string errStr, int si1, int i1, int i2)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 is sent and not compared. The two ints after the block number in the reply are
            // compared with i1 and i2.
            msg.AddInt(si1);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            int recI2 = rcc.BatchBuildGroup();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1 || recI2 != i2)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", i2=" + i2 + ", recI2=" + recI2);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the float setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="f1">The float to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckFloat(Connection connection, int messageCode, string errStr, float f1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            // NavigateTextFile reads the float field that follows the block number.
            float recF1 = rcc.NavigateTextFile();
            ConnectionConverter.HideTreeNode(rcc);

            // A float passes when it is within epsilon of the expected value. For example,
            // 0.500001 against 0.5 passes.
            if (recNum != m_num || System.Math.Abs(recF1 - f1) > epsilon)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", f1=" + f1 + ", recF1=" + recF1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the float array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="array">The float array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckFloatArray(Connection connection, int messageCode, string errStr, float[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();

            // One float is read per expected element.
            float[] recFArr = new float[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recFArr[i] = rcc.NavigateTextFile();
            }
            ConnectionConverter.HideTreeNode(rcc);

            bool check = (recNum == m_num);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                // Each float must lie within epsilon of the expected element.
                check &= (System.Math.Abs(recFArr[i] - array[i]) < epsilon);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", f" + i + "=" + array[i] + ", recF" + i + "=" + recFArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the double setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="d1">The double to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckDouble(Connection connection, int messageCode, string errStr, double d1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            // DisableIcon reads the double field that follows the block number.
            double recD1 = rcc.DisableIcon();
            ConnectionConverter.HideTreeNode(rcc);

            // A double passes when it is within the absolute tolerance epsilon, the same as
            // floats.
            if (recNum != m_num || System.Math.Abs(recD1 - d1) > epsilon)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", d1=" + d1 + ", recD1=" + recD1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the double array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="array">The double array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckDoubleArray(Connection connection, int messageCode, string errStr, double[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();

            // One double is read per expected element.
            double[] recDArr = new double[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recDArr[i] = rcc.DisableIcon();
            }
            ConnectionConverter.HideTreeNode(rcc);

            bool check = (recNum == m_num);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                // Each element must lie within epsilon of the expected value.
                check &= (System.Math.Abs(recDArr[i] - array[i]) < epsilon);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", d" + i + "=" + array[i] + ", recD" + i + "=" + recDArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, float setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="i1">The int to add to the tree and compare against</param>
        /// <param name="f1">The float to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckIntFloat(Connection connection, int messageCode, string errStr, int i1, float f1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            // The reply order is the block number, an int, then a float.
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            float recF1 = rcc.NavigateTextFile();
            ConnectionConverter.HideTreeNode(rcc);

            // The int must match exactly; the float must be within epsilon.
            if (recNum != m_num || recI1 != i1 || System.Math.Abs(recF1 - f1) > epsilon)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", f1=" + f1 + ", recF1=" + recF1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int, float setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The first int to add to the tree and compare against</param>
        /// <param name="i1">The second int to add to the tree and compare against</param>
        /// <param name="f1">The float to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntFloat(Connection connection, int messageCode, string errStr, int si1, int i1, float f1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 selects what is read back. The reply's second int is compared with i1.
            msg.AddInt(si1);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            float recF1 = rcc.NavigateTextFile();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1 || System.Math.Abs(recF1 - f1) > epsilon)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", f1=" + f1 + ", recF1=" + recF1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The int to add to the tree and compare against</param>
        /// <param name="i1">The int to add to the tree and compare against</param>
        /// <param name="array">The float array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntFloatArray(Connection connection, int messageCode, string errStr, int si1, int i1, float[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 is sent but not compared. The block number and i1 are checked before the float
            // elements.
            msg.AddInt(si1);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();

            float[] recFArr = new float[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recFArr[i] = rcc.NavigateTextFile();
            }
            ConnectionConverter.HideTreeNode(rcc);

            // A mismatch in either leading int fails the check before any float is compared.
            bool check = (recNum == m_num && recI1 == i1);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                check &= (System.Math.Abs(recFArr[i] - array[i]) < epsilon);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1 =" + i1 + ", recI1=" + recI1);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", f" + i + "=" + array[i] + ", recF" + i + "=" + recFArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int, double setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The first int to add to the tree and compare against</param>
        /// <param name="i1">The second int to add to the tree and compare against</param>
        /// <param name="d1">The double to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntDouble(Connection connection, int messageCode, string errStr, int si1, int i1, double d1)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 is sent only as part of the query.
            msg.AddInt(si1);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }
            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();
            // The double follows the block number and i1 in the reply.
            double recD1 = rcc.DisableIcon();
            ConnectionConverter.HideTreeNode(rcc);

            if (recNum != m_num || recI1 != i1 || System.Math.Abs(recD1 - d1) > epsilon)
            {
                System.Console.WriteLine(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1=" + i1 + ", recI1=" + recI1 + ", f1=" + d1 + ", recF1=" + recD1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a message to the connection converter with the block number and a query tree to find the int, int array setting for the block
        /// and compares the received values against a set value
        /// </summary>
        /// <param name="connection">The connection to send the message and query the object</param>
        /// <param name="messageCode">The messageNum to send</param>
        /// <param name="errStr">The error string to display</param>
        /// <param name="si1">The int to add to the tree and compare against</param>
        /// <param name="i1">The int to add to the tree and compare against</param>
        /// <param name="array">The double array to add to the tree and compare against</param>
        /// <returns>Whether the query was successful</returns>
        protected bool CheckSIntIntDoubleArray(Connection connection, int messageCode, string errStr, int si1, int i1, double[] array)
        {
            TxMessage msg = TxMessage.Allocate(messageCode, 128);
            msg.AddInt(m_num);
            // si1 is sent but not compared. The reply holds the block number, i1, then
            // array.Length doubles.
            msg.AddInt(si1);
            ConnectionConverter rcc = connection.SendMessageWaitReply(msg, false);
            if (rcc == null)
            {
                return false;
            }

            int recNum = rcc.BatchBuildGroup();
            int recI1 = rcc.BatchBuildGroup();

            double[] recDArr = new double[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                recDArr[i] = rcc.DisableIcon();
            }
            ConnectionConverter.HideTreeNode(rcc);

            // Both leading ints must match before any double element is compared.
            bool check = (recNum == m_num && recI1 == i1);
            for (int i = 0; (i < array.Length) & check; i++)
            {
                check &= (System.Math.Abs(recDArr[i] - array[i]) < epsilon);
            }

            if (!check)
            {
                System.Console.Write(@"FAIL: check " + errStr + ": num=" + m_num + ", recNum=" + recNum + ", i1 =" + i1 + ", recI1=" + recI1);
                for (int i = 0; i < array.Length; i++)
                {
                    System.Console.Write(", d" + i + "=" + array[i] + ", recD" + i + "=" + recDArr[i]);
                }
                System.Console.Write("\n");
            }
            return check;
        }
    }
}
