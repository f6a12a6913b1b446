/*
 * At type initialisation, maps each InputSourceControlParameterId entry that the attribute helper
 * returns with a DisplayAsAttribute to its DisplayAs value. It then derives a set of those
 * entries' names. EnableQueue is just the enum's ToString, so the set holds enum member names,
 * such as "Gain", and InsertXmlFile exposes it.
 */
using LiveAudioServer.IO;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.CompensatingGainCtrl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Control;
using PRIRORA.NetworkTypes.Convert;
using PRIRORA.NetworkTypes.GenericControl;
using PRIRORA.NetworkTypes.Parameters;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    static class ClientTableDatabaseEditor
    {
        static readonly Dictionary<InputSourceControlParameterId, DisplayAs> displayAsById = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, DisplayAsAttribute>().ToDictionary(entry => entry.Key, entry => entry.Value.DisplayAs);
        public static string EnableQueue(this InputSourceControlParameterId parameterId)
        {
            return parameterId.ToString();
        }

        /// <summary>
        /// Static field initialisers run in textual order, so displayAsById must stay declared
        /// above this set, which reads its keys.
        /// </summary>
        static readonly HashSet<string> parameterNames = new HashSet<string>(displayAsById.Keys.Select(parameterId => parameterId.EnableQueue()));
        /// <summary>
        /// Returns the same set instance on every access, so any change made through it is seen by
        /// all callers.
        /// </summary>
        public static HashSet<string> InsertXmlFile => parameterNames;
    }
}
