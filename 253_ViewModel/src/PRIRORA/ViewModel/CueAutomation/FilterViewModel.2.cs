/*
 * Provides two global filter view models with identical row and column commands:
 * GlobalRecallViewModel works over RecallData and GlobalStoreViewModel over StoreData, both
 * inherited from GlobalFilterViewModel. Each SetGlobalCommand records the requested flag in its
 * own inherited field, m_recall or m_store, and then executes the matching inherited command with
 * a null parameter. The column methods visit every row for each requested column. The row methods
 * visit only the listed rows but cover every column held in that row's state. Each method hands
 * every (row, column, flag) to the inherited SetCommand, and a null list sends nothing.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
    using NetworkTypes;
    using System.Collections.Generic;

    /// <summary>
    /// View Model for the filter controls that affect all selections
    /// </summary>
    public class GlobalRecallViewModel : GlobalFilterViewModel
    {
        public GlobalRecallViewModel()
            : base()
        {           
        }

        /// <summary>
        /// The flag is stored before SetGlobalRecallCommand is executed, so anything the command
        /// reads from m_recall already holds the new value.
        /// </summary>
        protected override void SetGlobalCommand(bool action)
        {
            m_recall = action;       
                             
            SetGlobalRecallCommand.Execute(null);
        }

        /// <summary>
        /// Send an assigner state global column command
        /// </summary>
        /// <param name="columns"></param>
        public void SetColumn(List<AutoSection> columns)
        {
            // Sets each listed column to true in every recall row, whether or not that row's state
            // contains the column; a column listed twice is sent twice.
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        this.SetCommand(assignerRegularityData.GetRow, autoSection, true);
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global column reset command
        /// </summary>
        /// <param name="columns"></param>
        public void ResetColumn(List<AutoSection> columns)
        {
            // Same traversal as SetColumn, sending false for every listed column in every row.
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        this.SetCommand(assignerRegularityData.GetRow, autoSection, false);
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global column toggle command
        /// </summary>
        /// <param name="columns"></param>
        public void ToggleColumn(List<AutoSection> columns)
        {
            // Unlike SetColumn and ResetColumn, this toggles a column only in rows whose state
            // contains it. The new flag is the inverse of the stored value, so a row holding X as
            // true receives (row, X, false).
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        if (assignerRegularityData.GetColumnsState.ContainsKey(autoSection))
                        {
                            // The Hashtable value is unboxed to bool, so this expects the row to
                            // hold bool column values.
                            this.SetCommand(assignerRegularityData.GetRow, autoSection,
                                !(bool)assignerRegularityData.GetColumnsState[autoSection]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row command
        /// </summary>
        /// <param name="rows"></param>
        public void SetRow(List<AssignerRegularity> rows)
        {
            // Only rows whose AssignerRegularity is in the list are touched, matched with
            // List.Contains equality. Every column in that row's state is set to true, and columns
            // absent from the state are never sent.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row reset command
        /// </summary>
        /// <param name="rows"></param>
        public void ResetRow(List<AssignerRegularity> rows)
        {
            // Same selection as SetRow, sending false for each column of each listed row.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row toggle command
        /// </summary>
        /// <param name="rows"></param>
        public void ToggleRow(List<AssignerRegularity> rows)
        {
            // Example: a listed row with state {X: true, Y: false} sends (row, X, false) and (row,
            // Y, true), in the Hashtable's enumeration order; rows not in the list are skipped.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in RecallData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection,
                                !(bool)assignerRegularityData.GetColumnsState[autoSection]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// View Model for filter controls that affect all selections
    /// </summary>
    public class GlobalStoreViewModel : GlobalFilterViewModel
    {
        public GlobalStoreViewModel()
            : base()
        {            
        }

        /// <summary>
        /// Same as the recall version, but records the flag in m_store before executing
        /// SetGlobalStoreCommand.
        /// </summary>
        protected override void SetGlobalCommand(bool action)
        {
            m_store = action;
                        
            SetGlobalStoreCommand.Execute(null);
        }

        /// <summary>
        /// Send an assigner state global column command
        /// </summary>
        /// <param name="columns"></param>
        public void SetColumn(List<AutoSection> columns)
        {
            // The store column and row methods match the recall ones step for step, reading rows
            // from StoreData instead of RecallData.
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        this.SetCommand(assignerRegularityData.GetRow, autoSection, true);
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global column reset command
        /// </summary>
        /// <param name="columns"></param>
        public void ResetColumn(List<AutoSection> columns)
        {
            // Sends false for every listed column in every store row, whether or not the row's
            // state contains it.
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        this.SetCommand(assignerRegularityData.GetRow, autoSection, false);
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global column toggle command
        /// </summary>
        /// <param name="columns"></param>
        public void ToggleColumn(List<AutoSection> columns)
        {
            // Toggles a column only where the store row's state contains it, inverting the stored
            // bool.
            if (columns != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    foreach (AutoSection autoSection in columns)
                    {
                        if (assignerRegularityData.GetColumnsState.ContainsKey(autoSection))
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection,
                                !(bool)assignerRegularityData.GetColumnsState[autoSection]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row command
        /// </summary>
        /// <param name="rows"></param>
        public void SetRow(List<AssignerRegularity> rows)
        {
            // Touches only listed store rows, setting every column in their state to true.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row reset command
        /// </summary>
        /// <param name="rows"></param>
        public void ResetRow(List<AssignerRegularity> rows)
        {
            // Sends false for every column of each listed store row.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an assigner state global row toggle command
        /// </summary>
        /// <param name="rows"></param>
        public void ToggleRow(List<AssignerRegularity> rows)
        {
            // Inverts every column of each listed store row from its stored bool; rows not in the
            // list are skipped.
            if (rows != null)
            {
                foreach (DataPerAssignerRegularity assignerRegularityData in StoreData)
                {
                    if (rows.Contains(assignerRegularityData.GetRow))
                    {
                        foreach (AutoSection autoSection in assignerRegularityData.GetColumnsState.Keys)
                        {
                            this.SetCommand(assignerRegularityData.GetRow, autoSection,
                                !(bool)assignerRegularityData.GetColumnsState[autoSection]);
                        }
                    }
                }
            }
        }
    }
}
