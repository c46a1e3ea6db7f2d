/*
 * Wraps the shell32 CommandLineToArgvW call, which splits a command-line string into arguments by
 * Windows rules, and copies the result into a managed string array.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;
using System.Security;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception();
                }
                var result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // argv points to numArgs consecutive pointers to UTF-16 strings; each is read
                    // at offset i × pointer size, for example 8 bytes apart in a 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }
                return result;
            }
            finally
            {
                // The shell call allocates the pointer array, and it is freed here with LocalFree
                // after the strings have been copied.
                _LocalFree(argv);
            }
        }
    }
}
