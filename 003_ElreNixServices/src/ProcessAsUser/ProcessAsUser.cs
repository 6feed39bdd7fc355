using System;
using System.Runtime.InteropServices;

namespace ElreNix.Services.ProcessAsUser
{
    #region Structures

    /// <summary>
    /// The layout must match the native PROCESS_INFORMATION filled in by process creation; the
    /// field order must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PROCESS_INFORMATION
    {
        public IntPtr Process;
        public IntPtr Thread;
        public uint ProcessId;
        public uint ThreadId;
    }

    /// <summary>
    /// The numeric values are those passed to native token duplication and must stay as they are.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3,
    }

    internal enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation = 2
    }

    /// <summary>
    /// Length must be set to the marshalled size of this struct before it is passed to native
    /// calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        public uint Length;
        public IntPtr LpSecurityDescriptor;
        public bool BInheritHandle;
    }

    /// <summary>
    /// Cb must hold the marshalled size of this struct; the field order mirrors the native
    /// STARTUPINFO.
    /// </summary>
    public struct STARTUPINFO
    {
        public uint Cb;
        public string LpReserved;
        public string LpDesktop;
        public string LpTitle;
        public uint DwX;
        public uint DwY;
        public uint DwXSize;
        public uint DwYSize;
        public uint DwXCountChars;
        public uint DwYCountChars;
        public uint DwFillAttribute;
        public uint DwFlags;
        public short WShowWindow;
        public short CbReserved2;
        public IntPtr LpReserved2;
        public IntPtr HStdInput;
        public IntPtr HStdOutput;
        public IntPtr HStdError;
    }

    #endregion
}
