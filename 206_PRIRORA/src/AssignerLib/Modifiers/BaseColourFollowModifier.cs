using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Modifiers
{
    /// <summary>
    /// Passes the base colour of a leading function to the following functions.
    /// </summary>
    public class BaseColourFollowModifier
    {
        private readonly AssignerFunction[] m_colourFollowingFunctions;

        /// <summary>
        /// Base colour modifier constructor.
        /// </summary>
        /// <param name="colourFollowingFunctions">Functions to receive colour updates.</param>
        /// <param name="colourLeadingFunctionName">Function to leader colour changes.</param>
        /// <param name="colourLeadingfunctionRegularity">Leader function regularity.</param>
        /// <param name="colourLeadingFunctionRegular">Leader function regular.</param>
        /// <param name="colourLeadingFunctionIndex">Leader function index.</param>
        /// <param name="colourLeadingFunctionLocation">Leaded function location.</param>
        public BaseColourFollowModifier(AssignerFunction[] colourFollowingFunctions, string colourLeadingFunctionName, AssignerRegularity colourLeadingfunctionRegularity, int colourLeadingFunctionRegular, int colourLeadingFunctionIndex, AssignerFunctionLocation colourLeadingFunctionLocation)
        {
            m_colourFollowingFunctions = colourFollowingFunctions;
            // A separate control named after the leader plus ".Control" is assigned to the leading
            // function, so its prepare data can be observed.
            EventAssignerControl ctrl = new EventAssignerControl(colourLeadingFunctionName + ".Control", colourLeadingfunctionRegularity, colourLeadingFunctionRegular, colourLeadingFunctionIndex); 
            FunctionId func = new FunctionId(colourLeadingFunctionName, colourLeadingfunctionRegularity, colourLeadingFunctionRegular, colourLeadingFunctionIndex);
            Assigner.TheAssigner.AssignById(ctrl, func, colourLeadingFunctionLocation);
            // Each prepare on the leading function pushes its base colour to the followers.
            ctrl.PrepareChanged += new EventHandler<PrepareEventArgs>(PassAssignablePrepare);
        }

        private void PassAssignablePrepare(object sender, PrepareEventArgs e)
        {
            // Every follower receives the same colour in array order; a null array or element
            // throws here.
            foreach (var follower in m_colourFollowingFunctions)
                follower.SetBaseColour(e.BaseColour, true);
        }
    }
}
