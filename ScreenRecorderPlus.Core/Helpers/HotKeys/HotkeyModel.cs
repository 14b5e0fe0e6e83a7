/*
 * A hotkey as stored JSON: the key, the raw modifier flags and whether it is active.
 */
using System.Windows.Forms;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// A hotkey as the settings store it.
    /// </summary>
    public class HotkeyModel
    {
        public Keys Key { get; set; }
        public int Modifiers { get; set; }
        public bool IsActive { get; set; }

        public HotkeyModel()
        {
        }

        public HotkeyModel(Keys key, Modifiers modifiers, bool isActive)
        {
            Key = key;
            // Keeps the flag number, which HotKeyHelper turns back into a Modifiers.
            Modifiers = modifiers.Flags;
            IsActive = isActive;
        }
    }
}
