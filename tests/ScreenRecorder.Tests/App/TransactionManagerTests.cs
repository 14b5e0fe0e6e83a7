/*
 * Drives TransactionManager with edits that log themselves in a shared list, so the list shows
 * which edits are applied after each push, undo, redo and clear.
 */
using ScreenRecorderLeClient.ViewModels.VideoEditing;
using Xunit;

namespace ScreenRecorder.Tests.App;

public class TransactionManagerTests
{
    private class Edit : ITransaction
    {
        private readonly List<string> log;
        private readonly string name;

        public Edit(List<string> log, string name)
        {
            this.log = log;
            this.name = name;
        }

        public void Do() => log.Add(name);

        /// <summary>
        /// List.Remove drops the first equal entry, so with distinct names the log holds exactly
        /// the applied edits.
        /// </summary>
        public void Undo() => log.Remove(name);
    }

    [Fact]
    public void UndoAndRedoWalkTheHistoryAndANewEditDropsWhatCouldBeRedone()
    {
        var log = new List<string>();
        var history = new TransactionManager();
        history.PushTransaction(new Edit(log, "cut 1"));
        history.PushTransaction(new Edit(log, "cut 2"));
        history.Undo();
        history.Undo();
        // The third undo finds nothing left to undo and must change nothing.
        history.Undo();
        Assert.Empty(log);

        history.Redo();
        Assert.Equal(new[] { "cut 1" }, log);
        // Redo reapplied only "cut 1"; this push discards the undone "cut 2", so the next Redo has
        // nothing to redo.
        history.PushTransaction(new Edit(log, "delete"));
        history.Redo();
        Assert.Equal(new[] { "cut 1", "delete" }, log);
        history.Undo();
        Assert.Equal(new[] { "cut 1" }, log);

        // A new editing session starts without the last one's history.
        history.Clear();
        history.Redo();
        history.Undo();
        Assert.Equal(new[] { "cut 1" }, log);
    }
}
