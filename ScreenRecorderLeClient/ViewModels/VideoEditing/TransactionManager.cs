using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    /// <summary>
    /// One undoable edit of the timeline.
    /// </summary>
    public interface ITransaction
    {
        void Do();

        void Undo();
    }

    /// <summary>
    /// Undo and redo history of the video editor. A new edit clears what could be redone.
    /// </summary>
    public class TransactionManager
    {
        private readonly Stack<ITransaction> undoStack = new Stack<ITransaction>();
        private readonly Stack<ITransaction> redoStack = new Stack<ITransaction>();

        public static TransactionManager Instance { get; } = new TransactionManager();

        /// <summary>
        /// Runs the edit and records it.
        /// </summary>
        public void PushTransaction(ITransaction t)
        {
            t.Do();
            undoStack.Push(t);
            redoStack.Clear();
        }

        public void Undo()
        {
            if (undoStack.Count == 0)
            {
                return;
            }
            var t = undoStack.Pop();
            t.Undo();
            redoStack.Push(t);
        }

        /// <summary>
        /// Forgets the history, whose edits belong to an editor that is gone.
        /// </summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        public void Redo()
        {
            if (redoStack.Count == 0)
            {
                return;
            }
            var t = redoStack.Pop();
            t.Do();
            undoStack.Push(t);
        }
    }

    /// <summary>
    /// Adds a cut marker at the cursor; a marker already at that time is not added twice.
    /// </summary>
    public class CutTransaction : ITransaction
    {
        private readonly OverrideSlider slider;
        private readonly VideoCutPositionRecord point;
        private bool added;

        public CutTransaction(OverrideSlider slider, Point cutPoint, double cutValue, VideoCutIntervalRecord area)
        {
            this.slider = slider;
            point = new VideoCutPositionRecord { CutPosX = cutPoint.X, CutValue = cutValue };
        }

        public void Do()
        {
            var points = slider.VideoCutPointCollection as IList;
            added = points != null && !slider.VideoCutPointCollection.Any(p => p.CutValue == point.CutValue);
            if (added)
            {
                points.Add(point);
            }
        }

        public void Undo()
        {
            if (added)
            {
                (slider.VideoCutPointCollection as IList).Remove(point);
            }
        }
    }

    /// <summary>
    /// Marks the part between the markers around the cursor as deleted; a part already deleted
    /// is not added twice.
    /// </summary>
    public class DeleteTransaction : ITransaction
    {
        private readonly OverrideSlider slider;
        private readonly VideoCutIntervalRecord area;
        private bool added;

        public DeleteTransaction(OverrideSlider slider, Point cutPoint, double cutValue, VideoCutIntervalRecord area)
        {
            this.slider = slider;
            this.area = area;
        }

        public void Do()
        {
            var areas = slider.VideoDeleteAreaCollection as IList;
            added = areas != null && !slider.VideoDeleteAreaCollection.Any(a => a == area);
            if (added)
            {
                areas.Add(area);
            }
        }

        public void Undo()
        {
            if (added)
            {
                (slider.VideoDeleteAreaCollection as IList).Remove(area);
            }
        }
    }
}
