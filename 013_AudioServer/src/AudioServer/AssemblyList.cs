/*
 * Holds two nullable values, an integer index and three flags, and routes changes either to a
 * LineTable entry or straight to the DeploymentContext. When active (SelectQueue) with index 0,
 * the two values go to the owner through BuildAssistant and FreeCondition. When active with a
 * non-zero index, the LineTable is asked to refresh that index through ConnectEmulator. Every
 * setter acts only on a real change of value. The constructor passes this instance to the
 * LineTable and subscribes to the owner's currentKeywords event, so owner changes re-run the same
 * routing.
 */
namespace AudioServer
{
    internal class AssemblyList
    {
        private readonly LineTable _lineTable;
        private DeploymentContext _dspOwner;
        private int? _primaryValue;
        private int? _secondaryValue;
        private int _index;
        private bool _active;
        /// <summary>
        /// Both flags start true and _active starts false, so nothing is pushed anywhere until
        /// SelectQueue is first set to true.
        /// </summary>
        private bool _firstFlag = true;
        private bool _secondFlag = true;

        public AssemblyList(LineTable lineTable, DeploymentContext dspOwner)
        {
            _lineTable = lineTable;
            DspOwner = dspOwner;
            // The LineTable receives this instance before the event subscription is made, so an
            // owner event cannot fire before that call.
            _lineTable.FreeCondition(this);
            DspOwner.currentKeywords += OnDspOwnerChanged;
        }

        public DeploymentContext DspOwner
        {
            get { return _dspOwner; }
            private set { _dspOwner = value; }
        }

        private bool IsUnassigned
        {
            // Index 0 means no LineTable entry is in use; while active, values then bypass the
            // LineTable and go directly to the owner.
            get { return _index == 0; }
        }

        /// <summary>
        /// Both values are always stored but only forwarded when active and unassigned; with a
        /// non-zero index they are held until the index returns to 0 or the owner event fires.
        /// </summary>
        public void ClearView(int? primaryValue, int? secondaryValue)
        {
            _primaryValue = primaryValue;
            _secondaryValue = secondaryValue;
            if (SelectQueue && IsUnassigned)
            {
                DspOwner.BuildAssistant(_primaryValue);
                DspOwner.FreeCondition(_secondaryValue);
            }
        }

        public bool ClearStore
        {
            get { return _firstFlag; }
            set
            {
                if (_firstFlag != value)
                {
                    _firstFlag = value;
                    if (SelectQueue && !IsUnassigned)
                    {
                        _lineTable.ConnectEmulator(_index);
                    }
                }
            }
        }

        public bool CloneView
        {
            get { return _secondFlag; }
            set
            {
                if (_secondFlag != value)
                {
                    _secondFlag = value;
                    if (SelectQueue && !IsUnassigned)
                    {
                        _lineTable.ConnectEmulator(_index);
                    }
                }
            }
        }

        public int AllocateImage
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    // The previous index is refreshed first, even when inactive, so the entry
                    // being left is updated. Moving from 3 to 0 while active refreshes entry 3,
                    // then sends the stored values to the owner.
                    int previousIndex = _index;
                    _index = value;
                    _lineTable.ConnectEmulator(previousIndex);
                    if (!SelectQueue)
                    {
                        return;
                    }
                    if (IsUnassigned)
                    {
                        DspOwner.BuildAssistant(_primaryValue);
                        DspOwner.FreeCondition(_secondaryValue);
                        return;
                    }
                    _lineTable.ConnectEmulator(_index);
                }
            }
        }

        public bool SelectQueue
        {
            get { return _active; }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    // The refresh runs on both activation and deactivation, and also when the
                    // index is 0.
                    _lineTable.ConnectEmulator(_index);
                    if (SelectQueue && IsUnassigned)
                    {
                        DspOwner.BuildAssistant(_primaryValue);
                        DspOwner.FreeCondition(_secondaryValue);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same routing as the index setter but has no previous index to refresh.
        /// </summary>
        private void OnDspOwnerChanged()
        {
            if (!SelectQueue)
            {
                return;
            }
            if (IsUnassigned)
            {
                DspOwner.BuildAssistant(_primaryValue);
                DspOwner.FreeCondition(_secondaryValue);
                return;
            }
            _lineTable.ConnectEmulator(_index);
        }
    }
}
