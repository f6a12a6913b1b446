using System.Security.Cryptography;
using System.ServiceModel;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// This is a special assigner function that we use to 
    /// display messages or values on a client's surface that are not associated with a particular 
    /// assigner function. It has a dummy assigner function ID (zero) which we use to recognise it.
	/// This class is very like a normal assigner function.
	/// This class is not normally accessed by user code.
    /// </summary>
    internal class DummyAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Constructor. The function has no handicap, no surface, and is never an interactive function.
        /// </summary>
        internal DummyAssignerFunction()
            : base(CommonFunctionIds.NoFunctionId, DisplayAs.Neutral, null, InputValidity.NeverAccept, OutputValidity.NoOutput, DisplayUnits.Default,
            LedColourType.None, true)
        {
        }

        /// <summary>
        /// There is no dummy input method.
        /// Dummy assigner functions never get input values,
        /// because they are the ones that produce the values on the surface
        /// </summary>
        /// <param name="e">not used</param>
        protected internal override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Reset the touch control for the dummy assigner function
        /// </summary>
        protected override void CollatePrepareData()
        {
            // The base class builds PrepareData first; ResetTouch then adjusts that result.
            base.CollatePrepareData();
            ResetTouch(PrepareData);
        }
    }
}
