using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Abstract class providing properties and methods common to any functions that are bound to a timer.
    /// </summary>
    public abstract class NodeSet
    {
        /// <summary>
        /// Set while a function takes on a stored value, so that the change can be told apart from
        /// one made by a user.
        /// </summary>
        private bool loading;
        private int recallThreadId;

        /// <summary>
        /// Common method for events that are attached to a timer.
        /// </summary>
        /// <param name="eventArgs">
        /// The event args supplied with the event.
        /// </param>
        public abstract void ChangeAspect(ValueEventArgs eventArgs);

        /// <summary>
        /// Gets or sets a value indicating whether this function is currently reacting to a functions register event
        /// and updating itself. 
        /// </summary>
        public bool Loading
        {
            get
            {
                return this.loading;
            }

            protected set
            {
                this.loading = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the recall thread.
        /// </summary>
        public int RecallThreadId
        {
            get
            {
                return this.recallThreadId;
            }

            protected set
            {
                this.recallThreadId = value;
            }
        }
    }

    /// <summary>Interaction base for assigners that can be attached to timers.</summary>
    public abstract class BookmarkDesigner : NodeSet
    {
        private IconDesigner assigner;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkDesigner"/> class. 
        /// Represents an executable function. 
        /// </summary>
        /// <param name="assigner">
        /// The assigner owned by the function.
        /// </param>
        public BookmarkDesigner(IconDesigner assigner)
        {
            this.assigner = assigner;
        }

        /// <summary>
        /// The assigner given at construction; it is the only route by which subclasses reach it.
        /// </summary>
        internal IconDesigner ExitDialog
        {
            get
            {
                return this.assigner;
            }
        }
    }

    /// <summary>A simple buffer</summary>
    public class BitmapLayout : BookmarkDesigner
    {
        private readonly EmulatorService projectItem;
        private readonly bool timed;
        private readonly bool legacyLoadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapLayout"/> class. 
        /// Represents an executable function. 
        /// </summary>
        /// <param name="assigner">
        /// The assigner to represent. 
        /// </param>
        /// <param name="loadType">
        /// Indicates what further actions need to occur after loading is complete. 
        /// </param>
        public BitmapLayout(IconDesigner assigner, GenericStorageProjectItemType loadType)
            : this(assigner, loadType, false, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapLayout"/> class. 
        /// Represents an executable function. 
        /// </summary>
        /// <param name="assigner">
        /// The assigner to represent. 
        /// </param>
        /// <param name="loadType">
        /// Indicates what further actions need to occur after loading is complete. 
        /// </param>
        /// <param name="timed">
        /// Set to true for a timed buffer, whose value is reset but not saved with the project.
        /// </param>
        /// <param name="legacyLoadOnly">
        /// Set to true if the function is only loaded from legacy values and never stores its value.
        /// </param>
        protected BitmapLayout(IconDesigner assigner, GenericStorageProjectItemType loadType, bool timed, bool legacyLoadOnly)
            : base(assigner)
        {
            this.timed = timed;
            this.legacyLoadOnly = legacyLoadOnly;
            // The singleton DeploymentLayout has to be built before any BitmapLayout, or
            // SearchPartition is null here.
            this.projectItem = DeploymentLayout.SearchPartition.DeployIcon(loadType);
            // Each function is registered with exactly one list of its project item: timed ones
            // are only reset on clear, legacy ones are only loaded, and the rest are saved and
            // cleared.
            if (this.timed)
            {
                this.projectItem.BatchBuildTreeNode(this);
            }
            else if (legacyLoadOnly)
            {
                this.projectItem.ClearPlugin(this);
            }
            else
            {
                this.projectItem.ClosePage(this);
            }
        }

        /// <summary>
        /// Common method for events that are attached to a timer.
        /// </summary>
        /// <param name="eventArgs">
        /// The event args supplied with the event.
        /// </param>
        public override void ChangeAspect(ValueEventArgs eventArgs)
        {
            // A legacy-load-only function never stores its value, so a change event reaching it is
            // an error.
            if (this.legacyLoadOnly)
            {
                throw new InvalidOperationException("Calling StoreEvent on a legacy load only item is not allowed.");
            }

            // A timed buffer is not saved with the project, so its changes do not mark the project
            // item as unsaved.
            if (!this.timed)
            {
                this.projectItem.NavigateResource(this.ExitDialog, eventArgs);
            }
        }

        /// <summary>
        /// Update the functions value if changed.
        /// </summary>
        /// <param name="eventArgs">Event arguments for the functions register event</param>
        public void UpdateSymbol(ValueEventArgs eventArgs)
        {
            // Copying is skipped when the value is unchanged, so no change event is raised for it.
            if (!this.ExitDialog.CurrentUngroupedValue.Equals(eventArgs))
            {
                // Loading stays true only while the stored value is copied in; an exception in
                // CopyCommand leaves it set.
                this.Loading = true;
                this.ExitDialog.CopyCommand(eventArgs, false);
                this.Loading = false;
            }
        }
    }

    /// <summary>An auto timed buffer</summary>
    public class ComponentInvoker : BitmapLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentInvoker"/> class.
        /// </summary>
        /// <param name="assigner">
        /// The assigner to represent.
        /// </param>
        /// <param name="loadType">
        /// Indicates what further actions need to occur after loading is complete.
        /// </param>
        public ComponentInvoker(IconDesigner assigner, GenericStorageProjectItemType loadType)
            : base(assigner, loadType, true, false)
        {
        }
    }
}
