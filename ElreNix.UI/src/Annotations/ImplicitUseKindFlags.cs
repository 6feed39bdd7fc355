using System;

namespace ElreNix.UI.Annotations
{
    /// <summary>
    /// How an element marked with UsedImplicitlyAttribute is used.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature
    }
}
