/*
 * Opens the store's rating page through the Windows shell, but only after the registry shows an
 * installed store client whose DisplayVersion parses as 8.7 or later. The version check reads the
 * 32-bit view of HKLM first and falls back to the 64-bit view. Failures are logged rather than
 * thrown from the try block.
 */
using Microsoft.Win32;
using Torlavex.AppBase.Ratings;
using System;
using System.Runtime.InteropServices;

namespace Torlavex.AppBase.EvritraAccount;

public class EvritraStoreRating : IRating
{
    private const int SW_SHOWNORMAL = 1;

    public EvritraStoreRatingOptions Options { get; }
    private readonly Version r_minVer = new Version(8, 7, 0, 0);

    public EvritraStoreRating(EvritraStoreRatingOptions options)
    {
        Options = options;
    }

    private bool IsAppstoreVersion_8_7_OrLater(RegistryKey baseReg)
    {
        using var regKey = baseReg.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EvritraAppStore_is1");
        if (regKey is null)
        {
            return false;
        }

        // A missing or non-string value makes the as cast yield null, which TryParse rejects, so
        // the check returns false.
        if (Version.TryParse(regKey.GetValue("DisplayVersion") as string, out var version))
        {
            return version >= r_minVer;
        }

        return false;
    }

    private bool IsAppstoreVersion_8_7_OrLater()
    {
        using var baseReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        if (IsAppstoreVersion_8_7_OrLater(baseReg))
        {
            return true;
        }

        // Reached only when the 32-bit view has no qualifying entry.
        using var reg64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        if (IsAppstoreVersion_8_7_OrLater(reg64))
        {
            return true;
        }

        return false;
    }

    public void OpenRatingWindow()
    {
        try
        {
            if (!IsAppstoreVersion_8_7_OrLater())
            {
                Torlavex.Common.TorlavexDev.Logger.Warn("联想商店版本过低，无法打开评分窗口", nameof(OpenRatingWindow));
                return;
            }
            // The "open" verb lets the shell choose the handler for the URL. A null Url is not
            // guarded here despite the null-forgiving operator.
            var result = ShellExecute(IntPtr.Zero, "open", Options.Url!, "", "", SW_SHOWNORMAL);
            // ShellExecute returns a value above 32 on success, so 32 or less is an error code
            // that is logged but not raised.
            if ((int)result <= 32)
            {
                Torlavex.Common.TorlavexDev.Logger.Error($"打开联想商店评分窗口失败，Error code: {result}", nameof(OpenRatingWindow));
            }
        }
        catch (Exception ex)
        {
            Torlavex.Common.TorlavexDev.Logger.Error($"打开联想商店评分窗口失败：{ex}", nameof(OpenRatingWindow));
        }
    }

    [DllImport("shell32.dll", SetLastError = true)]
    private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
}
