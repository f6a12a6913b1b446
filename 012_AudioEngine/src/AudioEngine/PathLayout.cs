/*
 * Abstract base for processing blocks that talk to a parent manager through messages, with the
 * manager and the block index fixed at construction. Every send helper builds a ConfigQueue,
 * appends the block index first and then its payload in parameter order, and hands it to the
 * manager with DeleteToolbox. Every check helper builds a request led by the index and sends it
 * through an EditorConverter's SelectAction. It reads the reply in a fixed order starting with the
 * echoed index, passes the reply to OptionsCollection.SplitStub, prints a FAIL line on mismatch
 * and returns whether all values matched. Routing accessors throw unless a subclass overrides
 * them.
 */
using System;

namespace AudioEngine
{
    public abstract class PathLayout
    {
        /// <summary>
        /// Static, so one trace source is created when the type initializes and is shared by every
        /// block of every subclass.
        /// </summary>
        protected static PRIRORA.Severity.SeverityTraceSource cancelInitialized = new PRIRORA.Severity.SeverityTraceSource("ProcessBlock", true);

        public abstract int CopyVector { get; }

        /// <summary>
        /// Number of outputs from this block.
        /// </summary>
        public abstract int AllocateActivator { get; }

        /// <summary>Get specified output slot from this block (duplicate) </summary>
        /// <returns>ProcessSlot </returns>
        /// <param name="urlList">Output number </param>
        public virtual int SplitContext(int urlList)
        {
            // The base version always throws, so any subclass whose outputs are requested has to
            // override it.
            throw new NotImplementedException("Call to base class ProcessBlock.GetOutputSlot is invalid - it must be overriden or never called (e.g. if NumOutputs=0)");
        }
        /// <summary>Set specified input routing slot </summary>
        /// <param name="urlList">Input number </param>
        /// <param name="cancelInitialized">Routing structure </param>
        public virtual void InsertToolbar(int urlList, int cancelInitialized)
        {
            // Throws on every call; a subclass that takes input routes must override this or the
            // first call fails at run time.
            throw new NotImplementedException("ProcessBlock.SetInputRoute must be overridden");
        }
        /// <summary>Get specified input routing slot </summary>
        /// <returns>ProcessSetRoute </returns>
        /// <param name="urlList">Input number </param>
        public virtual int ReplaceActivity(int urlList)
        {
            // Like InsertToolbar, this has no usable base behaviour and must be overridden before
            // it is called.
            throw new NotImplementedException("ProcessBlock.GetInputRoute must be overridden");
        }

        /// <summary>Pointer to parent connection manager</summary>
        protected readonly BuilderOptions parentVersion;

        /// <summary>
        /// Block index set once in the constructor; every outgoing message and every check request
        /// starts with it, and every check reply must echo it first.
        /// </summary>
        protected readonly int childUrl;

        /// <summary>
        /// Backing field for RegisterIcon; the constructor clears it and nothing else in this class
        /// changes it, so updates come through the property or from subclasses.
        /// </summary>
        protected bool userDataID;

        /// <summary>Run block for a single cycle </summary>
        public abstract void DisposeSymbol();

        /// <summary>Index of this block </summary>
        public int SaveDialog { get { return childUrl; } }

        /// <summary>Flag whether or not the block has been run </summary>
        public bool RegisterIcon { get { return userDataID; } set { userDataID = value; } }

        /// <summary>
        /// Each block gets its own distinct object, created with the instance and reachable from
        /// subclasses.
        /// </summary>
        protected object categoryID = new object();

        /// <summary>
        /// Absolute tolerance for every floating-point check. Scalar checks fail only when the
        /// difference is greater than it; array checks accept an element only when the difference
        /// is strictly below it. For example, expected 0.5 and received 0.500004 differ by about
        /// 0.000004 and pass both.
        /// </summary>
        private const double urlList = 0.00001;

        /// <summary>
        /// Stores the manager and index without checking them; a null manager only fails later,
        /// when a send helper calls DeleteToolbox on it.
        /// </summary>
        protected PathLayout(BuilderOptions urlList, int cancelInitialized)
        {
            parentVersion = urlList;
            childUrl = cancelInitialized;
            userDataID = false;
        }

        /// <summary>
        /// The check helpers below also take an EditorConverter and use its SelectAction to send
        /// requests and get replies.
        /// </summary>
        public abstract bool AddView(EditorConverter urlList);

        abstract  public void HideNetwork( BuilderOptions urlList);

        /// <summary>
        /// Sends a message carrying only the block index. In every send helper, the size given to
        /// UnregisterEditor equals the payload counted as 4 per int, uint or float, 1 per bool and
        /// 8 per double, so here it is 4.
        /// </summary>
        protected void TestDisk(int command)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 4);
            message.DisconnectDialog(childUrl);
            // Every send helper passes false here and uses no result from DeleteToolbox.
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index plus one flag: 4 + 1 = 5.
        /// </summary>
        protected void DisposeToolbar(int command, bool flag)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 5);
            message.DisconnectDialog(childUrl);
            message.QuoteOptions(flag);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index, one int and a flag, giving 4 + 4 + 1 = 9; the int is appended before the flag.
        /// </summary>
        protected void RebuildRegistry(int command, int value, bool flag)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 9);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            message.QuoteOptions(flag);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index and one int, so the size is 8.
        /// </summary>
        protected void OrderDisk(int command, int value)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 8);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Size grows with the array: 4 for the index plus 4 per int, so three values give 16. An
        /// empty array sends just the index, and a null array throws at Length before any message
        /// is built.
        /// </summary>
        protected void NavigateProject(int command, int[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 4 + values.Length * 4);
            message.DisconnectDialog(childUrl);
            foreach (int value in values)
                message.DisconnectDialog(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index and one uint, appended with RebuildImage rather than DisconnectDialog; the size is
        /// 8.
        /// </summary>
        protected void DisableCommand(int command, uint value)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 8);
            message.DisconnectDialog(childUrl);
            message.RebuildImage(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index, then the int, then the uint: 4 + 4 + 4 = 12.
        /// </summary>
        protected void NavigatePlugin(int command, int value, uint unsignedValue)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 12);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            message.RebuildImage(unsignedValue);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index plus 4 per uint, so two values give 12; a null array throws before anything is
        /// sent.
        /// </summary>
        protected void PrintAction(int command, uint[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 4 + values.Length * 4);
            message.DisconnectDialog(childUrl);
            foreach (uint value in values)
                message.RebuildImage(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Three ints in the order index, first, second, giving 12.
        /// </summary>
        protected void DeployProcess(int command, int first, int second)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 12);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(first);
            message.DisconnectDialog(second);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index and one float appended with CheckMenuItem; the size is 8.
        /// </summary>
        protected void ReplaceRegistry(int command, float value)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 8);
            message.DisconnectDialog(childUrl);
            message.CheckMenuItem(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index plus 4 per float, so five values give 4 + 20 = 24.
        /// </summary>
        protected void DisconnectQueue(int command, float[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 4 + values.Length * 4);
            message.DisconnectDialog(childUrl);
            foreach (float value in values)
                message.CheckMenuItem(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// A double counts as 8, so the index plus one double gives 12.
        /// </summary>
        protected void BuildComponent(int command, double value)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 12);
            message.DisconnectDialog(childUrl);
            message.ExtractBuilder(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index plus 8 per double, so two values give 4 + 16 = 20.
        /// </summary>
        protected void ExtractActivity(int command, double[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 4 + values.Length * 8);
            message.DisconnectDialog(childUrl);
            foreach (double value in values)
                message.ExtractBuilder(value);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index, one int and one float: 4 + 4 + 4 = 12.
        /// </summary>
        protected void UncheckDrive(int command, int value, float floatValue)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 12);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            message.CheckMenuItem(floatValue);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// The index and the int make 8, then 4 per float follows, so two floats give 16.
        /// </summary>
        protected void SelectCondition(int command, int value, float[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 8 + values.Length * 4);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            foreach (float item in values)
                message.CheckMenuItem(item);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Index, one int and one double: 4 + 4 + 8 = 16.
        /// </summary>
        protected void UncheckForm(int command, int value, double doubleValue)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 16);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            message.ExtractBuilder(doubleValue);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Two ints make 8, then 8 per double, so three doubles give 32.
        /// </summary>
        protected void UpdateAspect(int command, int value, double[] values)
        {
            ConfigQueue message = ConfigQueue.UnregisterEditor(command, 8 + values.Length * 8);
            message.DisconnectDialog(childUrl);
            message.DisconnectDialog(value);
            foreach (double item in values)
                message.ExtractBuilder(item);
            parentVersion.DeleteToolbox(message, false);
        }

        /// <summary>
        /// Every check helper sizes its request at 128 whatever its payload. A null reply returns
        /// false with no output. Otherwise the reply is read as the echoed index and then one bool,
        /// and the check passes only if both equal childUrl and expected.
        /// </summary>
        protected bool DisableAddin(EditorConverter converter, int command, string label, bool expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            // Returns with no console output, and SplitStub is not called because there is no
            // reply.
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            bool received = reply.FormatQueue();
            // Called after all reads and before the comparison, so the comparison uses values
            // already copied into locals.
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || received != expected)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", b1=" + expected + ", recB1=" + received);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one bool per element of expected after the echoed index, so expected.Length sets
        /// how many values are taken from the reply; an empty array checks the index alone.
        /// </summary>
        protected bool CloneOutline(EditorConverter converter, int command, string label, bool[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            bool[] received = new bool[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.FormatQueue();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl;
            // The loop stops at the first mismatch, but every received value was already read, so
            // the failure line still prints all pairs.
            for (int i = 0; i < expected.Length && match; i++)
                match &= received[i] == expected[i];

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", i" + i + "=" + expected[i] + ", recI" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// Sends one extra int after the index and expects back the index, an int and a bool, in
        /// that order.
        /// </summary>
        protected bool CopyNode(EditorConverter converter, int command, string label, int sent, int expected, bool expectedFlag)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int received = reply.RemoveResource();
            bool receivedFlag = reply.FormatQueue();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || received != expected || receivedFlag != expectedFlag)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expected + ", recI1=" + received
                    + ", b1=" + expectedFlag + ", recB1=" + receivedFlag);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The reply layout is the index followed by one int, both compared exactly.
        /// </summary>
        protected bool CopyFunction(EditorConverter converter, int command, string label, int expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int received = reply.RemoveResource();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || received != expected)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expected + ", recI1=" + received);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same scheme as CloneOutline but with ints read by RemoveResource. A null expected throws
        /// at Length only after the reply has been obtained, so SplitStub is then skipped.
        /// </summary>
        protected bool TestDatabase(EditorConverter converter, int command, string label, int[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int[] received = new int[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.RemoveResource();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl;
            for (int i = 0; i < expected.Length && match; i++)
                match &= received[i] == expected[i];

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", i" + i + "=" + expected[i] + ", recI" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// Same scheme with uints read by TestMethod and compared exactly.
        /// </summary>
        protected bool SelectTreeNode(EditorConverter converter, int command, string label, uint[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            uint[] received = new uint[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.TestMethod();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl;
            for (int i = 0; i < expected.Length && match; i++)
                match &= received[i] == expected[i];

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", i" + i + "=" + expected[i] + ", recI" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// Reads the index and then one uint from TestMethod; the failure text labels that uint i1,
        /// as in the int checks.
        /// </summary>
        protected bool QuoteAspect(EditorConverter converter, int command, string label, uint expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            uint received = reply.TestMethod();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || received != expected)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expected + ", recI1=" + received);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends only the index and expects two ints after the echoed index; both must match
        /// exactly.
        /// </summary>
        protected bool OpenEditor(EditorConverter converter, int command, string label, int expectedFirst, int expectedSecond)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedFirst = reply.RemoveResource();
            int receivedSecond = reply.RemoveResource();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || receivedFirst != expectedFirst || receivedSecond != expectedSecond)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expectedFirst + ", recI1=" + receivedFirst
                    + ", i2=" + expectedSecond + ", recI2=" + receivedSecond);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as OpenEditor except that one extra int follows the index in the request.
        /// </summary>
        protected bool CopyConnection(EditorConverter converter, int command, string label, int sent, int expectedFirst, int expectedSecond)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedFirst = reply.RemoveResource();
            int receivedSecond = reply.RemoveResource();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || receivedFirst != expectedFirst || receivedSecond != expectedSecond)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expectedFirst + ", recI1=" + receivedFirst
                    + ", i2=" + expectedSecond + ", recI2=" + receivedSecond);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a float with CloseNetwork. The check fails only when the absolute difference is
        /// greater than urlList, so a difference equal to it passes. For example, expected 2.0 and
        /// received 2.00002 differ by 0.00002 and fail.
        /// </summary>
        protected bool QuoteStub(EditorConverter converter, int command, string label, float expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            float received = reply.CloseNetwork();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || Math.Abs(received - expected) > urlList)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", f1=" + expected + ", recF1=" + received);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Array form of QuoteStub; here an element matches only when its difference is strictly
        /// below urlList.
        /// </summary>
        protected bool AttachStore(EditorConverter converter, int command, string label, float[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            float[] received = new float[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.CloseNetwork();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl;
            for (int i = 0; i < expected.Length && match; i++)
                match &= Math.Abs(received[i] - expected[i]) < urlList;

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", f" + i + "=" + expected[i] + ", recF" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// Reads a double with ExitIcon and applies the same greater-than tolerance test as
        /// QuoteStub.
        /// </summary>
        protected bool AddAssistant(EditorConverter converter, int command, string label, double expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            double received = reply.ExitIcon();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || Math.Abs(received - expected) > urlList)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", d1=" + expected + ", recD1=" + received);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Array form of AddAssistant, with one ExitIcon read per expected element and a
        /// strictly-below test for each element.
        /// </summary>
        protected bool FormatPartition(EditorConverter converter, int command, string label, double[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            double[] received = new double[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.ExitIcon();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl;
            for (int i = 0; i < expected.Length && match; i++)
                match &= Math.Abs(received[i] - expected[i]) < urlList;

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", d" + i + "=" + expected[i] + ", recD" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// The reply layout is the index, an int and then a float; the int is compared exactly and
        /// the float within urlList.
        /// </summary>
        protected bool ListAddin(EditorConverter converter, int command, string label, int expectedInt, float expectedFloat)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedInt = reply.RemoveResource();
            float receivedFloat = reply.CloseNetwork();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || receivedInt != expectedInt || Math.Abs(receivedFloat - expectedFloat) > urlList)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expectedInt + ", recI1=" + receivedInt
                    + ", f1=" + expectedFloat + ", recF1=" + receivedFloat);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as ListAddin but one extra int follows the index in the request.
        /// </summary>
        protected bool DisconnectAddin(EditorConverter converter, int command, string label, int sent, int expectedInt, float expectedFloat)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedInt = reply.RemoveResource();
            float receivedFloat = reply.CloseNetwork();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || receivedInt != expectedInt || Math.Abs(receivedFloat - expectedFloat) > urlList)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expectedInt + ", recI1=" + receivedInt
                    + ", f1=" + expectedFloat + ", recF1=" + receivedFloat);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The index and the int must both match before any float is compared; if either differs,
        /// match starts false and the float loop does not run.
        /// </summary>
        protected bool AddVector(EditorConverter converter, int command, string label, int sent, int expectedInt, float[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedInt = reply.RemoveResource();
            float[] received = new float[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.CloseNetwork();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl && receivedInt == expectedInt;
            for (int i = 0; i < expected.Length && match; i++)
                match &= Math.Abs(received[i] - expected[i]) < urlList;

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1 =" + expectedInt + ", recI1=" + receivedInt);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", f" + i + "=" + expected[i] + ", recF" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }

        /// <summary>
        /// Sends one extra int and expects the index, an int and a double; the failure text labels
        /// the double f1.
        /// </summary>
        protected bool AttachDockingPane(EditorConverter converter, int command, string label, int sent, int expectedInt, double expectedDouble)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedInt = reply.RemoveResource();
            double receivedDouble = reply.ExitIcon();
            OptionsCollection.SplitStub(reply);

            if (receivedNumber != childUrl || receivedInt != expectedInt || Math.Abs(receivedDouble - expectedDouble) > urlList)
            {
                Console.WriteLine("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1=" + expectedInt + ", recI1=" + receivedInt
                    + ", f1=" + expectedDouble + ", recF1=" + receivedDouble);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one extra int and expects the index, an int and one ExitIcon double per expected
        /// element. Each double must lie strictly within urlList, and the int must match before any
        /// double is compared.
        /// </summary>
        protected bool ListToolbar(EditorConverter converter, int command, string label, int sent, int expectedInt, double[] expected)
        {
            ConfigQueue request = ConfigQueue.UnregisterEditor(command, 128);
            request.DisconnectDialog(childUrl);
            request.DisconnectDialog(sent);
            OptionsCollection reply = converter.SelectAction(request, false);
            if (reply == null)
                return false;

            int receivedNumber = reply.RemoveResource();
            int receivedInt = reply.RemoveResource();
            double[] received = new double[expected.Length];
            for (int i = 0; i < expected.Length; i++)
                received[i] = reply.ExitIcon();
            OptionsCollection.SplitStub(reply);

            bool match = receivedNumber == childUrl && receivedInt == expectedInt;
            for (int i = 0; i < expected.Length && match; i++)
                match &= Math.Abs(received[i] - expected[i]) < urlList;

            if (!match)
            {
                Console.Write("FAIL: check " + label + ": num=" + childUrl + ", recNum=" + receivedNumber
                    + ", i1 =" + expectedInt + ", recI1=" + receivedInt);
                for (int i = 0; i < expected.Length; i++)
                    Console.Write(", d" + i + "=" + expected[i] + ", recD" + i + "=" + received[i]);
                Console.Write("\n");
            }
            return match;
        }
    }

}
