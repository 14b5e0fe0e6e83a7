using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using ScreenRecorder.Language;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// A system-wide hotkey. Its WM_HOTKEY reaches HotkeyListener with this Id.
    /// </summary>
    public class Hotkey
    {
        private static int lastId;
        // Kept as a number so the class loads without Windows Forms.
        private int key;
        private bool registered;

        public int Id { get; } = Interlocked.Increment(ref lastId);
        public Keys Key => (Keys)key;
        public Modifiers Modifiers { get; private set; }

        public Hotkey(Keys key, Modifiers modifiers)
        {
            Change(key, modifiers);
        }

        /// <summary>
        /// Registers the new combination in place of the old one. A combination another program
        /// already holds stays shown but does not fire.
        /// </summary>
        public void Change(Keys key, Modifiers modifiers)
        {
            Unregister();
            this.key = (int)key;
            Modifiers = modifiers;
            if (key != Keys.None)
            {
                registered = User32.RegisterHotKey(HotkeyListener.Handle, Id, modifiers.Flags, (int)key);
            }
        }

        /// <summary>
        /// Clears the hotkey; it shows as "None" until changed again.
        /// </summary>
        public void Unregister()
        {
            if (registered)
            {
                User32.UnregisterHotKey(HotkeyListener.Handle, Id);
            }
            registered = false;
            key = (int)Keys.None;
            Modifiers = default;
        }

        // The settings page builds the same "Ctrl + Alt + Shift + " prefix while a key is typed.
        public override string ToString()
        {
            if (Key == Keys.None)
            {
                return LanguageHelper.GetValue("None");
            }
            string text = "";
            if ((Modifiers.Flags & (int)ModifierKeys.Control) != 0) text += "Ctrl + ";
            if ((Modifiers.Flags & (int)ModifierKeys.Alt) != 0) text += "Alt + ";
            if ((Modifiers.Flags & (int)ModifierKeys.Shift) != 0) text += "Shift + ";
            return text + Key;
        }
    }
}
