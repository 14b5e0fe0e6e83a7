/*
 * Checks the cut and remain interval records built over shared marker records: widths come from
 * the markers' X positions, change notices come only from the explicit update calls, and ==
 * compares by marker values.
 */
using ScreenRecorderLeClient.ViewModels.VideoEditing;
using Xunit;

namespace ScreenRecorder.Tests.App;

public class VideoEditingTests
{
    /// <summary>
    /// Builds a marker at timeline position x holding a time of ms milliseconds.
    /// </summary>
    private static VideoCutPositionRecord At(double x, double ms) => new() { CutPosX = x, CutValue = ms };

    [Fact]
    public void IntervalsFollowTheirMarkersWhenToldAndMatchByMarkerValues()
    {
        var start = At(100, 12000);
        var end = At(300, 45000);
        var deleted = new VideoCutIntervalRecord { StartCutPosition = start, EndCutPosition = end };
        var kept = new VideoRemainIntervalRecord { StartRemainPosition = start, EndRemainPosition = end };
        // Width is end X minus start X: 300 - 100 = 200, the same for both record kinds.
        Assert.Equal(200, deleted.CutInterval);
        Assert.Equal(200, kept.RemainInterval);
        Assert.Equal("00:00:45.000", end.CutValueShow);

        // A wider timeline moves the markers; the intervals tell the view only when updated.
        var raised = new List<string>();
        deleted.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
        kept.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
        end.CutPosX = 600;
        deleted.UpdateCutInterval();
        kept.UpdateRemainInterval();
        // Moving the end marker raised nothing on either interval; each update call raised exactly
        // its own property.
        Assert.Equal(new[] { "CutInterval", "RemainInterval" }, raised);
        Assert.Equal(500, kept.RemainInterval);

        // The part around the cursor is rebuilt from copies and still finds the deleted part.
        Assert.True(new VideoCutIntervalRecord { StartCutPosition = At(100, 12000), EndCutPosition = At(600, 45000) } == deleted);
        Assert.True(new VideoCutIntervalRecord { StartCutPosition = At(100, 12000), EndCutPosition = At(600, 45001) } != deleted);
        Assert.False(deleted == null);
    }
}
