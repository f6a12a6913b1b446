/*
 * Cloneable protobuf contract for an object that holds a settable integer VisitorId and is
 * combined with other instances, MenuItemInfo and MethodStream values. Several members take
 * another TeltanexScope and CheckForm returns one, so implementations are passed to and produced
 * by each other. MenuItemInfo also hands them over singly and as sequences. SaveDialog and
 * EnableControl may be called without their string, which then defaults to null.
 */
using Project;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    /// <summary>
    /// Unlike MenuItemInfo, this contract leaves protobuf list handling at its default.
    /// </summary>
    [ProtoBuf.ProtoContractAttribute]
    public interface TeltanexScope : ICloneable{

        void ReplaceToolbar();

        void SortVector();

        void ClearPlugin();

        void QuoteStub(bool queryID);

        void ExtractTextFile(int queryID, AssignerRegularity activeFont);

        void SelectIcon(MenuItemInfo queryID, int activeFont, BuilderDictionary sessionCache, List<DomainProvider> uriHandle);


        void ShowDatabase();

        void ToggleDevice();

        void QuoteDeployment(MenuItemInfo queryID, MethodStream activeFont, AssemblyTree sessionCache);

        bool ExtractToolbar(TeltanexScope queryID, bool activeFont);

        bool SaveDialog(TeltanexScope queryID, string activeFont = null);


        int VisitorId { get; set; }

        void GenerateSelection(TeltanexScope queryID, MethodStream activeFont, PathStream sessionCache, bool uriHandle);

        /// <summary>
        /// Returns a TeltanexScope, so results can be passed back to the other methods of this
        /// contract.
        /// </summary>
        TeltanexScope CheckForm(MenuItemInfo queryID, MethodStream activeFont, PathStream sessionCache, bool uriHandle);

        bool ReduceAssembly(MethodStream queryID, PathStream activeFont);

        void TestDockingPane(string queryID);

        void SaveOptions();

        void UnregisterOutline(TeltanexScope queryID);

        void NavigateSolution();

        int ClearStore();

        int DeployBuilder();

        bool UpdateServer();

        void EnableControl(TeltanexScope queryID, string activeFont = null);
    }
}
