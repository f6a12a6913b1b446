/*
 * Base view that sets NamingSchemes to one of a StageBoxViewModel's scheme collections. It picks
 * the collection from the tab a subclass reports through CurrentTab. The choice is recomputed
 * whenever the data context changes, and subclasses call RefreshNamingSchemes themselves, for
 * example on tab selection.
 */
using System;
using System.Windows;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.FrontPanel.IOSetup.Details.Devices;

public class StageBoxView : MenuViewControl
{
    public StageBoxView()
    {
        DataContextChanged += OnDataContextChanged;
    }
    #region header

    /// <summary>
    /// This is null by default, so unless a subclass overrides it, RefreshNamingSchemes leaves
    /// NamingSchemes unchanged.
    /// </summary>
    protected virtual DependencyObject CurrentTab => null;

    protected void RefreshNamingSchemes()
    {
        if (CurrentTab is { } headerItem)
        {
            SetNamingSchemesFromTabId(GetTabId(headerItem));
        }
    }

    private void SetNamingSchemesFromTabId(TabId tabId)
    {
        // A data context that is not a StageBoxViewModel, including null, clears the schemes.
        if (!(DataContext is StageBoxViewModel viewModel))
        {
            NamingSchemes = null;
            return;
        }

        switch (tabId)
        {
            case TabId.None:
                NamingSchemes = null;
                break;
            case TabId.Setup:
                NamingSchemes = viewModel.DeviceNamingSchemes;
                break;
            case TabId.Inputs:
                NamingSchemes = viewModel.InputsNamingSchemes;
                break;
            case TabId.Outputs:
                NamingSchemes = viewModel.OutputsNamingSchemes;
                break;
            default:
                // Any TabId other than the four handled values throws.
                throw new ArgumentOutOfRangeException();
        }
    }
    #endregion
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        RefreshNamingSchemes();
    }
}
