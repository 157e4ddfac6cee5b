using System;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    /// <summary>How the rich text box lays out its document: as running text, or as pages.</summary>
    public enum TextViewMode
    {
        Draft,
        Print
    }

    /// <summary>When a click on a hyperlink raises RequestNavigate: with the Ctrl key held, or always.</summary>
    public enum NavigationMode
    {
        OnControlKey,
        Always
    }

    /// <summary>Event data of the rich text box's TextChanged.</summary>
    public class C1TextChangedEventArgs : EventArgs
    {
    }

    /// <summary>Event data of the rich text box's RequestNavigate: the hyperlink clicked.</summary>
    public class RequestNavigateEventArgs : EventArgs
    {
        public RequestNavigateEventArgs(C1Hyperlink hyperlink)
        {
            Hyperlink = hyperlink;
        }

        public C1Hyperlink Hyperlink { get; private set; }
    }
}
