using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using C1.WPF.SpellChecker;
using C1.WPF.Toolbar;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// A toolbar for a <see cref="C1RichTextBox"/>. It is the context of the tools it holds: its
    /// Context attached property, which every element inside inherits, is the toolbar itself, so the
    /// tools bind to its RichTextBox, FontFamilies, FontSizes and SpellChecker.
    /// </summary>
    public class C1RichTextBoxToolbar : C1Toolbar
    {
        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached("Context", typeof(object), typeof(C1RichTextBoxToolbar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty RichTextBoxProperty = DependencyProperty.Register("RichTextBox", typeof(C1RichTextBox), typeof(C1RichTextBoxToolbar), new PropertyMetadata(null));

        public static readonly DependencyProperty FontFamiliesProperty = DependencyProperty.Register("FontFamilies", typeof(IEnumerable), typeof(C1RichTextBoxToolbar), new PropertyMetadata(null));

        public static readonly DependencyProperty FontSizesProperty = DependencyProperty.Register("FontSizes", typeof(IEnumerable), typeof(C1RichTextBoxToolbar), new PropertyMetadata(null));

        public static readonly DependencyProperty SpellCheckerProperty = DependencyProperty.Register("SpellChecker", typeof(C1SpellChecker), typeof(C1RichTextBoxToolbar), new PropertyMetadata(null));

        public C1RichTextBoxToolbar()
        {
            SetContext(this, this);
            FontFamilies = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            // Sizes in points, as the font size tool shows them.
            FontSizes = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
        }

        public static object GetContext(DependencyObject element)
        {
            return element.GetValue(ContextProperty);
        }

        public static void SetContext(DependencyObject element, object value)
        {
            element.SetValue(ContextProperty, value);
        }

        /// <summary>The rich text box the tools act on.</summary>
        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        /// <summary>The font families the font tool offers.</summary>
        public IEnumerable FontFamilies
        {
            get { return (IEnumerable)GetValue(FontFamiliesProperty); }
            set { SetValue(FontFamiliesProperty, value); }
        }

        /// <summary>The font sizes, in points, the font size tool offers.</summary>
        public IEnumerable FontSizes
        {
            get { return (IEnumerable)GetValue(FontSizesProperty); }
            set { SetValue(FontSizesProperty, value); }
        }

        /// <summary>The spell checker of the spell check tool.</summary>
        public C1SpellChecker SpellChecker
        {
            get { return (C1SpellChecker)GetValue(SpellCheckerProperty); }
            set { SetValue(SpellCheckerProperty, value); }
        }
    }
}
