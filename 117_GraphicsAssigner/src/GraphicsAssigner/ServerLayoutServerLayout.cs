using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System;
using System.Linq;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Server layout held as a list of functions.
    /// </summary>
    public class ServerLayoutServerLayout : TeltanexEventArgs
    {
        /// <summary>
        /// Number of entries in one bank.
        /// </summary>
        private const int BankSize = 12;

        /// <summary>
        /// Orders banks by their number.
        /// </summary>
        private static Comparison<BankMetadata> bankComparison;

        /// <summary>
        /// Server layout.
        /// </summary>
        private List<RegularAndRegularity> layout;
        
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="GraphicsAssigner.ServerLayoutServerLayout"/> class.
        /// </summary>
        public ServerLayoutServerLayout()
        {
            // The list starts empty, so adding and padding can run before any banks are loaded.
            this.Regulars = new List<RegularAndRegularity>();
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="GraphicsAssigner.ServerLayoutServerLayout"/> class.
        /// </summary>
        /// <param name="functions">Functions.</param>
        public ServerLayoutServerLayout(List<RegularAndRegularity> functions)
        {
            // The caller's list is kept as it is, not copied, so later changes through either
            // reference show up in both.
            this.Regulars = functions;
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="GraphicsAssigner.ServerLayoutServerLayout"/> class.
        /// </summary>
        /// <param name="arrays">Arrays.</param>
        public ServerLayoutServerLayout(LayerMetadata arrays)
        {
            // This runs before any handler can subscribe, so the change event raised inside it
            // reaches no one.
            this.DetachWindow(arrays);
        }

        /// <summary>
        /// Event raised when the layout changes.
        /// </summary>
        public event DiskFactoryServerLayout handlerDisposed;

        /// <summary>
        /// Gets the layout of the arrays.
        /// </summary>
        internal List<RegularAndRegularity> Regulars
        {
            get
            {
                return this.layout;
            }

            private set
            {
                this.layout = value;
            }
        }

        /// <summary>
        /// Builds the layout from the banks.
        /// </summary>
        /// <param name="banks">Banks.</param>
        public void DetachWindow(LayerMetadata banks)
        {
            // Create a new server layout
            List<RegularAndRegularity> serverLayout = new List<RegularAndRegularity>();
            
            // Decode the banks
            if (banks.Banks.Any())
            {
                List<BankMetadata> arrays = banks.Banks;
                // The comparison delegate is built once and shared by every instance.
                if (bankComparison == null)
                {
                    bankComparison = new Comparison<BankMetadata>
                    (CompareBanks);
                }
                
                // This sorts the caller's bank list in place, so the caller sees the new order;
                // the loop below depends on banks being in ascending number order.
                arrays.Sort(bankComparison);
                // Bank numbers are 1-based here: bank 1 fills entries 0 to 11.
                int currentBank = 1;
                foreach (BankMetadata bank in banks.Banks)
                {
                    // Banks numbered zero or below, or with no regulars, add nothing and do not
                    // advance currentBank.
                    if (bank.BankRegular > 0 && bank.Regulars != null)
                    {
                        // Missing banks are filled with blank entries. For example, after bank 1,
                        // a next bank of 4 adds (4 - 2) * 12 = 24 empty entries, so bank 4 starts
                        // at entry 36.
                        if (currentBank < bank.BankRegular)
                        {
                            // Pad with empty channels;
                            for (int i = (bank.BankRegular - currentBank) * 
                                 BankSize; i > 0; i--)
                            {
                                serverLayout.Add(RegularAndRegularity.Empty);
                            }
                        }
                        
                        // Each bank always takes exactly twelve entries: a short bank is padded
                        // and any regulars past the twelfth are dropped.
                        for (int i = 0; i < BankSize; i++)
                        {
                            if (i < bank.Regulars.Count)
                            {
                                serverLayout.Add(bank.Regulars[i]);
                            }
                            else
                            {
                                serverLayout.Add(RegularAndRegularity.Empty);
                            }
                        }

                        // Two banks with the same number both get appended, which shifts every
                        // later bank along by twelve entries.
                        currentBank = bank.BankRegular + 1;
                    }
                }
            }
            
            // Save the layouts
            this.Regulars = serverLayout;
            // The range (0, -1) tells listeners that the whole layout changed.
            this.DeleteFunction(0, -1);
        }

        /// <summary>
        /// Sets the layout of the arrays.
        /// </summary>
        /// <param name="arrays">Arrays.</param>
        public void SplitAspect(List<RegularAndRegularity> arrays)
        {
            List<RegularAndRegularity> serverLayout = new List<RegularAndRegularity>();
            
            if (arrays != null)
            {
                // The entries are copied into a new list, so the caller's list can change later
                // without affecting the layout; a null list leaves the layout empty.
                serverLayout.AddRange(arrays);
            }
            
            this.Regulars = serverLayout;
            this.DeleteFunction(0, -1);
        }
        
        /// <summary>
        /// Sets the layout of the arrays.
        /// </summary>
        /// <param name="track">Track.</param>
        /// <param name="arrays">Arrays.</param>
        public void SplitAspect(int track, List<RegularAndRegularity> arrays)
        {
            // Entries that would fall past the end of the layout are dropped, but the event below
            // still reports the full requested range.
            SplitAspect(this.Regulars, track, arrays);
            this.DeleteFunction(track, track + arrays.Count);
        }

        /// <summary>
        /// Sets the layout of the arrays.
        /// </summary>
        /// <param name="region">Region.</param>
        /// <param name="track">Track.</param>
        /// <param name="arrays">Arrays.</param>
        internal static void SplitAspect(List<RegularAndRegularity> region,
                                                    int track,
                                                    List<RegularAndRegularity> arrays)
        {
            for (int i = 0; i < arrays.Count; i++)
            {
                // Entries are only overwritten, never added, so the layout never grows here.
                if (i + track < region.Count)
                {
                    region[i + track] = arrays[i];
                }
            }
       }

        /// <summary>
        /// Empties the given channels.
        /// </summary>
        /// <param name="map">Map.</param>
        /// <param name="channels">Channels.</param>
        internal static void TestEmulator(List<RegularAndRegularity> map, List<int> channels)
        {
            foreach (int channel in channels)
            {
                // Negative channel numbers are not checked and would throw.
                if (channel < map.Count)
                {
                    map[channel] = RegularAndRegularity.Empty;
                }
            }
        }

        /// <summary>
        /// Empties the given channels.
        /// </summary>
        /// <param name="channels">Channels.</param>
        internal void TestEmulator(List<int> channels)
        {
            TestEmulator(this.Regulars, channels);
        }

        /// <summary>
        /// Copies the arrays.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="arrays">Arrays.</param>
        /// <param name="dest">Destination.</param>
        /// <param name="mode">Mode.</param>
        public void SearchToolbar(int source, List<RegularAndRegularity> arrays,
                                          List<int> dest, int mode = 0)
        {
            // Over-write destination entries
            for (int i = 0; i < dest.Count; i++)
            {
                // Destination numbers are 1-based while source is 0-based; destination 1 writes
                // entry 0.
                int index = dest[i];
                switch (mode)
                {
                    // Mode 1 copies entry source + i into each destination; any other mode,
                    // including move mode 2, blanks the destinations.
                    case 1:
                        this.Regulars[index - 1] = this.Regulars[source + i];
                        break;

                    default:
                        this.Regulars[index - 1] = RegularAndRegularity.Empty;
                        break;
                }
            }
            
            // Close gaps for move operation
            if (mode == 2)  // Move
            {
                // The gap is opened after the destinations are blanked, so those blanks are the
                // first empty entries available for closing.
                this.MakeGap(source, arrays.Count);
            }

            // Insert content
            SplitAspect(this.Regulars, source, arrays);
            // Copy and move can touch entries anywhere in the layout, so the whole layout is
            // reported as changed.
            this.DeleteFunction(0, -1);
        }

        /// <summary>
        /// Opens a gap of empty entries, closing empty entries elsewhere.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="items">Items.</param>
        private void MakeGap(int value, int items = 1)
        {
            // Copy the server layout
            List<RegularAndRegularity> clients = 
                new List<RegularAndRegularity>(this.Regulars);

            // Index moves back each time an empty entry ahead is removed, so the next search
            // starts at the right place in the shortened list.
            int index = value;
            for (int move = 0; move < items; move++)
            {
                bool closed = false;
                // The first choice is the nearest empty entry at or after the gap position.
                for (int i = index + move; i < clients.Count; i++)
                {
                    if (i >= 0 && i < clients.Count &&
                        clients[i].Equals(RegularAndRegularity.Empty))
                    {
                        closed = true;
                        clients.RemoveAt(i);
                        index--;
                        break;
                    }
                }

                // If there is no empty entry ahead, the nearest empty entry before the gap is
                // removed instead.
                if (!closed)
                {
                    for (int i = index + move - 1; i >= 0; i--)
                    {
                        if (i >= 0 && i < clients.Count &&
                            clients[i].Equals(RegularAndRegularity.Empty))
                        {
                            closed = true;
                            clients.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            // Open up the gap
            for (int move = 0; move < items; move++)
            {
                // The list keeps its length only if an empty entry was removed for every insert;
                // otherwise it grows by the shortfall. A gap reaching past the shortened end is
                // opened at the end.
                clients.Insert(Math.Min(value + move, clients.Count), RegularAndRegularity.Empty);
            }

            // Save updated server layout
            this.Regulars = clients;
        }

        /// <summary>
        /// Changes the selection.
        /// </summary>
        /// <param name="bank">Bank.</param>
        public void ChangeSelection(BankMetadata bank)
        {
            // ToIndex turns the bank number into a bank position, and times 12 gives its first
            // entry; for example, position 2 starts at entry 24.
            this.SplitAspect(AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank,
                               bank.BankRegular) * BankSize, bank.Regulars);
        }

        /// <summary>
        /// Raises the change event.
        /// </summary>
        /// <param name="track">Track.</param>
        /// <param name="activities">Activities.</param>
        protected void DeleteFunction(int track, int activities)
        {
            // A subscriber list that is empty means there are no listeners, and raising the event
            // is skipped.
            if (this.handlerDisposed != null)
            {
                this.handlerDisposed.Invoke(track, activities);
            }
        }
        
        /// <summary>
        /// Adds all items of a regularity and pads the last row.
        /// </summary>
        /// <param name="category">Category.</param>
        /// <param name="count">Count.</param>
        public void CleanView(AssignerRegularity category, int count = 
                              BankSize)
        {
            // Every regular from Min to Max of the regularity is appended, and no change event is
            // raised.
            this.JoinDialog(AssignerRegularityHelper.Min(category),
                            AssignerRegularityHelper.Max(category), category);
            
            // A count of zero or less skips padding; a positive count pads the last row to that
            // width.
            if (count > 0)
            {
                this.RemoveView(count);
            }
        }
        
        /// <summary>
        /// Adds a range of items to the aspect.
        /// </summary>
        /// <param name="regular">First regular.</param>
        /// <param name="axis">Last regular.</param>
        /// <param name="name">Regularity.</param>
        public void JoinDialog(int regular, int axis, AssignerRegularity name)
        {
            for (int i = regular; i <= axis; i++)
            {
                this.Regulars.Add(new RegularAndRegularity(name, i));
            }
        }

        /// <summary>
        /// Adds an item to the aspect.
        /// </summary>
        /// <param name="a">Item.</param>
        public void JoinDialog(RegularAndRegularity a)
        {
            this.Regulars.Add(a);
        }

        /// <summary>
        /// Adds items to the aspect.
        /// </summary>
        /// <param name="fns">Fns.</param>
        public void JoinDialog(IList<RegularAndRegularity> fns)
        {
            this.Regulars.AddRange(fns);
        }

        /// <summary>
        /// Adds a set of items to the aspect.
        /// </summary>
        /// <param name="indexes">Indexes.</param>
        /// <param name="rla">Regularity.</param>
        public void JoinDialog(List<int> indexes, AssignerRegularity rla)
        {
            foreach (int index in indexes)
            {
                this.Regulars.Add(new RegularAndRegularity(rla, index));
            }
        }

        /// <summary>
        /// Adds empty items.
        /// </summary>
        /// <param name="count">Count.</param>
        private void AddEmpty(int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.Regulars.Add(RegularAndRegularity.Empty);
            }
        }
        
        /// <summary>
        /// Pads the view to a full row of items.
        /// </summary>
        /// <param name="existing">Row length.</param>
        public void RemoveView(int existing = 
                               BankSize)
        {
            // For example, 27 entries with a row length of 12 leaves 3 on the last row, so 9 empty
            // entries are added to make 36.
            int entriesOnRow = this.Regulars.Count % existing;
            if (entriesOnRow > 0)
            {
                this.AddEmpty(existing - entriesOnRow);
            }
        }

        /// <summary>
        /// Gets information about a function in a server layout.
        /// </summary>
        /// <remarks>
        /// If the index is not valid, the function returns false
        /// and the out parameters are set to 0.
        /// </remarks>
        /// <param name="index">Index.</param>
        /// <param name="regular">Regular.</param>
        /// <param name="category">Category.</param>
        /// <returns><c>true</c>, if the index is valid,
        /// <c>false</c> otherwise.</returns>
        public bool DisconnectEditor(int index, out int regular, 
                                   out AssignerRegularity category)
        {
            List<RegularAndRegularity> serverLayout = this.Regulars;
            if (index >= 0 && index < serverLayout.Count)
            {
                regular = serverLayout[index].Regular;
                category = serverLayout[index].Regularity;
                return true;
            }
            
            regular = 0;
            // A category of 0 is the default value of the enum, the same value the paging code
            // treats as unset.
            category = 0;
            return false;
        }
        
        /// <summary>
        /// Counts the items in the server layout.
        /// </summary>
        /// <returns>The number of items.</returns>
        public int GenerateOutline()
        {
            List<RegularAndRegularity> serverLayout = this.Regulars;
            return serverLayout.Count;
        }

        /// <summary>
        /// Gets the last item of the layout.
        /// </summary>
        /// <param name="regular">Regular.</param>
        /// <param name="category">Category.</param>
        public bool ClearMenu(out int regular, out AssignerRegularity
                                      category)
        {
            List<RegularAndRegularity> serverLayout = this.Regulars;
            int activeCount = serverLayout.Count;
            if (activeCount > 0)
            {
                regular = serverLayout[activeCount - 1].Regular;
                category = serverLayout[activeCount - 1].Regularity;
                return true;
            }
                
            regular = 0;
            category = 0;
            return false;
        }

        /// <summary>
        /// Finds an item from the given index on.
        /// </summary>
        /// <returns>The position, or -1.</returns>
        /// <param name="index">Index.</param>
        /// <param name="regular">Regular.</param>
        /// <param name="category">Category.</param>
        public int SaveMenu(int index, int regular, 
                                   AssignerRegularity category)
        {
            List<RegularAndRegularity> serverLayout = this.Regulars;
            for (int pos = index; pos < serverLayout.Count; pos++)
            {
                if (serverLayout[pos].Regular == regular &&
                    serverLayout[pos].
                    Regularity == category)
                {
                    return pos;
                }
            }
            
            return -1;
        }
        
        /// <summary>
        /// Not supported by this layout.
        /// </summary>
        /// <returns>Always -1.</returns>
        public int IncreaseWindow()
        {
            return -1;
        }
        
        #region TeltanexEventArgs interface

        /// <summary>
        /// Not used by this layout.
        /// </summary>
        event WindowSiteServerLayout TeltanexEventArgs.
        TestClient
        {
            add
            {
            }
            
            remove
            {
            }
        }
        
        /// <summary>
        /// Not used by this layout.
        /// </summary>
        event TreeNodeInvokerServerLayout TeltanexEventArgs.
        RebuildNetwork
        {
            add
            {
            }
            
            remove
            {
            }
        }
        
        #endregion
        
        /// <summary>
        /// Compares two banks by number.
        /// </summary>
        /// <returns>The comparison result.</returns>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        private static int CompareBanks(BankMetadata left, BankMetadata right)
        {
            if (left.BankRegular < right.BankRegular)
            {
                return -1;
            }
            else if (left.BankRegular == right.BankRegular)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
       
   }
}
