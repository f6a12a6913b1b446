using System;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Manages central action handling
    /// </summary>
    public static class RegistrySiteServerLayout
    {

        /// <summary>
        /// Automatically assigned indices count down from int.MaxValue, for example 2147483647
        /// first and then 2147483646. This keeps them away from the low indices given by callers.
        /// The decrement is not synchronized.
        /// </summary>
        static int nextIndex = int.MaxValue;

        /// <summary>
        /// Gets the action with the given index, or returns null if the given index doesn't match an existing actionhost.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static OutputAction LoadPage(int index)
        {
            // The type is found by probing each manager in a fixed order, MIDI then GPIO then
            // Event. The first match wins, so an index present in two managers resolves to MIDI.
            ActivatorType type = GetActivatorType(index);

            switch (type)
            {
                case ActivatorType.Midi:
                    return ImageCollectionServerLayout.UpdateDisk.CheckMenuItem(index);
                case ActivatorType.Gpio:
                    return BookmarkStackServerLayout.UpdateDisk.CheckMenuItem(index);
                case ActivatorType.Event:
                    return PluginInvokerServerLayout.UpdateDisk.CheckMenuItem(index);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 根据动作约束创建动作。如果类型无法识别则引发异常。
        /// </summary>
        /// <param name="args">约束。</param>
        /// <returns></returns>
        public static OutputAction SearchPartition(OutputActionEventArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            OutputAction retval = null;

            // Settings of an unknown type fall through every case, and null is returned without
            // taking an index.
            switch (GetActivatorType(args))
            {
                case ActivatorType.Midi:
                    // The MIDI factory returns null when the settings have no message, so
                    // registration is skipped and null is returned. The GPIO and Event paths
                    // register without such a check.
                    retval = CreateAction(GetNextIndex(), args as MidiOutputActionEventArgs);
                    if (retval != null)
                        ImageCollectionServerLayout.UpdateDisk.CleanAddin((MidiOutputAction)retval);
                    break;
                case ActivatorType.Gpio:
                    retval = CreateAction(GetNextIndex(), args as GpioOutputActionEventArgs);
                    BookmarkStackServerLayout.UpdateDisk.CleanAddin((GpiOutputAction)retval);
                    break;
                case ActivatorType.Event:
                    retval = CreateAction(GetNextIndex(), args as EventOutputActionEventArgs);
                    PluginInvokerServerLayout.UpdateDisk.CleanAddin((EventOutputAction)retval);
                    break;
            }

            return retval;
        }

        /// <summary>
        /// 对指定索引的动作，在与其类型对应的管理器上调用AttachNode。
        /// </summary>
        /// <param name="index">The index.</param>
        public static void DeployIcon(int index)
        {
            switch (GetActivatorType(index))
            {
                case ActivatorType.Midi:
                    ImageCollectionServerLayout.UpdateDisk.AttachNode(index);
                    break;
                case ActivatorType.Gpio:
                    BookmarkStackServerLayout.UpdateDisk.AttachNode(index);
                    break;
                case ActivatorType.Event:
                    PluginInvokerServerLayout.UpdateDisk.AttachNode(index);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 创建一个在指定的约束中创建匹配类型的新action。
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="args">Args.</param>
        /// <returns></returns>
        public static OutputAction PrintStub(int index, OutputActionEventArgs args)
        {
            switch (GetActivatorType(args))
            {
                case ActivatorType.Midi:
                    // The managers' AttachNode is called before the action is created and
                    // registered at the caller-given index.
                    ImageCollectionServerLayout.UpdateDisk.AttachNode(index);
                    var midiAction = CreateAction(index, args as MidiOutputActionEventArgs);
                    if (midiAction != null)
                        ImageCollectionServerLayout.UpdateDisk.CleanAddin(midiAction);
                    return midiAction;
                case ActivatorType.Gpio:
                    BookmarkStackServerLayout.UpdateDisk.AttachNode(index);
                    var gpiAction = CreateAction(index, args as GpioOutputActionEventArgs);
                    BookmarkStackServerLayout.UpdateDisk.CleanAddin(gpiAction);
                    return gpiAction;
                case ActivatorType.Event:
                    PluginInvokerServerLayout.UpdateDisk.AttachNode(index);
                    var eventAction = CreateAction(index, args as EventOutputActionEventArgs);
                    PluginInvokerServerLayout.UpdateDisk.CleanAddin(eventAction);
                    return eventAction;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Arms the action with the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="armed">If set to <c>true</c> 使动作处于armed状态.</param>
        public static void DisconnectAspect(int index, bool armed)
        {
            var action = LoadPage(index);
            if (action != null)
            {
                action.Armed = armed;
            }
        }

        /// <summary>
        /// Sets the oneshot flag on the action with the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="oneShot">If set to <c>true</c> [one shot].</param>
        public static void QuoteReference(int index, bool oneShot)
        {
            var action = LoadPage(index);
            if (action != null)
            {
                action.OneShot = oneShot;
            }
        }

        /// <summary>
        /// 获取激活器的类型
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static ActivatorType GetActivatorType(OutputActionEventArgs args)
        {
            if (args is MidiOutputActionEventArgs)
                return ActivatorType.Midi;
            if (args is GpioOutputActionEventArgs)
                return ActivatorType.Gpio;
            if (args is EventOutputActionEventArgs)
                return ActivatorType.Event;
            return ActivatorType.None;
        }

        /// <summary>
        /// 获取指定indx的动作的类型
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private static ActivatorType GetActivatorType(int index)
        {
            // These calls are used as bool conditions, so each manager's InsertSymbol here must
            // answer whether the index is present.
            if(ImageCollectionServerLayout.UpdateDisk.InsertSymbol(index))
                return ActivatorType.Midi;
            if(BookmarkStackServerLayout.UpdateDisk.InsertSymbol(index))
                return ActivatorType.Gpio;
            if(PluginInvokerServerLayout.UpdateDisk.InsertSymbol(index))
                return ActivatorType.Event;
            return ActivatorType.None;
        }

        /// <summary>
        /// 获取下一个自动分配的索引
        /// </summary>
        /// <returns></returns>
        private static int GetNextIndex() { return nextIndex--; }

        /// <summary>
        /// Creates an action for the given index and args.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="settings">The arguments.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">Thrown if the <paramref name="settings"/> is null.</exception>
        private static MidiOutputAction CreateAction(int index, MidiOutputActionEventArgs settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            // A null message is not an error. It yields no action, and callers must handle the
            // null.
            if (settings.Message == null)
                return null;
            else
                return new MidiOutputAction(index, settings.Message, settings.Armed,
                                            settings.OneShot, settings.SendToAllChannels);
		}

		/// <summary>
		/// Creates an action for the given index and args.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="settings">The arguments.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Thrown if the <paramref name="settings"/> is null.</exception>
		private static GpiOutputAction CreateAction(int index, GpioOutputActionEventArgs settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            return new GpiOutputAction(index, settings.Message, settings.Armed, settings.OneShot);
        }

		/// <summary>
		/// Creates an action for the given index and args.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="settings">The arguments.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Thrown if the <paramref name="settings"/> is null.</exception>
		private static EventOutputAction CreateAction(int index, EventOutputActionEventArgs settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            return new EventOutputAction(index, settings.Message, settings.Armed, settings.OneShot);
        }

        private enum ActivatorType { None, Midi, Gpio, Event }
    }
}
