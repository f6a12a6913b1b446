using System;

namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// Tells of a label association registered or changed.
    /// </summary>
    public class LabelAssociationEventArgs : EventArgs
    {
        public LabelAssociationEventArgs(LabelAssociation labelAssociation)
        {
            LabelAssociation = labelAssociation;
        }

        public LabelAssociation LabelAssociation { get; private set; }
    }
}
