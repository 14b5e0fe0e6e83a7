// Stand-in for the HandyControl library: the XAML namespace its controls are used under.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
