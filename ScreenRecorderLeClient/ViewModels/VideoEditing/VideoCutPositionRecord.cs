/*
 * Represents one cut point with a position and a time value, and offers the time as display text
 * for binding. Setting either value raises its own change and then a refresh of the display text,
 * and equality compares both numbers.
 */
using System;

namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    public class VideoCutPositionRecord : GalaSoft.MvvmLight.ViewModelBase
    {
        //剪切位置
        private double _cutPosX;
        //剪切时间
        private double _cutValue;
        //剪切位置
        public double CutPosX
        {
            get
            {
                return _cutPosX;
            }
            set
            {
                _cutPosX = value;
                this.RaisePropertyChanged(nameof(CutPosX));
                UpdateCutInterval();
            }
        }
        //剪切时间
        public double CutValue
        {
            get
            {
                return _cutValue;
            }
            set
            {
                _cutValue = value;
                this.RaisePropertyChanged(nameof(CutValue));
                UpdateCutInterval();
            }
        }
        public string CutValueShow
        {
            get
            {
                // CutValue is read as milliseconds, so 3723004 gives 01:02:03.004; hh is only the
                // hours component, so whole days are not shown.
                return TimeSpan.FromMilliseconds(CutValue).ToString("hh\\:mm\\:ss\\.fff");
            }
        }
        public void UpdateCutInterval()
        {
            this.RaisePropertyChanged(nameof(CutValueShow));
        }
        public static bool operator ==(VideoCutPositionRecord a, VideoCutPositionRecord b)
        {
            // The object casts keep these null checks from recursing into this operator.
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
            // Both doubles must match exactly for two points to be equal.
            return (a.CutPosX == b.CutPosX) && (a.CutValue == b.CutValue);
        }

        public static bool operator !=(VideoCutPositionRecord a, VideoCutPositionRecord b)
        {
            return !(a == b);
        }
    }
}
