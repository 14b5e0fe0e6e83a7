// Namespaces that files import but that hold no types in this version.
namespace ScreenRecorderLeClient.Core { }
namespace ScreenRecorderLeClient.FFMPEG { }
namespace ScreenRecorderLeClient.ViewModels.Tools { }
