// Stand-in for the HandyControl library: the view model side of a Dialog.
using System;

namespace HandyControl.Tools.Extension
{
    /// <summary>
    /// Result is what the dialog returns; the dialog sets CloseAction, which the view model calls
    /// once Result is set.
    /// </summary>
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }
}
