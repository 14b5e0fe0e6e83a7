namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    /// <summary>
    /// A part of the video that is kept, between two markers. Like VideoCutIntervalRecord, call
    /// UpdateRemainInterval after moving a marker.
    /// </summary>
    public class VideoRemainIntervalRecord : GalaSoft.MvvmLight.ViewModelBase
    {
        private VideoCutPositionRecord _startRemainPosition;
        private VideoCutPositionRecord _endRemainPosition;

        public VideoCutPositionRecord StartRemainPosition
        {
            get { return _startRemainPosition; }
            set
            {
                _startRemainPosition = value;
                this.RaisePropertyChanged(nameof(StartRemainPosition));
                UpdateRemainInterval();
            }
        }

        public VideoCutPositionRecord EndRemainPosition
        {
            get { return _endRemainPosition; }
            set
            {
                _endRemainPosition = value;
                this.RaisePropertyChanged(nameof(EndRemainPosition));
                UpdateRemainInterval();
            }
        }

        /// <summary>
        /// Width of the kept part on the timeline; both markers must be set.
        /// </summary>
        public double RemainInterval
        {
            get { return EndRemainPosition.CutPosX - StartRemainPosition.CutPosX; }
        }

        public void UpdateRemainInterval()
        {
            this.RaisePropertyChanged(nameof(RemainInterval));
        }
    }
}
