using System;
using System.Collections.Generic;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Models the presentation of a single fader of type on the GUI.
    /// </summary>
    public class MemoryType
    {
        /// <summary>
        /// Bound to "&lt;name&gt;.SelectedRegular" for this fader; sends the current selection back
        /// to the GUI.
        /// </summary>
        private AutoEventAssignerControl selectionControl;
        /// <summary>
        /// The only bitmap held with ReduceStore set by this fader's own selection; it is cleared
        /// when the selection moves.
        /// </summary>
        private MethodSettings currentSelection;

        /// <summary>
        /// The cache is keyed by the FunctionId hash, and entries are never removed.
        /// </summary>
        private readonly Dictionary<ulong, MethodSettings> selectedBitmaps =
            new Dictionary<ulong, MethodSettings>();

        private readonly Dictionary<ulong, StreamList> highlightedStreams =
            new Dictionary<ulong, StreamList>();

        private readonly string faderName;
        private readonly AssignerFunctionLocation faderLocation;
        private readonly int faderInstance;

        /// <summary>
        /// Private constructor - used by factory.
        /// <param name="name">unique string identifying the fader, used by the assigner to initialize the display property "SelectedRegular".</param>
        /// <param name="location">location parameter for the assigner when requesting the textual description of the path.</param>
        /// <param name="instance">instance parameter for the assigner when requesting the textual description of the path.</param>
        /// </summary>
        private MemoryType(string name, AssignerFunctionLocation location, int instance)
        {
            faderName = name;
            faderLocation = location;
            faderInstance = instance;

            // Make an assigner control with the 'bind' function so that we can
            // find out what is display right now.
            selectionControl = new AutoEventAssignerControl("SelectionBlockCtrl", AssignerRegularity.OutputChannels);
            // Both handlers are attached before AssignByName, so the first prepare or display
            // event is not missed.
            selectionControl.DisplayChanged += OnSelectionChanged;
            selectionControl.PrepareChanged += OnPrepare;
            Assigner.TheAssigner.AssignByName(selectionControl, name + ".SelectedRegular",
                AssignerRegularity.Regular, 0, instance, location);
        }

        /// <summary>
        /// Models keyed by fader name, location and instance.
        /// </summary>
        private static readonly Dictionary<string, MemoryType> models =
            new Dictionary<string, MemoryType>();

        // Tell the GUI what the display of this type's fader currently is
        // so it can draw it
        /// <summary>
        /// Updates the display property associated with the fader to its current location.
        /// <param name="sender">ignored.</param>
        /// <param name="e">ignored.</param>
        /// </summary>
        void OnPrepare(object sender, PrepareEventArgs e)
        {
            // There is nothing to send until a selection has been made, either by the GUI or by a
            // bitmap finishing initialization.
            if (currentSelection != null)
            {
                selectionControl.Send(new RegularityRegularValueEventArgs(currentSelection.Regularity, currentSelection.Regular));
            }
        }

        /// <summary>
        /// Handles display changes of the property associated with the fader by requesting a display bitmap corresponding to the display.
        /// <param name="sender">ignored.</param>
        /// <param name="e">The event arguments to be used to construct the bitmap request.</param>
        /// </summary>
        void OnSelectionChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs sver = e as RegularityRegularValueEventArgs;
            // A selection of None is ignored and keeps the current bitmap.
            if (sver != null && sver.Regularity != AssignerRegularity.None)
            {
                // addReference is true, so the new selection's bitmap is marked as held before the
                // old one is released.
                MethodSettings paths = ShowDevice(sver.Regularity, sver.Regular, faderInstance, true);
                // This is a reference comparison; the same cached object for a repeated selection
                // is a no-op.
                if (currentSelection != paths)
                {
                    if (currentSelection != null)
                    {
                        currentSelection.ReduceStore = false;    // Makes the old bitmap eligible for collection
                    }

                    currentSelection = paths;

                }
            }
        }

        /// <summary>
        /// Return a MethodSettings corresponding to the supplied
        /// type event arguments and saved it locally for later reuse.
        /// <param name="regularity">The types path.</param>
        /// <param name="regular">The types display.</param>
        /// <param name="instance">the location to be used when sending the ICON_GET_FDR_BITMAP request.</param>
        /// <param name="addReference">controls whether to actually increments existing reference count of the MethodSettings if one found.</param>
        /// </summary>
        public MethodSettings ShowDevice(AssignerRegularity regularity, int regular, int instance, bool addReference)
        {
            // The name embeds the fields of this model, not the instance argument; the instance
            // enters only through the FunctionId key.
            string name = new StringBuilder("Selected(").Append(faderName).Append(',').Append(faderLocation.ToString()).Append(',').Append(faderInstance).Append(')').ToString();
            FunctionId paths = new FunctionId(name, regularity, regular, instance);
            ulong key = paths.HashU64;
            // Only a newly created bitmap gets the initialized handler, so each one is subscribed
            // once.
            if (!selectedBitmaps.ContainsKey(key))
            {
                MethodSettings method = new MethodSettings(name, regular, regularity, instance, addReference, false, LedColourType.None);
                method.outputInitialized += OnOutputInitialized;
                selectedBitmaps.Add(key, method);
            }

            // A cache hit with addReference false never clears an existing hold.
            if (addReference)
                selectedBitmaps[key].ReduceStore = true;

            return selectedBitmaps[key];
        }

        /// <summary>
        /// Return a Stream corresponding to the supplied
        /// FaderTypeBitMapLayer properties and save it locally for later reuse.
        /// <param name="regularity">The types path.</param>
        /// <param name="regular">The types display.</param>
        /// <param name="instance">the location to be used when sending the ICON_GET_FDR_BITMAP request.</param>
        /// </summary>
        public StreamList SaveStub(AssignerRegularity regularity, int regular, int instance)
        {
            // The "Highlighted(" prefix keeps these keys apart from the selected bitmap keys built
            // from the same fields.
            string name = new StringBuilder("Highlighted(").Append(faderName).Append(',').Append(faderLocation.ToString()).Append(',').Append(faderInstance).Append(')').ToString();
            FunctionId paths = new FunctionId(name, regularity, regular, instance);
            ulong key = paths.HashU64;
            if (!highlightedStreams.ContainsKey(key))
            {
                StreamList layer = new StreamList(name, regular, regularity, instance);
                highlightedStreams.Add(key, layer);
            }

            return highlightedStreams[key];
        }

        /// <summary>
        /// Handles a layer change by updating the display and the assigner controls.
        /// <param name="method">the method the event arrived from.</param>
        /// <param name="initialized">whether the output of the method has been initialized.</param>
        /// </summary>
        private bool OnOutputInitialized(MethodSettings method, bool initialized)
        {
            // Every initialized bitmap from this model becomes the selection, including ones
            // requested through the static ShowDevice without a reference.
            if (initialized)
            {
                if (currentSelection != method)
                {
                    if (currentSelection != null)
                    {
                        currentSelection.ReduceStore = false;  // we are no longer interested in the old bitmap
                    }
                    currentSelection = method;
                }

                // Sent even when the method was already the selection, so the GUI is told again.
                selectionControl.Send(new RegularityRegularValueEventArgs(method.Regularity, method.Regular));
            }
            return true;
        }

        /// <summary>
        /// Instantiate a type model by supplying the fader path string, the location paramater and the instance paramater to apply when creating 
        /// ICONV2_GET_FDR_BITMAP requests.
        /// <param name="name">the assigner type name to use to populate the fader display.</param>
        /// <param name="location">value to be supplied as the location paramater when making a ICONV2_GET_FDR_BITMAP request.</param>
        /// <param name="instance">value to be supplied as the instance parameter when making a ICONV2_GET_FDR_BITMAP request.</param>
        /// return the Type model.
        /// </summary>
        public static MemoryType SortVector(string name, AssignerFunctionLocation location, int instance)
        {
            // The key joins the parts with no separator, so different name, location and instance
            // triples can give the same string and share one model.
            string paths = new System.Text.StringBuilder(name).Append(location).Append(instance).ToString();

            MemoryType model = null;
            // Only the model table is locked; the per-model caches have no locking of their own.
            lock (models)
            {
                if (!models.TryGetValue(paths, out model))
                {
                    model = new MemoryType(name, location, instance);
                    models.Add(paths, model);
                }
            }

            return model;
        }

        /// <summary>
        /// Obtain a model corresponding to the supplied string property and parameters. Get a bitmap from this model that corresponds to the 
        /// supplied display.
        /// <param name="name">property providing path textual decription.</param>
        /// <param name="regularity">path of bitmap sought.</param>
        /// <param name="regular">display of bitmap sought.</param>
        /// <param name="instance">instance parameter: required as a component of the map key.</param>
        /// <param name="location">location parameter: required as a component of the map key.</param>
        /// return the periodic overview bitmap corresponding to the supplied type fader properties and display.
        /// </summary>
        public static MethodSettings ShowDevice(String name, AssignerRegularity regularity, int regular, int instance, AssignerFunctionLocation location)
        {
            // No reference is added here; only a selection change or an initialization makes the
            // bitmap the held selection.
            return SortVector(name, location, instance).ShowDevice(regularity, regular, instance, false);
        }

        /// <summary>
        /// Return a Stream corresponding to the supplied type properties and parameters and save it a for later reuse.
        /// <param name="name">property providing path textual decription.</param>
        /// <param name="regularity">path of bitmap sought.</param>
        /// <param name="regular">display of bitmap sought.</param>
        /// <param name="instance">instance parameter: required as a component of the map key.</param>
        /// <param name="location">location parameter: required as a component of the map key.</param>
        /// return the periodic overview bitmap corresponding to the supplied type fader properties and display.
        /// </summary>
        public static StreamList SaveStub(String name, AssignerRegularity regularity, int regular, int instance, AssignerFunctionLocation location)
        {
            return SortVector(name, location, instance).SaveStub(regularity, regular, instance);
        }
    }
}
