/*
 * Shows an ordered chain of processing elements as a row of draggable modules on the activeNames
 * panel, with a flow arrow in front of each, and lets the user reorder them. A chain assigned to
 * ProcessingOrderChain reaches UpdateProcessingOrder, which rebuilds the children with
 * BuildModules only when the elements differ and otherwise just re-lays them out with
 * ArrangeModules. A module drag goes to module_PositionChanged, which derives a new order from the
 * drop position, writes it back to ProcessingOrderChain and raises the bubbling
 * ProcessingOrderInput event. currentChain holds the applied chain for the load, resize and
 * visibility layout passes, and Locked is pushed to every module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ElementSettings;

namespace PRIRORA.BrariTor.HelperUserControls
{
    /// <summary>
    /// Procrssing matrix control.
    /// </summary>
    public partial class ProcessingControl : UserControl
    {
        /// <summary>
        /// Processing Order chain.
        /// </summary>
        public static readonly DependencyProperty ProcessingOrderChainProperty =
               DependencyProperty.Register("ProcessingOrderChain", typeof(List<ProcessingOrderElement>), typeof(ProcessingControl),
               new FrameworkPropertyMetadata(new List<ProcessingOrderElement>(), new PropertyChangedCallback(OnProcessingOrderChainChanged)));
        /// <summary>
        /// Gets or sets Processing Order settings.
        /// </summary>
        public List<ProcessingOrderElement> ProcessingOrderChain
        {
            get { return (List<ProcessingOrderElement>)GetValue(ProcessingOrderChainProperty); }
            set { SetValue(ProcessingOrderChainProperty, value); }
        }

        /// <summary>
        /// Locked - дependecy property
        /// </summary>
        public static readonly DependencyProperty LockedProperty = DependencyProperty.Register(
            "Locked", typeof(bool), typeof(ProcessingControl),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnLockedPropertyChanged)));

        /// <summary>
        /// Runs whenever Locked changes, including through its default two-way binding, and pushes
        /// the new value to the modules already on the panel; modules created later pick it up in
        /// BuildModules.
        /// </summary>
        static void OnLockedPropertyChanged(DependencyObject source,
         DependencyPropertyChangedEventArgs e)
        {
            ProcessingControl c = source as ProcessingControl;
            c.UpdateModulesLock();
        }
        /// <summary>
        /// Locking all aspects
        /// </summary>
        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }

        /// <summary>
        /// Processing Order Input event
        /// </summary>
        public static readonly RoutedEvent ProcessingOrderInputEvent = EventManager.RegisterRoutedEvent(
            "ProcessingOrderInput", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProcessingControl));
        /// <summary>
        /// Processing Order Input event for Processing Order
        /// </summary>
        public event RoutedEventHandler ProcessingOrderInput
        {
            add { AddHandler(ProcessingOrderInputEvent, value); }
            remove { RemoveHandler(ProcessingOrderInputEvent, value); }
        }

        /// <summary>
        /// Raising Processing Order Input event of Processing Order control
        /// </summary>
        private void RaiseProcessingOrderInput()
        {
            // The event bubbles, so any ancestor can react once a drag has produced a new order,
            // which ProcessingOrderChain already holds by then.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ProcessingOrderInputEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Module width
        /// </summary>
        private readonly double moduleWidth = 48;
        /// <summary>
        /// Module height
        /// </summary>
        private readonly double moduleHeight = 39;
        /// <summary>
        /// Flow arrow width
        /// </summary>
        private readonly double arrowWidth = 50;

        /// <summary>
        /// Sequence of effects
        /// </summary>
        List<ProcessingOrderElement> currentChain;
        /// <summary>
        /// Processing matrix constructor
        /// </summary>
        public ProcessingControl()
        {
            InitializeComponent();
            // Re-lays out with the current ActualWidth and ActualHeight whenever visibility
            // toggles, in either direction.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ProcessingControl_IsVisibleChanged);
            // Starts empty so the load, resize and visibility handlers have a list to lay out
            // before any chain is assigned.
            currentChain = new List<ProcessingOrderElement>();
        }

        void ProcessingControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(currentChain != null)
            {
                ArrangeModules(currentChain, this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// UserControl loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilds the children from currentChain, then lays them out only when the control
            // already has a nonzero size; with a zero size, positioning is left to the
            // size-changed handler.
            BuildModules(currentChain);
            if (((ProcessingControl)sender).ActualWidth != 0 && ((ProcessingControl)sender).ActualHeight != 0)    {
                ArrangeModules(currentChain, ((ProcessingControl)sender).ActualWidth, ((ProcessingControl)sender).ActualHeight);
            }
        }

        /// <summary>
        /// UserControl dimension changed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the control's new size, whereas UpdateProcessingOrder lays out with the
            // activeNames panel's actual size.
            ArrangeModules(currentChain, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Spacing for modules
        /// </summary>
        /// <param name="chain">Effects chain</param>
        /// <param name="width">Available width</param>
        /// <param name="height">Available height</param>
        private void ArrangeModules(List<ProcessingOrderElement> chain, double width, double height)
        {
            // Modules are spread with equal gaps: with n modules the gap is (width - n * module
            // width) / (n + 1), and the module at chain index k sits at gap + (gap + module width)
            // * k. Example: width 400 and four 48-wide modules give a gap of 41.6, so index 2 goes
            // to 41.6 + 89.6 * 2 = 220.8.
            double top = 0;
            double left = 0;
            int moduleCount = 0;
            int i = 0;
            UIElementCollection children = activeNames.Children;
            // Counts modules first because every position depends on n; arrows and order numbers
            // are not counted.
            foreach(Object child in children)
            {
                if((UIElement)child is ProcessingModule)
                {
                    moduleCount++;
                }
            }

            foreach (UIElement uiElement in children)
            {
                // Resets every child to the same z-order on each layout pass.
                Panel.SetZIndex(uiElement, 0);
                if ((UIElement)uiElement is ProcessingModule)
                {
                    // Centres the module vertically; its slot comes from its index in the chain,
                    // not from the child order, so a reorder moves modules without rebuilding
                    // them.
                    top = (height - ((ProcessingModule)uiElement).Height) / 2;
                    left = (width - moduleCount * ((ProcessingModule)uiElement).Width) / (moduleCount + 1);
                    left = left + (left + ((ProcessingModule)uiElement).Width) * chain.IndexOf(((ProcessingModule)uiElement).Type);
                    // Negative positions, when the panel is smaller than the row, are clamped to
                    // the panel edge; a type missing from the chain gets index -1, which lands at
                    // gap - gap - width and is clamped to 0 as well.
                    if (top < 0)
                    {
                        top = 0;
                    }
                    if (left < 0)
                    {
                        left = 0;
                    }
                    Canvas.SetTop(uiElement, top);
                    Canvas.SetLeft(uiElement, left);
                }
                if ((UIElement)uiElement is ProcessingOrderNumber)
                {
                    // Order numbers and arrows share the counter i and are placed in child order,
                    // the i-th one centred in the gap before slot i and shifted left by half an
                    // arrow width. With a gap of 41.6 and i = 1: 89.6 + 20.8 - 25 = 85.4.
                    left = (width - moduleCount * this.moduleWidth) / (moduleCount + 1);
                    left = (left + this.moduleWidth) * i + ((left) / 2) - (this.arrowWidth / 2);
                    // Left may go past the left edge by up to OrderNumber.c_blindZone; a position
                    // beyond the right edge minus that margin falls back to 0.
                    if (left < -OrderNumber.c_blindZone)
                    {
                        left = -OrderNumber.c_blindZone;
                    }
                    if (left > (width - OrderNumber.c_blindZone))
                    {
                        left = 0;
                    }
                    ((ProcessingOrderNumber)uiElement).Height = height;
                    Canvas.SetTop(uiElement, 0);
                    Canvas.SetLeft(uiElement, left);
                    i++;
                }
                if ((UIElement)uiElement is ProcessingFlowArrow)
                {
                    // Same placement as the order numbers; arrows take gaps 0 to n-1 in the order
                    // they were added, so they stay in the gaps even after modules are reordered
                    // without a rebuild.
                    left = (width - moduleCount * this.moduleWidth) / (moduleCount + 1);
                    left = (left + this.moduleWidth) * i + ((left) / 2) - (this.arrowWidth / 2);
                    if (left < -OrderNumber.c_blindZone)
                    {
                        left = -OrderNumber.c_blindZone;
                    }
                    if (left > (width - OrderNumber.c_blindZone))
                    {
                        left = 0;
                    }
                    ((ProcessingFlowArrow)uiElement).Height = height;
                    Canvas.SetTop(uiElement, 0);
                    Canvas.SetLeft(uiElement, left);
                    i++;
                }
            }
        }

        /// <summary>
        /// Modules formation
        /// </summary>
        /// <param name="chain">Effects chain</param>
        private void BuildModules(List<ProcessingOrderElement> chain)
        {
            // Discards all existing children along with their handlers and positions; an empty
            // chain leaves the panel empty.
            activeNames.Children.Clear();
            ProcessingModule module;
            ProcessingFlowArrow arrow;
            foreach (ProcessingOrderElement element in chain)
            {
                // Each element yields an arrow followed by its module, so the children alternate
                // arrow, module and every module has an arrow in the gap in front of it.
                arrow = new ProcessingFlowArrow();
                arrow.Width = arrowWidth;
                module = new ProcessingModule();
                module.ModuleName = GetModuleName(element);
                module.Width = this.moduleWidth;
                module.Height = moduleHeight;
                module.Type = element;
                // Drags report through this handler, which turns the drop position into a new
                // order.
                module.PositionChanged += new RoutedEventHandler(module_PositionChanged);
                // Copies the current lock so new modules match the ones UpdateModulesLock has
                // already updated.
                module.Locked = Locked;
                activeNames.Children.Add(arrow);
                activeNames.Children.Add(module);
            }
        }

        /// <summary>
        /// Event handler for module position changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        void module_PositionChanged(object sender, RoutedEventArgs e)
        {
            // The dragged module is taken from OriginalSource, not from sender.
            ProcessingModule processingModule = (ProcessingModule)e.OriginalSource;
            // A locked module never changes the order.
            if(processingModule.Locked == false)
            {
                ProcessingOrderElement type = processingModule.Type;
                double left = Canvas.GetLeft(processingModule);
                ProcessingModule afterModule = null;
                // Searches for the nearest other module whose left edge is to the right of the
                // dragged module's current left; the dragged module is then placed in front of it.
                double dist = double.MaxValue;
                foreach(ProcessingModule xModule in activeNames.Children.OfType<ProcessingModule>())
                {
                    double elementLeft = Canvas.GetLeft(xModule);
                    if(elementLeft > left && xModule.Type != type)
                    {
                        double currDist = elementLeft - left;
                        if(currDist < dist)
                        {
                            afterModule = xModule;
                            dist = currDist;
                        }
                    }
                }
                // Works on a copy so that assigning it to ProcessingOrderChain gives the property
                // a new reference and its change callback fires. Example: with EQ, Comp, Gate and
                // EQ dropped between Comp and Gate, the nearest module to the right is Gate;
                // removal gives Comp, Gate, and inserting at Gate's index 1 gives Comp, EQ, Gate.
                List<ProcessingOrderElement> newOrderChain = new List<ProcessingOrderElement>(currentChain);
                newOrderChain.Remove(type);                
                
                // Nothing to the right means the module was dropped past the last one, so it goes
                // to the end.
                if(afterModule == null)
                {
                    newOrderChain.Add(type);
                }
                else
                {
                    newOrderChain.Insert(newOrderChain.IndexOf(afterModule.Type), type);
                }
                // Runs through UpdateProcessingOrder, which finds the same elements and only
                // re-lays out, snapping every module to its new slot before listeners receive the
                // event.
                ProcessingOrderChain = newOrderChain;
                RaiseProcessingOrderInput();
            }

            ProcessingOrderElement shadowMoved = ((ProcessingModule)e.OriginalSource).Type;
            double shadowLeft = Canvas.GetLeft((ProcessingModule)e.OriginalSource);
            foreach (UIElement element in activeNames.Children)
            {
                if ((UIElement)element is ProcessingModule && ((ProcessingModule)element).Locked == false)
                {
                    if (shadowLeft >= Canvas.GetLeft(element) && shadowLeft <= Canvas.GetLeft(element) + ((ProcessingModule)element).Width && shadowMoved != ((ProcessingModule)element).Type)
                    {
                        shadowMoved = ((ProcessingModule)element).Type;
                        return;
                    }
                    else if (shadowLeft + ((ProcessingModule)element).Width >= Canvas.GetLeft(element) && shadowLeft + ((ProcessingModule)element).Width <= Canvas.GetLeft(element) + ((ProcessingModule)element).Width && shadowMoved != ((ProcessingModule)element).Type)
                    {
                        shadowMoved = ((ProcessingModule)element).Type;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Module type
        /// </summary>
        /// <param name="type">Effect type</param>
        /// <returns>String with effect type</returns>
        private string GetModuleName(ProcessingOrderElement type)
        {
            // Maps each element to the label on its module; the all-pass label breaks onto two
            // lines, and Page and any unlisted value get an empty label.
            string content = null;
            switch (type)
            {
                case (ProcessingOrderElement.APassDelay):
                    content = "All\r\nPass";
                    break;
                case (ProcessingOrderElement.Compressor):
                    content = "Comp";
                    break;
                case (ProcessingOrderElement.Delay):
                    content = "Delay";
                    break;
                case (ProcessingOrderElement.EQ):
                    content = "EQ";
                    break;
                case (ProcessingOrderElement.Page):
                    content = "";
                    break;
                case (ProcessingOrderElement.Filter):
                    content = "Filter";
                    break;
                case (ProcessingOrderElement.Gate):
                    content = "Gate";
                    break;
                case (ProcessingOrderElement.InsertionA):
                    content = "Ins A";
                    break;
                case (ProcessingOrderElement.InsertionB):
                    content = "Ins B";
                    break;
                default:
                    content = "";
                    break;
            }
            return content;
        }

        /// <summary>
        /// Value setting on modules for activity or disable
        /// </summary>
        private void UpdateModulesLock()
        {
            // Only modules take the lock; arrows and order numbers are left as they are.
            foreach (UIElement uiElement in activeNames.Children)
            {
                if ((UIElement)uiElement is ProcessingModule)
                {
                    ((ProcessingModule)uiElement).Locked = Locked;
                }
            }
        }

        /// <summary>
        /// Обновление инофрмации о цепочке Processing Ordering при изменении dependency property
        /// </summary>
        /// <param name="source">Панель модуля</param>
        /// <param name="e">Статус перемещения или блокировки модуля</param>
        static void OnProcessingOrderChainChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ProcessingControl processingControl = source as ProcessingControl;
            // A null chain is ignored, leaving the current modules in place.
            if (processingControl.ProcessingOrderChain != null)
            {
                processingControl.UpdateProcessingOrder(e);
            }
        }

        /// <summary>
        /// Обновление Processing Ordering при изменении цепочки
        /// </summary>
        /// <param name="e">Изменившиеся аргументы события</param>
        private void UpdateProcessingOrder(DependencyPropertyChangedEventArgs e)
        {
            // Rebuilding happens only when the elements differ; a pure reorder keeps the existing
            // modules and only moves them.
            if (ProcessingOrderChain != null)
            {
                // A different count always means a rebuild.
                if (currentChain.Count != ProcessingOrderChain.Count)
                {
                    currentChain = ProcessingOrderChain;
                    BuildModules(currentChain);
                }
                else
                {
                    // The flag stays true only while each element of the new chain is found in
                    // currentChain, and the first missing one ends the loop. Example: EQ, Comp
                    // changed to Comp, EQ stays true, so no rebuild; EQ, Comp changed to EQ, Gate
                    // turns false at Gate.
                    bool hasChanges = true;
                    foreach (ProcessingOrderElement element in ProcessingOrderChain)
                    {
                        hasChanges = currentChain.Contains(element);
                        if (hasChanges == false)
                        {
                            break;
                        }
                    }

                    if(hasChanges == false)
                    {
                        currentChain = ProcessingOrderChain;
                        BuildModules(currentChain);
                    }
                    else
                    {
                        // currentChain now refers to the same list as the property, so later
                        // layout passes use that list.
                        currentChain = ProcessingOrderChain;
                    }
                }
                // Lays out with the activeNames panel's actual size, which WPF reports as zero
                // until the panel has been laid out once.
                ArrangeModules(currentChain, activeNames.ActualWidth, activeNames.ActualHeight);
            }
        }
    }
}
