/*
 * Holds one cut span as a pair of position records and exposes the distance between them for data
 * binding. Replacing either position raises that property's change and then CutInterval's, and
 * equality compares the two spans position by position.
 */
namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    public class VideoCutIntervalRecord : GalaSoft.MvvmLight.ViewModelBase
    {
        //剪切的开始和结束的位置
        private VideoCutPositionRecord _startCutPosition;
        private VideoCutPositionRecord _endCutPosition;
        //剪切的开始和结束的位置
        public VideoCutPositionRecord StartCutPosition
        {
            get
            {
                return _startCutPosition;
            }
            set
            {
                _startCutPosition = value;
                this.RaisePropertyChanged(nameof(StartCutPosition));
                UpdateCutInterval();
            }
        }
        //剪切的开始和结束的位置
        public VideoCutPositionRecord EndCutPosition
        {
            get
            {
                return _endCutPosition;
            }
            set
            {
                _endCutPosition = value;
                this.RaisePropertyChanged(nameof(EndCutPosition));
                UpdateCutInterval();
            }
        }
        //剪切的时长
        public double CutInterval
        {
            get
            {
                // Measured in CutPosX units: start 120 and end 300 give 180. Both positions must
                // be non-null when this is read, and edits inside an existing position object do
                // not refresh it here.
                return EndCutPosition.CutPosX - StartCutPosition.CutPosX;
            }
        }
        public void UpdateCutInterval()
        {
            this.RaisePropertyChanged(nameof(CutInterval));
        }
        public static bool operator ==(VideoCutIntervalRecord a, VideoCutIntervalRecord b)
        {
            // Casting to object makes these checks compare references instead of calling this
            // operator again.
            if ((object)a == null && (object)b == null)
            {
                //同为null则相等
                return true;
            }
            else if (((object)a == null && (object)b != null) || ((object)a != null && (object)b == null))
            {
                //一方为null则不相等
                return false;
            }
            // Uses the position operator, so spans holding separate but equal-valued positions
            // count as equal.
            return (a.StartCutPosition == b.StartCutPosition) && (a.EndCutPosition == b.EndCutPosition);
        }

        public static bool operator !=(VideoCutIntervalRecord a, VideoCutIntervalRecord b)
        {
            return !(a == b);
        }
    }
}
