using System;
using PRIRORA.Severity;
using XmlFileFactory = PRIRORA.Assigner.XmlFileFactory;


namespace AudioEngine
{
    /// <summary>
    /// Base class of the processing blocks
    /// </summary>
    public abstract class RegistryEventArgs
    {
        // The constant for comparison of real numbers and fields
        private const double queryID = 0.00001;

        // Added trace event
        protected static SeverityTraceSource activeFont
            = new SeverityTraceSource("ProcessBlock", true);

        /// <summary>
        /// Field containing the message factory of processor
        /// </summary>
        protected readonly XmlFileFactory sessionCache;

        /// <summary>
        /// Field containing number of processor
        /// </summary>
        protected readonly int uriHandle;

        /// <summary>
        /// Field containing state of interior output
        /// </summary>
        protected bool pathCache;

        /// <summary>
        /// Synchronization object
        /// </summary>
        protected object uriCache = new object();

        /// <summary>
        /// Constructor initializes fields.
        /// </summary>
        /// <param name="databaseArgs">
        /// Constructor gets the message factory of processor
        /// </param>
        /// <param name="length">Processor number</param>
        protected RegistryEventArgs(XmlFileFactory databaseArgs, int length)
        {
            // The factory and the block number are fixed at construction. The block number is sent
            // at the head of every message and must be echoed at the head of every reply.
            sessionCache = databaseArgs;
            uriHandle     = length;
            // Output starts disabled; ShowFunction changes it later.
            pathCache   = false;
        }


        /// <summary>
        /// Abstract virtual method
        /// </summary>
        public abstract void QuoteServer();

        /// <summary>
        /// Abstract virtual property
        /// </summary>
        public abstract int DisconnectDomain { get; }

        /// <summary>
        /// Abstract virtual property
        /// </summary>
        public abstract int EditAssembly { get; }

        /// <summary>
        /// Abstract virtual method
        /// </summary>
        public abstract void IncreaseSelection();

        /// <summary>
        /// Abstract virtual method
        /// </summary>
        /// <returns></returns>
        public abstract bool InsertDeployment();

        /// <summary>
        /// Virtual method gets output slot
        /// </summary>
        /// <param name="databaseArgs">The number of input connector</param>
        /// <returns>Integer identifier of the output slot</returns>
        public virtual int SavePartition(int databaseArgs)
        {
            // Blocks that support routing must override this; the base version always throws.
            throw new NotImplementedException(
                    "ProcessBlock.GetOutputSlot must be overridden");
        }

        /// <summary>
        /// Virtual method sets input route
        /// </summary>
        /// <param name="databaseArgs">The number of input connector</param>
        /// <param name="slot">Integer identifier of the output slot</param>
        public virtual void UpdateOutline(
                        int databaseArgs,
                        int slot)
        {
            // Blocks that support routing must override this; the base version always throws.
            throw new NotImplementedException(
                    "ProcessBlock.SetInputRoute must be overridden");
        }

        /// <summary>
        /// Virtual method gets input route
        /// </summary>
        /// <param name="databaseArgs">The number of input connector</param>
        /// <returns>Integer identifier of the output slot</returns>
        public virtual int FreeConfig(int databaseArgs)
        {
            // Blocks that support routing must override this; the base version always throws.
            throw new NotImplementedException(
                    "ProcessBlock.GetInputRoute must be overridden");
        }

        /// <summary>
        /// Number of processor
        /// </summary>
        /// <returns>Number of processor</returns>
        public int ExtractTeltanex
        {
            // This read-only view of the block number is the same value every message is tagged
            // with.
            get { return uriHandle; }
        }

        /// <summary>
        /// State of data output
        /// </summary>
        /// <returns>State of data output</returns>
        public bool ShowFunction
        {
            // Plain access with no locking; uriCache is not taken here.
            get { return pathCache; }
            set { pathCache = value; }
        }

        /// <summary>
        /// Тест Selection
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        protected void TestSelection(int databaseArgs)
        {
            // Each send builds a new message tagged with the test number and a size of 8192. The
            // block number always goes first, so the server can route the message. CloseEmulator
            // finishes the message before it is handed to the factory.
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            // This path only sends, with no reply read, unlike the checking methods that call
            // ExtractToolbar.
            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Test OrderTextFile
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="value">Input flag</param>
        protected void OrderTextFile(int databaseArgs, bool value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.DeployAspect(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест UpdateView
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="value">Input flag</param>
        protected void UpdateView(int databaseArgs, int first, bool value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            // The input number follows the block number. Arguments go out in parameter order, then
            // the flag.
            block.ExtractPackage(first);
            block.DeployAspect(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест IncreaseBitmap
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        protected void IncreaseBitmap(int databaseArgs, int first)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест ClearSolution
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="values">Array of input numbers</param>
        protected void ClearSolution(
                                       int databaseArgs,
                                       int[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            // Values go out in array order after the block number. An empty array sends only the
            // block number, and a null array throws.
            foreach (int x in values) {
                block.ExtractPackage(x);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест ProcessProcess
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First unsigned input</param>
        protected void ProcessProcess(int databaseArgs, uint first)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            // Unsigned inputs are written by ResolveFile and signed ones by ExtractPackage, so the
            // signedness of a parameter decides how it is encoded.
            block.ResolveFile(first);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест GenerateOptions
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="second">Second unsigned input</param>
        protected void GenerateOptions(int databaseArgs, int first,
                                     uint second)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            block.ResolveFile(second);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест ProcessToolbar
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="values">Array of unsigned inputs</param>
        protected void ProcessToolbar(int databaseArgs,
                                     uint[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            foreach (uint x in values) {
                block.ResolveFile(x);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }


        /// <summary>
        /// Тест IncreaseNetwork
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="second">Second input number</param>
        protected void IncreaseNetwork(int databaseArgs, int first,
                                     int second)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            block.ExtractPackage(second);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест CloseTeltanex
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="value">Input value</param>
        protected void CloseTeltanex(
                                      int databaseArgs,
                                      float value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            // A float input is written by SearchMenu and a double input by SplitProject, so the
            // parameter type decides the width of the value on the wire.
            block.SearchMenu(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест ProcessTeltanex
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="values">Array of input values</param>
        protected void ProcessTeltanex(
                                      int databaseArgs,
                                      float[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            foreach (float x in values)
            {
                // The cast changes nothing here, because x is already a float.
                float y = (float)x;
                block.SearchMenu(y);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест IncreaseControl
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="value">Input value</param>
        protected void IncreaseControl(
                                      int databaseArgs,
                                      double value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.SplitProject(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест CheckIcon
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="values">Array of input values</param>
        protected void CheckIcon(
                                      int databaseArgs,
                                      double[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            foreach (double x in values)
            {
                double y = (double)x;
                block.SplitProject(y);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест DisposeQueue
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="value">Input value</param>
        protected void DisposeQueue(
                                      int databaseArgs,
                                      int first,
                                      float value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            block.SearchMenu(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест HideAction
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="values">Array of input values</param>
        protected void HideAction(
                                      int databaseArgs,
                                      int first,
                                      float[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            foreach (float x in values)
            {
                float y = (float)x;
                block.SearchMenu(y);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест ExitBookmark
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="value">Input value</param>
        protected void ExitBookmark(
                                      int databaseArgs,
                                      int first,
                                      double value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            block.SplitProject(value);
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест DisableResource
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">First input number</param>
        /// <param name="values">Array of input values</param>
        protected void DisableResource(
                                      int databaseArgs,
                                      int first,
                                      double[] values)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(first);
            foreach (double x in values)
            {
                double y = (double)x;
                block.SplitProject(y);
            }
            block.CloseEmulator();

            sessionCache.QuoteDeployment(block, false);
        }

        /// <summary>
        /// Тест OpenPackage
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="value">Expected value of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool OpenPackage(int databaseArgs,
                                    string first, bool value)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            // A null reply gives false with no FAIL line printed, so a missing reply can be told
            // from a wrong one only by the absence of console output.
            if (reply == null)
            {
                return false;
            }

            // The reply is read in send order: first the block number echoed back, then the
            // payload. Every check reads in the same order as the server wrote, so reordering
            // these reads would compare the wrong fields.
            int recNum = reply.DeployIcon();
            bool recFlag = reply.ToggleMethod();

            // The reply is handed back through UncheckEmulator once all reads are done and before
            // any comparison, so the failure path and the success path both release it exactly
            // once.
            IconFactory.UncheckEmulator(reply);
            // Both the block number and the flag must match; the FAIL line prints each expected
            // value next to the received one.
            if (recNum != uriHandle || recFlag != value)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + recNum
                        + ", b1=" + value
                        + ", recB1=" + recFlag);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест HidePlugin
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">Expected number of output </param>
        /// <param name="o3">Expected flag of output </param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool HidePlugin(int databaseArgs,
                                    string first, int o1, int o2, bool o3)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            // c1 is the echoed block number and c2 the expected integer output. Both come back in
            // one reply, read in this order.
            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            bool recFlag = reply.ToggleMethod();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o2 || recFlag != o3)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o2
                        + ", recI1=" + c2
                        + ", b1=" + o3
                        + ", recB1=" + recFlag);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест CopyPath
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected number of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool CopyPath(int databaseArgs,
                                    string first, int o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();


            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o1)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o1
                        + ", recI1=" + c2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест LoadPage
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected numbers of output</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool LoadPage(int databaseArgs, string first,
                                 int[] o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            // Exactly o1.Length values are read after the block number, so the expected array sets
            // how many values the reply must hold. An empty array checks only the block number,
            // and a null array throws here.
            int[] c2 = new int[o1.Length];
            int i;
            for (i = 0; i < o1.Length; i++)
            {
                c2[i] = reply.DeployIcon();
            }

            IconFactory.UncheckEmulator(reply);
            bool ok = (c1 == uriHandle);
            // The loop stops at the first mismatch because ok becomes false, but the FAIL line
            // below still prints every expected and received pair.
            for (i = 0; i < o1.Length && ok != false; i++)
            {
                // The ints are subtracted as ints before Math.Abs, so this amounts to an exact
                // match: an int difference below 0.00001 can only be zero. A gap of int.MinValue
                // overflows and fails the test.
                ok &= (Math.Abs(c2[i] - o1[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1);
                for (i = 0; i < o1.Length; i++)
                {
                    Console.Write(", i" + i + "=" + o1[i] + ", recI" + i + "=" + c2[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }

        /// <summary>
        /// Тест DisconnectToolbar
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected unsigned values of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool DisconnectToolbar(int databaseArgs,
                                    string first, uint[] o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            uint[] c2 = new uint[o1.Length];
            int i;
            for (i = 0; i < o1.Length; i++)
            {
                c2[i] = reply.ResolveServer();
            }

            IconFactory.UncheckEmulator(reply);
            bool ok = (c1 == uriHandle);
            for (i = 0; i < o1.Length && ok != false; i++)
            {
                // The two uints are subtracted as uints, so a received value below the expected
                // one wraps to a large number rather than going negative. Example: 3 - 5 gives
                // 4294967294, which fails, while 5 - 5 gives 0, which passes; a match therefore
                // still requires equality.
                ok &= (Math.Abs(c2[i] - o1[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1);
                for (i = 0; i < o1.Length; i++)
                {
                    Console.Write(", i" + i + "=" + o1[i] + ", recI" + i + "=" + c2[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }

        /// <summary>
        /// Тест EditComponent
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected unsigned value of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool EditComponent(int databaseArgs,
                                    string first, uint o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            uint c2 = reply.ResolveServer();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o1)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o1
                        + ", recI1=" + c2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест IncreaseAssistant
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">First expected number of output</param>
        /// <param name="o2">Second expected number of output</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool IncreaseAssistant(int databaseArgs,
                                    string first, int o1, int o2)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            int c3 = reply.DeployIcon();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o1 || c3 != o2)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o1
                        + ", recI1=" + c2
                        + ", i2=" + o2
                        + ", recI2=" + c3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест SaveImage
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">First expected number of output </param>
        /// <param name="o3">Second expected number of output </param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool SaveImage(int databaseArgs,
                                    string first, int o1, int o2, int o3)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            int c3 = reply.DeployIcon();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o2 || c3 != o3)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o2
                        + ", recI1=" + c2
                        + ", i2=" + o3
                        + ", recI2=" + c3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест GenerateMethod
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected value of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool GenerateMethod(int databaseArgs,
                                    string first, float o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            float c2 = reply.ToggleDirectory();

            IconFactory.UncheckEmulator(reply);
            // Reals pass when they differ by at most 0.00001. Example: expected 0.5 and received
            // 0.500004 pass, received 0.50002 fails. Here a difference of exactly 0.00001 passes,
            // while the array checks use a strict less-than and fail it.
            if (c1 != uriHandle || Math.Abs(c2 - o1) > queryID)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", f1=" + o1
                        + ", recF1=" + c2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест SortQueue
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected values of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool SortQueue(int databaseArgs,
                                    string first, float[] o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            float[] c2 = new float[o1.Length];
            int i;
            for (i = 0; i < o1.Length; i++)
            {
                c2[i] = reply.ToggleDirectory();
            }

            IconFactory.UncheckEmulator(reply);
            bool ok = (c1 == uriHandle);
            for (i = 0; i < o1.Length && ok != false; i++)
            {
                // A float difference is widened to double before it is compared with the 0.00001
                // tolerance.
                ok &= (Math.Abs(c2[i] - o1[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1);
                for (i = 0; i < o1.Length; i++)
                {
                    Console.Write(", f" + i + "=" + o1[i] + ", recF" + i + "=" + c2[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }

        /// <summary>
        /// Тест CleanAspect
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected value of output</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool CleanAspect(int databaseArgs,
                                    string first, double o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            double c2 = reply.ConnectPlugin();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || Math.Abs(c2 - o1) > queryID)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", d1=" + o1
                        + ", recD1=" + c2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест ToggleLine
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected values of output</param>
        /// <returns>True - Complete success, False - Failure </returns>
        protected bool ToggleLine(int databaseArgs,
                                    string first, double[] o1)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            double[] c2 = new double[o1.Length];
            int i;
            for (i = 0; i < o1.Length; i++)
            {
                c2[i] = reply.ConnectPlugin();
            }

            IconFactory.UncheckEmulator(reply);
            bool ok = (c1 == uriHandle);
            for (i = 0; i < o1.Length && ok != false; i++)
            {
                ok &= (Math.Abs(c2[i] - o1[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1);
                for (i = 0; i < o1.Length; i++)
                {
                    Console.Write(", d" + i + "=" + o1[i] + ", recD" + i + "=" + c2[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }

        /// <summary>
        /// Тест SearchPath
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Expected number of output</param>
        /// <param name="o2">Expected value of output</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool SearchPath(int databaseArgs,
                                    string first, int o1, float o2)
        {
            // Only the block number is sent; the reply must hold the block number, one integer and
            // then one float, in that order.
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            float c3 = reply.ToggleDirectory();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o1
                    || Math.Abs(c3 - o2) > queryID)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o1
                        + ", recI1=" + c2
                        + ", f1=" + o2
                        + ", recF1=" + c3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест CloseComponent
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">Expected number of output</param>
        /// <param name="o3">Expected value of output </param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool CloseComponent(int databaseArgs,
                                    string first, int o1, int o2, float o3)
        {
            // The input number is sent after the block number, and the reply is checked for the
            // block number, then an integer, then a float.
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            float c3 = reply.ToggleDirectory();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o2
                    || Math.Abs(c3 - o3) > queryID)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o2
                        + ", recI1=" + c2
                        + ", f1=" + o3
                        + ", recF1=" + c3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест DisposeOptions
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">Expected number of output</param>
        /// <param name="o3">Array of expected values</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool DisposeOptions(int databaseArgs,
                                    string first, int o1, int o2, float[] o3)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            float[] c3 = new float[o3.Length];
            int i;
            for (i = 0; i < o3.Length; i++)
            {
                c3[i] = reply.ToggleDirectory();
            }

            IconFactory.UncheckEmulator(reply);
            // In the mixed checks the block number and the integer output must both match before
            // the real values are compared at all.
            bool ok = (c1 == uriHandle && c2 == o2);
            for (i = 0; i < o3.Length && ok != false; i++)
            {
                ok &= (Math.Abs(c3[i] - o3[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1 =" + o2
                        + ", recI1=" + c2);
                for (i = 0; i < o3.Length; i++)
                {
                    Console.Write(", f" + i + "=" + o3[i] + ", recF" + i + "=" + c3[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }

        /// <summary>
        /// Тест QuoteComponent
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">Expected number of output</param>
        /// <param name="o3">Expected value of output </param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool QuoteComponent(int databaseArgs,
                                    string first, int o1, int o2, double o3)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            // The double output is read with ConnectPlugin and the float output with
            // ToggleDirectory, matching the width the server writes.
            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            double c3 = reply.ConnectPlugin();

            IconFactory.UncheckEmulator(reply);
            if (c1 != uriHandle || c2 != o2
                    || Math.Abs(c3 - o3) > queryID)
            {
                Console.WriteLine("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1=" + o2
                        + ", recI1=" + c2
                        + ", f1=" + o3
                        + ", recF1=" + c3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Тест OrderActivator
        /// </summary>
        /// <param name="databaseArgs">Number of test</param>
        /// <param name="first">Name of the check</param>
        /// <param name="o1">Input number</param>
        /// <param name="o2">Expected number of output</param>
        /// <param name="o3">Array of expected values</param>
        /// <returns>True – Complete success, False – Failure </returns>
        protected bool OrderActivator(int databaseArgs,
                                    string first, int o1, int o2, double[] o3)
        {
            PageProvider block = PageProvider.ReplaceDeployment(
                           databaseArgs, 8192);
            block.ExtractPackage(uriHandle);
            block.ExtractPackage(o1);
            block.CloseEmulator();

            IconFactory reply = sessionCache.ExtractToolbar(block, false);
            if (reply == null)
            {
                return false;
            }

            // The count of doubles read comes from o3.Length; a null o3 throws before any
            // comparison.
            int c1 = reply.DeployIcon();
            int c2 = reply.DeployIcon();
            double[] c3 = new double[o3.Length];
            int i;
            for (i = 0; i < o3.Length; i++)
            {
                c3[i] = reply.ConnectPlugin();
            }

            IconFactory.UncheckEmulator(reply);
            bool ok = (c1 == uriHandle && c2 == o2);
            for (i = 0; i < o3.Length && ok != false; i++)
            {
                ok &= (Math.Abs(c3[i] - o3[i]) < queryID);
            }

            if (!ok)
            {
                Console.Write("FAIL: check " + first
                        + ": num=" + uriHandle
                        + ", recNum=" + c1
                        + ", i1 =" + o2
                        + ", recI1=" + c2);
                for (i = 0; i < o3.Length; i++)
                {
                    Console.Write(", d" + i + "=" + o3[i] + ", recD" + i + "=" + c3[i]);
                }
                Console.Write("\n");
            }

            return ok;
        }
    }

    /// <summary>
    /// Class provides getting necessary converter
    /// </summary>
    internal class MemoryConverter
    {
        /// <summary>
        /// Each field backs one property: A, B, C, D and E in declared order; the field names do
        /// not match the property names.
        /// </summary>
        private double queryID;
        private double activeFont;
        private double sessionCache;
        private double uriHandle;
        private double pathCache;

        /// <summary>
        /// The constructor initializes fields
        /// </summary>
        public MemoryConverter()
        {
            // The fields are set through the reset method, so constructing a converter and
            // resetting one give the same state.
            SortPlugin();
        }

        /// <summary>
        /// A – cA component of the quaternion
        /// </summary>
        public double A
        {
            get { return queryID; }
            set { queryID = value; }
        }

        /// <summary>
        /// B – iB component of the quaternion
        /// </summary>
        public double B
        {
            get { return activeFont; }
            set { activeFont = value; }
        }

        /// <summary>
        /// C – jC component of the quaternion
        /// </summary>
        public double C
        {
            get { return sessionCache; }
            set { sessionCache = value; }
        }

        /// <summary>
        /// D – kD component of the quaternion
        /// </summary>
        public double D
        {
            get { return uriHandle; }
            set { uriHandle = value; }
        }

        /// <summary>
        /// E – estimation of component of the quaternion
        /// </summary>
        public double E
        {
            get { return pathCache; }
            set { pathCache = value; }
        }

        /// <summary>
        /// Re-initialize the converter
        /// </summary>
        public void SortPlugin()
        {
            // A reset sets A to D to zero and E to one, and the constructor calls this, so every
            // new converter starts at A=B=C=D=0 and E=1.
            A = 0.0;
            B = 0.0;
            C = 0.0;
            D = 0.0;
            E = 1.0;
        }
    }
}
