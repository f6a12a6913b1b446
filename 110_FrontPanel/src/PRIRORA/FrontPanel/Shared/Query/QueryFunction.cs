using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Query;

namespace PRIRORA.FrontPanel.Shared.Query
{
    /// <summary>
    /// QueryFunction
    /// </summary>
    public class QueryFunction:DisableableAssignerFunction
    {
        private bool _queryInitialized;

        /// <summary>
        /// Constructor.
        /// </summary>
        public QueryFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
        {
            SetInputValidity(InputValidity.InputValid, true);
            SetOutputValidity(OutputValidity.OutputValid, true);
            SetBaseColour(LedColourType.NotSet, true);
            // Starts disabled until the PathInUse helper reports the path is on.
            SetEnable(FunctionEnableState.Disabled);

            // Then the helper control that hides the pane.
            AutoEventAssignerControl aeac = new AutoEventAssignerControl("QueryFunction_HelperCtrl", AssignerRegularity.PerAutomatic);
            // The button is enabled only while the PathInUse LED for this channel is on, so the
            // button lights only while its path is in use.
            aeac.DisplayChanged += OnPathInUseChanged;
            Assigner.TheAssigner.AssignByName(aeac, "PathInUse", regularity, regular, 0);

            // Registering lets the manager call EndQuery and StartQuery on this button.
            Singleton<QueryManager>.Instance.RegisterQueryFunction(this);
        }

        /// <summary>
        /// Non-LED display values are ignored and leave the enable state as it is.
        /// </summary>
        private void OnPathInUseChanged(object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs ledValue)
            {
                SetEnable(ledValue.LedStatus == LedStatus.On ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
            }
        }
        /// <summary>
        /// Marks the query as ended and turns the LED off, so the next press starts a new query.
        /// </summary>
        internal void EndQuery()
        {
            _queryInitialized = false;
            SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// Marks the query as running and flashes the LED, so the next press ends it.
        /// </summary>
        internal void StartQuery()
        {
            _queryInitialized = true;
            SendToDisplays(LedValueEventArgs.Flash);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events do anything.
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                return;
            }

            // Now tile info.
            TileSwitchValueEventArgs tileInfo = e as TileSwitchValueEventArgs;
            // A switch event arriving from a tile where query buttons are disabled is ignored, so
            // it neither toggles nor ends a query.
            if (tileInfo != null && Singleton<QueryManager>.Instance.AreQueryButtonsDisabledOnTile(tileInfo.OriginatingTileInfo.TileId))
            {
                return;
            }

            switch (switchValue.SwitchValue)
            {
                case SwitchEventType.Press:
                    // A manual press toggles, so a second press ends the query started by the
                    // first.
                    _queryInitialized = !_queryInitialized;
                    break;
                case SwitchEventType.On:
                    _queryInitialized = true;
                    break;
                case SwitchEventType.Off:
                    // An auto release when no query is running is dropped, so no Unquery is sent
                    // for a query this button never started.
                    if (!_queryInitialized)
                    {
                        return;
                    }
                    _queryInitialized = false;
                    break;
                default:
                   return;
            }

            if (_queryInitialized)
            {
                // Events without tile info query with a null tile id rather than a tile of their
                // own.
                int? tileId = (tileInfo == null) ? null : (int?)tileInfo.OriginatingTileInfo.TileId;
                RegularAndRegularity query = new RegularAndRegularity(Regularity, Regular);
                Singleton<QueryManager>.Instance.Query(query, tileId);
            }
            else
            {
                Singleton<QueryManager>.Instance.Unquery();
            }
        }
    }



    /// <summary>
    /// QueryHoldFunction
    /// </summary>
    public class QueryHoldFunction : DisableableAssignerFunction
    {
        private bool _queryInitialized;

        /// <summary>
        /// Constructor.
        /// </summary>
        public QueryHoldFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
        {
            SetInputValidity(InputValidity.InputValid, true);
            SetOutputValidity(OutputValidity.OutputValid, true);
            SetBaseColour(LedColourType.NotSet, true);
            // Starts disabled until the PathInUse helper reports the path is on.
            SetEnable(FunctionEnableState.Disabled);

            // Then the helper control that hides the pane.
            AutoEventAssignerControl aeac = new AutoEventAssignerControl("QueryPHFunction_HelperCtrl", AssignerRegularity.PerAutomatic);
            // Same PathInUse gating as QueryFunction, through its own helper control.
            aeac.DisplayChanged += OnPathInUseChanged;
            Assigner.TheAssigner.AssignByName(aeac, "PathInUse", regularity, regular, 0);

            Singleton<QueryManager>.Instance.RegisterQueryHoldFunction(this);
        }

        private void OnPathInUseChanged(object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs ledValue)
            {
                SetEnable(ledValue.LedStatus == LedStatus.On ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
            }
        }
        /// <summary>
        /// Clears the toggle so the next press starts a held query again.
        /// </summary>
        internal void EndQuery()
        {
            _queryInitialized = false;
            SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// Sets the toggle so the next press ends the held query.
        /// </summary>
        internal void StartQuery()
        {
            _queryInitialized = true;
            SendToDisplays(LedValueEventArgs.Flash);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events do anything.
            // Tile related
            TileSwitchValueEventArgs tileInfo = e as TileSwitchValueEventArgs;
            // Only tile switch events are acted on here; a plain switch event has no tile id to
            // hold the query on.
            if (tileInfo == null)
            {
                return;
            }

            if (tileInfo.SwitchValue != SwitchEventType.Press)
            {
                return;
            }

            // Each press toggles between starting a held query and ending it; releases and auto
            // events are ignored.
            _queryInitialized = !_queryInitialized;

            if (_queryInitialized)
            {
                int tileId = tileInfo.OriginatingTileInfo.TileId;
                RegularAndRegularity query = new RegularAndRegularity(Regularity, Regular);

                ShowMode showMode = Singleton<QueryManager>.Instance.GetShowMode(Regularity);
                // Unlike QueryFunction, this passes the tile id, the hold mode and the show mode
                // for the channel's regularity.
                Singleton<QueryManager>.Instance.Query(query , tileId, QueryMode.Compressed ,showMode,true);
            }
            else
            {
                Singleton<QueryManager>.Instance.Unquery();
            }
        }
    }
}
