// Stand-in for the HandyControl library: its slider, used here as a plain Slider.
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class PreviewSlider : Slider
    {
    }
}
