// Namespaces the app names in its using lines and that hold nothing of their own yet. A
// namespace only exists in a built library through a type, hence one empty type each.
namespace ScreenRecorderPlus.Core.Config
{
    internal static class NamespaceHolder { }
}

namespace ScreenRecorderPlus.Core.Constants
{
    internal static class NamespaceHolder { }
}

namespace ScreenRecorderPlus.Core.Localization
{
    internal static class NamespaceHolder { }
}

namespace ScreenRecorderPlus.Core.ViewModels
{
    internal static class NamespaceHolder { }
}
