using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// The drop-down content of <see cref="C1FindAndReplaceTool"/> (its data context is the tool's
    /// Proxy): Find Next selects the next match after the selection, wrapping around; Replace
    /// replaces the selected match and finds the next; Replace All replaces every match as one
    /// undo step. Matches ignore case.
    /// </summary>
    public class C1FindAndReplacePanel : UserControl
    {
        private readonly TextBox _find = new TextBox { Width = 200, Margin = new Thickness(0, 2, 0, 4) };
        private readonly TextBox _replace = new TextBox { Width = 200, Margin = new Thickness(0, 2, 0, 4) };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };

        public C1FindAndReplacePanel()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(Button("Find Next", FindNext));
            buttons.Children.Add(Button("Replace", Replace));
            buttons.Children.Add(Button("Replace All", ReplaceAll));
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = "Find what:" });
            panel.Children.Add(_find);
            panel.Children.Add(new TextBlock { Text = "Replace with:" });
            panel.Children.Add(_replace);
            panel.Children.Add(buttons);
            panel.Children.Add(_status);
            Content = panel;
        }

        private C1RichTextBox RichTextBox
        {
            get
            {
                var proxy = DataContext as C1FindAndReplaceTool.Proxy;
                return proxy == null ? null : proxy.RichTextBox;
            }
        }

        private Button Button(string text, Action<C1RichTextBox> action)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(4, 1, 4, 1) };
            button.Click += (s, e) =>
            {
                _status.Text = "";
                if (RichTextBox != null && _find.Text.Length > 0)
                    action(RichTextBox);
            };
            return button;
        }

        private void FindNext(C1RichTextBox box)
        {
            var text = box.Text;
            var i = text.IndexOf(_find.Text, Math.Min(box.Selection.End.TextOffset, text.Length), StringComparison.CurrentCultureIgnoreCase);
            if (i < 0)
                i = text.IndexOf(_find.Text, StringComparison.CurrentCultureIgnoreCase);
            if (i < 0)
            {
                _status.Text = "Not found.";
                return;
            }
            box.Select(i, _find.Text.Length);
            box.ScrollIntoView(box.Selection.Start);
        }

        private void Replace(C1RichTextBox box)
        {
            var selection = box.Selection;
            if (string.Equals(selection.Text, _find.Text, StringComparison.CurrentCultureIgnoreCase))
            {
                var start = selection.Start.TextOffset;
                using (new DocumentHistoryGroup(box.DocumentHistory))
                {
                    selection.Text = _replace.Text;
                }
                box.Select(start + _replace.Text.Length, 0);
            }
            FindNext(box);
        }

        private void ReplaceAll(C1RichTextBox box)
        {
            var text = box.Text;
            var found = new List<int>();
            for (int i = text.IndexOf(_find.Text, StringComparison.CurrentCultureIgnoreCase); i >= 0;
                i = text.IndexOf(_find.Text, i + _find.Text.Length, StringComparison.CurrentCultureIgnoreCase))
            {
                found.Add(i);
            }
            // From the last match back, so the offsets of the earlier ones stay right.
            using (new DocumentHistoryGroup(box.DocumentHistory))
            {
                for (int k = found.Count - 1; k >= 0; k--)
                {
                    new C1TextRange(box.Document, found[k], _find.Text.Length).Text = _replace.Text;
                }
            }
            _status.Text = found.Count + " replaced.";
            box.Focus();
        }
    }
}
