/*
 * Starts a command line as the user who owns a running explorer process, so that a program
 * launched from a service shows up on that user's interactive desktop. Launch opens that process's
 * token, duplicates it as a primary token and hands it to CreateProcessAsUser on the default
 * desktop of winsta0. The structs and enums copy the Win32 layouts and values that the P/Invoke
 * declarations need. Failures are logged with the Win32 error code and not thrown, the two token
 * handles are closed in finally, and the new process and thread handles are closed right after
 * creation.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;

namespace ElreNix.Services.ProcessAsUser
{
    #region Structures

    /// <summary>
    /// Filled by CreateProcessAsUser; the caller owns both handles and must close them.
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
    /// The numeric values are passed straight to DuplicateTokenEx, so they must match the Win32
    /// definitions.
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

    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        public uint Length;
        public IntPtr LpSecurityDescriptor;
        public bool BInheritHandle;
    }

    /// <summary>
    /// Its string fields are marshalled as Ansi because CreateProcessAsUser is declared with
    /// CharSet.Ansi.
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

    /// <summary>
    /// Starts a program on the desktop of the logged-in user: the service itself has none.
    /// </summary>
    public class ProcessAsUser
    {
        private const uint TokenDuplicate = 0x0002;
        private const uint MaximumAllowed = 0x02000000;
        private const uint NormalPriorityClass = 0x00000020;
        private const uint CreateNewConsole = 0x00000010;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProcessAsUser));

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, ref SECURITY_ATTRIBUTES tokenAttributes,
            SECURITY_IMPERSONATION_LEVEL impersonationLevel, TOKEN_TYPE tokenType, out IntPtr newToken);

        // Ansi, as the strings of STARTUPINFO are marshalled.
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            ref SECURITY_ATTRIBUTES processAttributes, ref SECURITY_ATTRIBUTES threadAttributes, bool inheritHandles,
            uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Duplicates the token of the user's desktop process (explorer) as a primary token and
        /// creates the process with it. Starts nothing where no user is logged in.
        /// </summary>
        public static void Launch(string commandLine)
        {
            // If several users are logged in, the first explorer process returned decides which
            // user and session the program starts in.
            var desktopProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
            if (desktopProcess == null)
            {
                Logger.Warn("No logged-in user to start for: " + commandLine);
                return;
            }

            // Both start as zero so that finally closes only handles that were actually obtained.
            IntPtr token = IntPtr.Zero, primaryToken = IntPtr.Zero;
            try
            {
                var attributes = new SECURITY_ATTRIBUTES();
                // Win32 reads the size of each structure from its first field, so Length and Cb
                // are set to their own marshalled sizes.
                attributes.Length = (uint) Marshal.SizeOf(attributes);
                // Names the interactive window station and desktop, where the user can see the
                // window.
                var startupInfo = new STARTUPINFO {LpDesktop = @"winsta0\default"};
                startupInfo.Cb = (uint) Marshal.SizeOf(startupInfo);

                // Short-circuit evaluation means each call runs only if the previous one
                // succeeded. Because the imports set SetLastError, GetLastWin32Error then reports
                // the error of whichever call failed.
                if (!OpenProcessToken(desktopProcess.Handle, TokenDuplicate, out token) ||
                    !DuplicateTokenEx(token, MaximumAllowed, ref attributes, SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                        TOKEN_TYPE.TokenPrimary, out primaryToken) ||
                    !CreateProcessAsUser(primaryToken, null, commandLine, ref attributes, ref attributes, false,
                        NormalPriorityClass | CreateNewConsole, IntPtr.Zero, null, ref startupInfo, out var processInformation))
                {
                    Logger.Error($"Unable to start {commandLine}: error {Marshal.GetLastWin32Error()}");
                    return;
                }

                // The started program keeps running on its own: its handles are only released
                // here, never waited on.
                CloseHandle(processInformation.Process);
                CloseHandle(processInformation.Thread);
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
            }
        }
    }
}
