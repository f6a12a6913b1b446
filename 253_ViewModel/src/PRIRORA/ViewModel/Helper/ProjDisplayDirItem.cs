/*
 * Stores a DirItem, records where the last dot falls in ItemName (-1 if none), then calls
 * UpdateProps.
 */
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.ViewModel.Helper
{
    public class ProjDisplayDirItem : DisplayDirItem
    {
		public ProjDisplayDirItem( DirItem dirItem )
		{
            m_dirItem = dirItem;

            m_extnIndex = ItemName.LastIndexOf('.');

            UpdateProps();
		}
    }
}
