namespace System.Windows
{
    public class Window
    {
    }
}

namespace System.Windows.Interop
{
    /// <summary>Named in EvritraAccount.LoginAsync; only reached with a window, which no test passes.</summary>
    public class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        public IntPtr Handle => IntPtr.Zero;
    }
}
