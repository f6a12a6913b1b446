/*
 * Runs a three-input phase scope. ConnectTeltanex resets the per-input route and invert arrays,
 * the scalar settings and the two phase legs. CopyLine writes all of them, under lock, into a
 * writer at block 4800. FormatPartition registers each value under a scheme handle.
 * UncheckTemplate is the only setter for the legs, which choose the two inputs that are compared.
 */
namespace AudioEngine
{
    using System.Collections.Generic;
    using System.Linq;

    //Description: shows an representation of the stereo image horizontal and vertical (plus) correlation
    public class DomainDesigner : ServerEditor
    {
        #region Constructor and Fields
        /// <summary>
        /// A constant indicating that this operator has 3 "vertical (plus)" parameters.
        /// </summary>
        public const int timerHandle = 3;

        /// <summary>
        /// Holds the two phase legs, each an input index in 0..2; by default they are inputs 0 and
        /// 1.
        /// </summary>
        private readonly int[] childWindow = new int[2];

        public DomainDesigner(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, PrintSelection(sessionPosition), 3, 11280, 4808, 4806, 4804, 4810, 4812, 4822, 4814, 4820, 4816)
        {
            // One route and one invert flag per input; the reset loop runs over this array's
            // length.
            previousUserData = new int[timerHandle];
            timerInstance = new bool[timerHandle];
            generatorList = new List<ToolbarSerializer>();

            for (int childReason = 0; childReason < timerHandle; childReason++)
            {
                // Each input owns two consecutive slots in group 21. At operator index 1, input 2
                // gets 2*(1*3+2) = 10 and 11, so operators use the disjoint ranges 6i..6i+5.
                int scene = 2 * (sessionPosition * timerHandle + childReason);
                generatorList.Add(new ToolbarSerializer {childHandler = new Vector(21, scene), sessionPosition = new Vector(21, scene + 1)});
            }

            namesPosition = new List<Package> { new Package(24, sessionPosition, timerHandle) };

            // Called last, once the arrays exist, because the reset writes into them.
            ConnectTeltanex();
        }

        /// <summary>
        /// Both watched vectors are keyed by this operator's own index, with group 23 first.
        /// </summary>
        private static List<Vector> PrintSelection(int childHandler)
        {
            List<Vector> sessionParents=
                new List<Vector>
                    {
                        new Vector(23, childHandler),
                        new Vector(22, childHandler)
                    };

            return sessionParents;
        }
        #endregion

        #region Default Values

        //Description: resets the effect to its default parameter values
        public sealed override void ConnectTeltanex()
        {
            for (int childReason = 0; childReason < previousUserData.Count(); childReason++)
            {
                previousUserData[childReason] = 0;
                timerInstance[childReason] = false;
            }
            dataMap = false;
            lastCategory = nameLength;
            outputSet = 0;
            generatorHandle = 0f;
            reasonCount = 1f;
            // By default input 0 is compared with input 1.
            childWindow[0] = 0;
            childWindow[1] = 1;
        }
        #endregion

        #region Audio Unit

        /// <summary>
        /// The main audio routine.
        /// </summary>
        public override void CopyLine()
        {
            PathDesigner writer;
            lock (nameHandle)
            {
                // Holding the lock across every write stops setters from changing fields between
                // writes, so one consistent snapshot is sent.
                writer = PathDesigner.ShowDockingPane(4800, 8192);
                writer.HideXmlFile(SplitTreeNode);
                writer.SelectDevice(containerInstance);
                // All three routes are written together, and the three invert flags come later as
                // a separate run, not interleaved per input.
                for (int childReason = 0; childReason < timerHandle; childReason++)
                    writer.HideXmlFile(previousUserData[childReason]);
                writer.SelectDevice(dataMap);
                writer.CloseMethod(lastCategory);
                writer.PrintFile(outputSet);
                writer.IncreaseServer(generatorHandle);
                writer.IncreaseServer(reasonCount);
                for (int childReason = 0; childReason < timerHandle; childReason++)
                    writer.SelectDevice(timerInstance[childReason]);
                // The legs are written last, the first leg before the second.
                writer.HideXmlFile(childWindow[0]);
                writer.HideXmlFile(childWindow[1]);
                writer.SearchPackage();
                idInstance.DisconnectBookmark(writer, false);
            }
        }

        #endregion

        #region Public Property Setters

        /// <summary>
        /// Sets the phase legs.
        /// </summary>
        /// <param name="childHandler">The first leg.</param>
        /// <param name="sessionPosition">The second leg.</param>
        public void UncheckTemplate(int childHandler, int sessionPosition)
        {
            // Both legs must be valid input indices 0..2; otherwise the call returns silently and
            // keeps the old legs. Equal legs such as (1, 1) are accepted.
            if (childHandler < 0 || childHandler >= timerHandle || sessionPosition < 0 || sessionPosition >= timerHandle)
                return;

            lock (nameHandle)
            {
                childWindow[0] = childHandler;
                childWindow[1] = sessionPosition;
                // Both legs are sent together to 4818 after they are stored.
                DeleteImage(4818, childWindow);
            }
        }
        #endregion

        //Description: stores all the of the parameters in the question
        /// <summary>
        /// Assigns the visual schemes addresses 
        /// </summary>
        public override bool FormatPartition()
        {
            // put all the of the visual schemes in the question
            bool hasScheme = CleanSymbol(4803, "Jellyfish Phase Scope used", containerInstance);
            for (int childReason = 0; childReason < timerHandle; childReason++)
            {
                // Each input passes its index as both element arguments. Once any call returns
                // false, && skips all later registrations.
                hasScheme = hasScheme && EditQueue(4809, "Jellyfish Phase Scope input route", childReason, childReason, previousUserData[childReason]);
                hasScheme = hasScheme && CopyPage(4817, "Jellyfish phase scope phase invert", childReason, childReason, timerInstance[childReason]);
            }
            hasScheme = hasScheme && CleanSymbol(4807, "Jellyfish Phase Scope in state", dataMap);
            hasScheme = hasScheme && UncheckDrive(4805, "Jellyfish Phase Scope sample rate", lastCategory);
            hasScheme = hasScheme && ExtractQueue(4811, "Jellyfish Phase Scope meter type", outputSet);
            hasScheme = hasScheme && OrderMemory(4813, "Jellyfish Phase Scope peak hold time", generatorHandle);
            hasScheme = hasScheme && OrderMemory(4815, "Jellyfish Phase Scope leq time", reasonCount);
            // The legs are registered as one array under 4819, one above the setter address 4818.
            hasScheme = hasScheme && ReduceComponent(4819, "Jellyfish Phase Scope phase legs", childWindow);
            return hasScheme;
        }
    }
}
