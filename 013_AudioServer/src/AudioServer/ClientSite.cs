/*
 * Contract exposing three Input properties, three events and an index-taking method; the alias
 * XmlFileHelper names InputProcessingBlock, not any XML type.
 */
using XmlFileHelper = AudioServer.InputProcessingBlock;
using System;

namespace AudioServer;

internal interface ClientSite
{
    XmlFileHelper.Input DisableConnection { get; }
    XmlFileHelper.Input ClearActivity { get; }
    XmlFileHelper.Input AddPackage { get; }

    event XmlFileHelper.MenuItemTable lockInstanceAndreasonCount;
    event XmlFileHelper.MethodEditor reasonToken;
    event Action namesCache;
    void PrintPane(int index);
}
