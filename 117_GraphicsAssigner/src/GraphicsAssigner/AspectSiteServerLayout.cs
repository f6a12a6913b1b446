using PRIRORA.NetworkTypes;

/*******************************************
 * 
 * NAME             :   AspectSiteServerLayout
 * 
 * DESCRIPTION      :   This class implements a Sandbox holding a range of numeric values
 *                      of one Regularity.
 * 
 * ******************************************/
namespace GraphicsAssigner
{
    /*******************************************
     * 
     * NAME             :   AspectSiteServerLayout
     * 
     * DESCRIPTION      :   This class implements a Sandbox holding a range of numeric values
     *                      of one Regularity.
     * 
     * ******************************************/
    public class AspectSiteServerLayout : TeltanexEventArgs
    {
        /// <summary>
        /// The Regularity is fixed at construction. SaveMenu rejects values of any other
        /// Regularity.
        /// </summary>
        private readonly AssignerRegularity _variantClient; //Regularity of the Range

        private readonly int _taskMap; //From-Value inside the range
        private readonly int _syncMark; //To-Value inside the range

        //Construct a Sandbox for all Numerical Sources
        /*******************************************
         * 
         * NAME             :   AspectSiteServerLayout
         * 
         * DESCRIPTION      :   This Function is the Constructor for the AspectSiteServerLayout Class.
         * 
         * INPUT            :   Regularity Searching
         * 
         * PROCESSING       :   Uses the full range of the given Regularity.
         * 
         * OUTPUT           :   None.
         * 
         * *****************************************/
        public AspectSiteServerLayout(AssignerRegularity navToken)
            : this(navToken, navToken.Min(), navToken.Max())
        {
            //Nothing Here
        }

        //Construct a Sandbox for Numerical Sources
        /*******************************************
         * 
         * NAME             :   AspectSiteServerLayout
         * 
         * DESCRIPTION      :   This Function is the Constructor for the AspectSiteServerLayout Class.
         * 
         * INPUT            :   Regularity, From-Value and To-Value
         * 
         * PROCESSING       :   Stores the given Values, limited to the given Regularity.
         * 
         * OUTPUT           :   None.
         * 
         * *****************************************/
        public AspectSiteServerLayout(AssignerRegularity navToken, int propMap, int registerSite)
        {
            _variantClient = navToken;

            // The From-Value is only raised to Min and never lowered to Max. If it lies above Max,
            // the check below raises the To-Value past Max as well.
            if (propMap < navToken.Min())
            {
                propMap = navToken.Min();
            }

            if (registerSite > navToken.Max())
            {
                registerSite = navToken.Max();
            }

            // Clamping the To-Value to the From-Value keeps the range non-empty, so
            // GenerateOutline always returns at least 1. With Min 0, Max 10 and From 12, To 3: To
            // becomes 3, then 12, giving one value.
            if (registerSite < propMap)
            {
                registerSite = propMap;
            }

            _taskMap = propMap;
            _syncMark = registerSite;
        }

        /// <summary>
        /// These events are declared for the interface but keep no handlers, so subscribing has no
        /// effect and nothing is ever raised.
        /// </summary>
        event DiskFactoryServerLayout TeltanexEventArgs.handlerDisposed
        {
            add { }
            remove { }
        }
        event WindowSiteServerLayout TeltanexEventArgs.TestClient
        {
            add { }
            remove { }
        }
        event TreeNodeInvokerServerLayout TeltanexEventArgs.RebuildNetwork
        {
            add { }
            remove { }
        }
        /*******************************************
         * 
         * NAME             :   DisconnectEditor
         * 
         * DESCRIPTION      :   This Function is used to set the output Values of the Source.
         * 
         * INPUT            :   Counter - Value inside the Sandbox
         *                      outData - Numeric Output
         *                      outReg - Regularity of Numeric Output
         * 
         * PROCESSING       :   Sets the Outputs.
         * 
         * OUTPUT           :   bool Value if Operation was executed
         * 
         * *****************************************/
        public bool DisconnectEditor(int displayFlip, out int viewerLog, out AssignerRegularity scheduleValue)
        {
            scheduleValue = _variantClient;
            // A position is valid from 0 up to one below the length. Outside that range the output
            // is 0 and the result is false, but the Regularity is still set.
            if ((displayFlip < 0) || (displayFlip >= GenerateOutline()))
            {
                viewerLog = 0;
                return false;
            }

            // The position is an offset from the From-Value. With From 5, position 2 returns 7.
            viewerLog = _taskMap + displayFlip;
            return true;
        }

        /*******************************************
         * 
         * NAME             :   GenerateOutline
         * 
         * DESCRIPTION      :   This Function is used to get the Length of the Sandbox.
         * 
         * INPUT            :   None
         * 
         * PROCESSING       :   Gets the Length of the Sandbox
         * 
         * OUTPUT           :   Number of Values inside the Sandbox
         * 
         * *****************************************/
        public int GenerateOutline()
        {
            // The length is inclusive of both ends. From 5 and To 9 give 5 values, at positions 0
            // to 4.
            return _syncMark - _taskMap + 1;
        }

        /*******************************************
         * 
         * NAME             :   ClearMenu
         * 
         * DESCRIPTION      :   This Function is used to get the To-Value
         *                      and the Regularity of the Sandbox.
         * 
         * INPUT            :   outLength - To-Value of the Sandbox
         *                      outReg - Regularity of the Sandbox
         * 
         * PROCESSING       :   Sets the Outputs
         * 
         * OUTPUT           :   Always true
         * 
         * *****************************************/
        public bool ClearMenu(out int optNode, out AssignerRegularity propDisplay)
        {
            propDisplay = _variantClient;
            // This returns the To-Value itself, not the length as GenerateOutline does.
            optNode = _syncMark;
            return true;

        }

        /*******************************************
         * 
         * NAME             :   SaveMenu
         * 
         * DESCRIPTION      :   This Function is used check, if the Value to insert,
         *                      is a valid value inside the Sandbox
         * 
         * INPUT            :   newStep - Minimum Position
         *                      curStep - Current Value
         *                      curReg - Regularity of the Value used for the Method
         * 
         * PROCESSING       :   Gets the Position of the Value inside the Sandbox
         * 
         * OUTPUT           :   Position of the Value. -1, if the Value is not valid
         * 
         * *****************************************/
        public int SaveMenu(int optNode, int curStep, AssignerRegularity curReg)
        {
            // Regularity must be the same
            if (curReg != _variantClient)
            {
                return -1;
            }

            // Value must be in Range
            if ((curStep < _taskMap) || (curStep > _syncMark))
            {
                return -1;
            }

            // The offset is the inverse of DisconnectEditor. With From 5 and value 7 it gives
            // position 2.
            int newPos = curStep - _taskMap;
            
            // Positions before the given minimum are rejected, so a caller can step forward only
            // from its current position. A minimum of 0 accepts any value in range.
            if (newPos >= optNode)
            {
                return newPos;
            }

            return -1;
        }

        /*******************************************
         * 
         * NAME             :   IncreaseWindow
         * 
         * DESCRIPTION      :   This Function is used to get the next value.
         *                      Unused.
         * 
         * INPUT            :   None
         * 
         * PROCESSING       :   None
         * 
         * OUTPUT           :   Always -1
         * 
         * *****************************************/
        public int IncreaseWindow()
        {
            // This always returns -1 because the range never yields a next value.
            return -1;
        }
    }//end of class
}//end of namespace
