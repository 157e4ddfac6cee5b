// Stand-in for the outside spell checker: checks the words of a control's text against a
// word list of known words (case-insensitive) and reports the number of unknown words.
using System;
using System.Collections.Generic;
using System.Threading;

namespace C1.WPF.SpellChecker
{
    /// <summary>A control whose text can be spell checked.</summary>
    public interface ISpellCheckableControl
    {
        string Text { get; }
    }

    public delegate void CheckControlCompletedEventHandler(object sender, CheckControlCompletedEventArgs e);

    public class CheckControlCompletedEventArgs : EventArgs
    {
        public CheckControlCompletedEventArgs(int errorCount)
        {
            ErrorCount = errorCount;
        }

        /// <summary>The number of words not in the word list.</summary>
        public int ErrorCount { get; private set; }
    }

    public class C1SpellChecker
    {
        private readonly HashSet<string> _wordList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The known words.</summary>
        public ICollection<string> WordList
        {
            get { return _wordList; }
        }

        public event CheckControlCompletedEventHandler CheckControlCompleted;

        /// <summary>Checks the control's text; CheckControlCompleted reports the result afterwards.</summary>
        public void CheckControlAsync(object control)
        {
            var checkable = control as ISpellCheckableControl;
            var errors = checkable == null ? 0 : CountUnknownWords(checkable.Text ?? "");
            var context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => OnCheckControlCompleted(errors), null);
            else
                OnCheckControlCompleted(errors);
        }

        private void OnCheckControlCompleted(int errors)
        {
            var handler = CheckControlCompleted;
            if (handler != null)
                handler(this, new CheckControlCompletedEventArgs(errors));
        }

        private int CountUnknownWords(string text)
        {
            int errors = 0, i = 0;
            while (i < text.Length)
            {
                if (!char.IsLetter(text[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                while (i < text.Length && (char.IsLetter(text[i]) || text[i] == '\'' && i + 1 < text.Length && char.IsLetter(text[i + 1])))
                    i++;
                if (!_wordList.Contains(text.Substring(start, i - start)))
                    errors++;
            }
            return errors;
        }
    }
}
