/*
 * Tells whether the process runs as a package by asking kernel32 for its package name and checking
 * for the no-package error.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class EnvironmentHelper
    {
        private const int AppModelErrorNoPackage = 15700;

        /// <summary>
        /// True when the app runs packaged (installed from the Store). Windows before 8 has no
        /// packages.
        /// </summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                try
                {
                    int length = 0;
                    // A zero length and no buffer only probe the call; any result but the
                    // no-package code counts as packaged.
                    return GetCurrentPackageFullName(ref length, null) != AppModelErrorNoPackage;
                }
                catch (EntryPointNotFoundException)
                {
                    // Windows without packages lacks this function, so the call throws instead.
                    return false;
                }
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int length, StringBuilder name);
    }
}
