using System.Windows.Input;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// The modifier flags of RegisterHotKey (Alt 1, Ctrl 2, Shift 4, Win 8), which WPF's
    /// ModifierKeys shares, so a ModifierKeys value converts as it is.
    /// </summary>
    public struct Modifiers
    {
        public static readonly Modifiers Alt = new Modifiers(1);

        internal readonly int Flags;

        internal Modifiers(int flags)
        {
            Flags = flags;
        }

        public static implicit operator Modifiers(ModifierKeys keys) => new Modifiers((int)keys);
    }
}
