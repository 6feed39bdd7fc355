using System;

namespace ElreNix.UI.Annotations
{
    /// <summary>
    /// Which parts of an element marked with UsedImplicitlyAttribute are used.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members,
        Default = Itself
    }
}
