/*
 * Data holder for one export: the media source, its natural duration, a start-to-end range and the
 * export kind.
 */
using System;

namespace ScreenRecorderLeClient.Classes
{
    public class ExportModel
    {
        public string MediaSource { get; set; }

        public TimeSpan NaturalDuration { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public ExportEnum ExportEnum { get; set; }
    }
}
