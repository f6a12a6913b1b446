/*
 * Drives the format assigner of one monitor section and pushes the chosen formats to the section's
 * routable components. Whenever the section's ReduceOptions flag changes, OpenCondition switches
 * the assigner between a forced no-format display and normal input. EditTextFile then reapplies a
 * format for each category. While the flag is false, every category gets a null format.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ViewService
    {
        private readonly TreeNodeToken userDataMap;
        private readonly ViewProvider currentTimer;
        /// <summary>
        /// Every value of the category enum, read once; EditTextFile walks these when no category
        /// is given.
        /// </summary>
        private static readonly IEnumerable<MonitorSectionFormatCategory> lockCache = ((System.Collections.IEnumerable) System.Enum.GetValues(typeof (MonitorSectionFormatCategory))).Cast<MonitorSectionFormatCategory>();
        private static readonly FormatIdValueEventArgs lastLog = new FormatIdValueEventArgs(FormatId.NoFormatId);
        private static readonly FormatIdValueEventArgs parentPath = new FormatIdValueEventArgs(MenuItemResolver.currentTimer);

        /// <summary>
        /// Fixed formats for the non-Main categories; Main takes its format from the provider
        /// instead.
        /// </summary>
        private static readonly Dictionary<MonitorSectionFormatCategory, Format> pathAvailable =
            new Dictionary<MonitorSectionFormatCategory, Format>()
            {
                {MonitorSectionFormatCategory.Alt, StandardFormats.StereoFormat},
                {MonitorSectionFormatCategory.Pfl, StandardFormats.StereoFormat},
                {MonitorSectionFormatCategory.Calibrate, StandardFormats.MonoFormat}
            };


        public ViewService(TreeNodeToken lockCache)
        {
            userDataMap = lockCache;
            currentTimer = new ViewProvider((AssignerRegularity) lockCache.Regularity, lockCache.Regular, this,
                parentPath);
            // The immediate call applies the current flag, and the subscription handles later
            // changes.
            MonitorSection.queryCount += new System.Action(OpenCondition);
            OpenCondition();
        }

        public TreeNodeToken MonitorSection => userDataMap;

        private void OpenCondition()
        {
            // With the flag off, input is valid and the display is forced to NoFormatId. With the
            // flag on, the forced display is cleared and input is marked not applicable.
            if (!MonitorSection.ReduceOptions)
            {
                currentTimer.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
                currentTimer.GenericAssignerFunction.ForceDisplay(lastLog);
            }
            else
            {
                currentTimer.GenericAssignerFunction.ForceDisplay(null);
                currentTimer.GenericAssignerFunction.SetInputValidity(InputValidity.NotApplicable, true);
            }

            EditTextFile();
        }

        public Format ResolveOutline(MonitorSectionFormatCategory lockCache)
        {
            if (!MonitorSection.ReduceOptions)
                return null;
            // For example, with the flag on, Pfl yields StereoFormat and Calibrate yields
            // MonoFormat.
            return lockCache == MonitorSectionFormatCategory.Main ? currentTimer.DisableProcess : ViewService.pathAvailable[lockCache];
        }

        public void BuildMethod(FormatId lockCache)
        {
            currentTimer.SetValue(new FormatIdValueEventArgs(lockCache), false, (FunctionNewValueOrigin) 0);
        }

        public void EditTextFile(MonitorSectionFormatCategory? lockCache = null)
        {
            IEnumerable<MonitorSectionFormatCategory> sectionFormatCategories;
            if (!lockCache.HasValue)
                sectionFormatCategories = ViewService.lockCache;
            else
                sectionFormatCategories = new MonitorSectionFormatCategory[1]
                {
                    lockCache.Value
                };
            foreach (MonitorSectionFormatCategory sectionFormatCategory in sectionFormatCategories)
            {
                MonitorSectionFormatCategory pflFormatCategory = sectionFormatCategory;
                Format format = ResolveOutline(pflFormatCategory);
                // Each component whose FormatCategory matches gets the format, and then the
                // BitmapQueue is given the same format through EnableEmulator.
                foreach (FileEventArgs fileEventArgs in MonitorSection.AllRoutableComponents.Where<FileEventArgs>((System.Func<FileEventArgs, bool>) (component => component.FormatCategory == pflFormatCategory)))
                    fileEventArgs.DisableRegistry = format;
                MonitorSection.SelectAddin.EnableEmulator(pflFormatCategory, format);
            }
        }
    }
}
