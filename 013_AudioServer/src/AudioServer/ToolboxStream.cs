using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// An instance of this class is the base class of both input and output AssignerGroupConnections for a link.  It defines ResetFunction behavior common
    /// to both of the input and output connections.
    /// </summary>
    class ToolboxStream
    {
        /// <summary>
        /// A reference to the top level GenericFunction which represents this connection between 2 groups.
        /// </summary>
        private readonly SolutionSettings m_parentBlock;

        /// <summary>
        /// Index of the input in the input group of this assigner group connection.
        /// </summary>
        private readonly int m_inputIndex;

        /// <summary>
        /// Index of the output in the output group of this assigner group connection.
        /// </summary>
        private readonly int m_outputIndex;

        /// <summary>
        /// The boolean attribute for enabling or disabling this connection.  Each connection has this, which serves to control whether its member generic functions are valid or not.
        /// </summary>
        private readonly DomainProvider m_enableFunction;

        /// <summary>
        /// The real attribute which contains the gain in dB between this connection's input and output.  Only meaningful for analog connections; each connection has this, which serves to control whether its member generic functions are valid or not.
        /// </summary>
        private readonly AssistantManager m_gainFunction;

        /// <summary>
        /// This flag needs to be kept in sync with the value of ClosePartition.  We need to re-assign member assigner functions when this changes.
        /// </summary>
        private bool m_showLegends;

        /// <summary>
        /// A connection has the configurable attribute that it can be switched.  This ctor configures the assigner function to match the state represented by this object.
        /// It is usual to have two objects of this type exist concurrently; they represent the input group and the output group that go together to make a link.
        /// </summary>
        /// <param name="prefix">The string prefix for the AssignerFunction attributes to be exposed by this class for the control points of the GenericFunction.  Literally the text that the UI uses to look up this AssignerFunction's attributes.</param>
        /// <param name="regularity">The granularity of the new AssignerFunction objects.</param>
        /// <param name="index">An integer to differentiate this object from others of the same type and granularity.</param>
        /// <param name="inputIndex">An integer which the GUI uses to identify the input of this portion of a connection.</param>
        /// <param name="outputIndex">An integer which the GUI uses to identify the output of this portion of a connection.</param>
        /// <param name="parentBlock">The GenericFunction which owns this connection.</param>
        public ToolboxStream(string prefix, AssignerRegularity regularity, int index, int inputIndex, int outputIndex, SolutionSettings parentBlock)
        {
            // The indices are stored before the functions are created, because the function names
            // are built from InputIndex and OutputIndex.
            this.m_parentBlock = parentBlock;
            this.m_inputIndex = inputIndex;
            this.m_outputIndex = outputIndex;

            // Create the 2 assigner functions
            ParentBlock.StoreFunction(m_enableFunction = new DomainProvider(prefix + ".XP." + InputIndex + "." + OutputIndex + ".In", regularity, index, 0, this));
            // Both functions get names of the form prefix.XP.input.output, with ".In" or ".Gain"
            // on the end. For example, prefix "M", input 2 and output 5 give "M.XP.2.5.In".
            ParentBlock.StoreFunction(m_gainFunction = new AssistantManager(prefix + ".XP." + InputIndex + "." + OutputIndex + ".Gain", regularity, index, 0, this));

            // Ensure that the assigner functions we just created for our ParentBlock are the right ones.
            UpdateAssignerFunctions();
        }

        /// <summary>
        /// The GenericFunction which is our ParentBlock; our owner who manages our life and termination.
        /// </summary>
        public SolutionSettings ParentBlock
        {
            get { return m_parentBlock; }
        }

        /// <summary>
        /// Our input's index.  Together with OutputIndex these form a unique pair to identify the input and output respectively.
        /// </summary>
        public int InputIndex
        {
            get { return m_inputIndex; }
        }

        /// <summary>
        /// Our output's index.  Together with InputIndex these form a unique pair to identify the input and output respectively.
        /// </summary>
        public int OutputIndex
        {
            get { return m_outputIndex; }
        }

        /// <summary>
        /// True if our connection is enabled; false if it is disabled.
        /// </summary>
        public bool ChangeVector
        {
            // This reads the live value of the enable function and does not cache it, so it always
            // reflects the value currently held.
            get { return m_enableFunction.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// Our connection's gain in dB.  Remember that gain is only applicable to analog matrices, and not A2A or A2D matrices.
        /// </summary>
        public double DeleteStub
        {
            // This is read straight from the gain function, so it is a plain number in dB with no
            // check on whether the matrix is analog.
            get { return m_gainFunction.CurrentRealValue.RealValue; }
        }

        /// <summary>
        /// The flag controlling whether we are going to display our switch attributes names rather than a generic name like "1".
        /// </summary>
        public bool ClosePartition
        {
            get { return m_showLegends; }
            // The two assigner functions are reconfigured only when the flag actually changes, so
            // setting it to the value it already has costs nothing.
            set
            {
                if (m_showLegends != value)
                {
                    m_showLegends = value;

                    // Reconfigure our assigner functions
                    UpdateAssignerFunctions();
                }
            }
        }

        /// <summary>
        /// This method is called to reconfigure the two assigner functions of this AssignerGroupConnection, with respect to our current ClosePartition flag.
        /// </summary>
        private void UpdateAssignerFunctions()
        {
            // Reconfigure
            ((DisableableAssignerFunction)(m_enableFunction.GenericAssignerFunction)).SetValidity(m_showLegends);
            ((DisableableAssignerFunction)(m_gainFunction.GenericAssignerFunction)).SetValidity(m_showLegends);

            // This is Update, but I have to replace because the assigner needs to use the labels in the line above
            if (m_showLegends)
            {
                // When legends are shown, each function is made valid and gets its own legends.
                // Otherwise both are made invalid and fall back to the parent block's shared
                // legends.
                m_enableFunction.GenericAssignerFunction.ReplaceLegends(DomainProvider.idHandleAndcurrentKeywords, true);
                m_gainFunction.GenericAssignerFunction.ReplaceLegends(m_gainFunction.DefaultLegends, true);
            }
            else
            {
                m_enableFunction.GenericAssignerFunction.ReplaceLegends(SolutionSettings.handlerIDAndcurrentKeywords, true);
                m_gainFunction.GenericAssignerFunction.ReplaceLegends(SolutionSettings.handlerIDAndcurrentKeywords, true);
            }
        }
    }
}
