using System;
using System.Collections.Generic;

namespace C1.WPF.RichTextBox.Documents
{
    // One recorded change of a document, which can be reverted and made again.
    internal interface IUndoAction
    {
        void Undo();
        void Redo();
    }

    /// <summary>
    /// The undo and redo history of a document: it records every change of the document it is
    /// made for, from then on. A change made while no <see cref="DocumentHistoryGroup"/> is open
    /// is one step; the changes made while groups are open form one step when the outermost closes,
    /// unless all they do is split runs.
    /// </summary>
    public class DocumentHistory
    {
        private readonly List<List<IUndoAction>> _undo = new List<List<IUndoAction>>();
        private readonly List<List<IUndoAction>> _redo = new List<List<IUndoAction>>();
        private List<IUndoAction> _group;
        private int _groupDepth;
        private bool _replaying;
        private DocumentHistory _outer;
        // Whether the open group changed its document beyond splitting runs.
        private bool _changed;
        // Runs split by groups that changed nothing else, which make no step of their own: the
        // next step takes them in, and undo and redo join them again first.
        private readonly List<IUndoAction> _splits = new List<IUndoAction>();

        // Set while a range splits its runs, which changes neither the text nor its format.
        internal bool Splitting;

        // The history whose group is open: it also records the changes of elements taken out of
        // its document, which an undo step may put back, so that undo and redo find them as they were.
        [ThreadStatic]
        private static DocumentHistory _active;

        internal static DocumentHistory Active => _active;

        public DocumentHistory(C1Document document)
        {
            document.History = this;
        }

        public event EventHandler HistoryChanged;

        public bool CanUndo => _undo.Count > 0;

        public bool CanRedo => _redo.Count > 0;

        public void Undo()
        {
            Replay(_undo, _redo, true);
        }

        public void Redo()
        {
            Replay(_redo, _undo, false);
        }

        // Moves the last step of one stack to the other, reverting or repeating it. Inside an
        // open group, the group's own changes so far are rolled back first, and runs split since
        // the last step are joined again, so that the step meets the document as it left it.
        private void Replay(List<List<IUndoAction>> from, List<List<IUndoAction>> to, bool undo)
        {
            if (from.Count == 0) return;
            _replaying = true;
            try
            {
                if (_group != null)
                {
                    _splits.AddRange(_group);
                    _group.Clear();
                }
                for (int i = _splits.Count - 1; i >= 0; i--) _splits[i].Undo();
                _splits.Clear();
                var step = from[from.Count - 1];
                from.RemoveAt(from.Count - 1);
                if (undo)
                {
                    for (int i = step.Count - 1; i >= 0; i--) step[i].Undo();
                }
                else
                {
                    foreach (var action in step) action.Redo();
                }
                to.Add(step);
            }
            finally
            {
                _replaying = false;
            }
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Record(IUndoAction action)
        {
            if (_replaying) return;
            if (_group != null)
            {
                _group.Add(action);
                _changed |= !Splitting;
            }
            else
            {
                Commit(new List<IUndoAction> { action });
            }
        }

        private void Commit(List<IUndoAction> step)
        {
            step.InsertRange(0, _splits);
            _splits.Clear();
            _undo.Add(step);
            _redo.Clear();
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OpenGroup()
        {
            if (_groupDepth++ > 0) return;
            _group = new List<IUndoAction>();
            _changed = false;
            _outer = _active;
            _active = this;
        }

        internal void CloseGroup()
        {
            if (_groupDepth == 0 || --_groupDepth > 0) return;
            var step = _group;
            _group = null;
            _active = _outer;
            _outer = null;
            if (!_changed) _splits.AddRange(step);
            else if (step.Count > 0) Commit(step);
        }
    }

    /// <summary>Makes every change made while it is open one undo step; Dispose closes it.</summary>
    public class DocumentHistoryGroup : IDisposable
    {
        private DocumentHistory _history;

        public DocumentHistoryGroup(DocumentHistory history)
        {
            _history = history;
            _history?.OpenGroup();
        }

        public void Dispose()
        {
            _history?.CloseGroup();
            _history = null;
        }
    }
}
