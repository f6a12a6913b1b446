/*
 * Authorisation request kinds; None (0) has no Description, while each of the other four carries a
 * display label.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    public enum AuthorisationRequest
    {
        None,
        [Description("Authorise")]
        AuthoriseFromPassword,
        [Description("Change password")]
        ChangeAuthorisedPassword,
        [Description("Set no password")]
        SetNoPassword,
        [Description("De-authorise")]
        DeAuthorise
    };
}
