using System.Windows;
using System.Windows.Data;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Provides helper methods for implementing RichText derived tools.
  /// </summary>
  public static class C1RichTextTool {
    /// <summary>
    /// The handlers attached to the editor are stored on the tool itself so they can be detached
    /// later when the tool switches to another editor.
    /// </summary>
    private static DependencyProperty TextChangedHandlerProperty =
      DependencyProperty.RegisterAttached("TextChangedHandler", typeof(System.EventHandler<C1TextChangedEventArgs>), typeof(C1RichTextTool), new PropertyMetadata(null));

    private static DependencyProperty SelectionChangedHandlerProperty =
      DependencyProperty.RegisterAttached("SelectionChangedHandler", typeof(System.EventHandler), typeof(C1RichTextTool), new PropertyMetadata(null));

    private static DependencyProperty DocumentChangedHandlerProperty =
      DependencyProperty.RegisterAttached("DocumentChangedHandler", typeof(System.EventHandler), typeof(C1RichTextTool), new PropertyMetadata(null));

    /// <summary>
    /// The registered name differs from the field name; code looking it up by name must use
    /// "ViewModeHandler".
    /// </summary>
    private static DependencyProperty ViewModeChangedHandlerProperty =
      DependencyProperty.RegisterAttached("ViewModeHandler", typeof(System.EventHandler<C1.WPF.PropertyChangedEventArgs<TextViewMode>>), typeof(C1RichTextTool), new PropertyMetadata(null));

    /// <summary>
    /// Registers a <see cref="DependencyProperty"/> for a tool interacting with a <see cref="C1RichTextBox"/>.
    /// </summary>
    /// <param name="ownerType">
    /// The type of the owner of the tool.
    /// </param>
    /// <returns>
    /// The registered <see cref="DependencyProperty"/>.
    /// </returns>
    /// <remarks>
    /// <para>The registered property has a property changed callback which calls the owning tools Update method 
    /// when the property value changes and sets up property bindings between the rich text box and tool, ensuring
    /// that updates are received in a timely manner.</para>
    /// </remarks>
    public static DependencyProperty RegisterProperty(System.Type ownerType) {
      // Each owner type registers its own "RichTextBox" property, but all share the same callback
      // that rewires the event handlers.
      return DependencyProperty.Register("RichTextBox", typeof(C1.WPF.RichTextBox.C1RichTextBox), ownerType, new PropertyMetadata(OnRichTextBoxChanged));
    }

    /// <summary>
    /// Initializes the specified element for interaction with a <see cref="C1RichTextBox"/>.
    /// </summary>
    /// <param name="element">
    /// The <see cref="FrameworkElement"/> to initialize.
    /// </param>
    /// <param name="property">
    /// The <see cref="DependencyProperty"/> to set up.
    /// </param>
    /// <remarks>
    /// <para><see cref="C1RichTextTool"/> facilitates the creation of RichText derived <see cref="C1.WPF.Toolbar.C1ToolbarTool"/>s, by relieving the
    /// implementor from the need to implement much of the required boilerplate code. 
    /// </para>
    /// <para>Applying this method to an element, will set up the appropriate bindings to interact with a "parent"
    /// <see cref="C1RichTextBox"/>. Additionally the element's <see cref="DataContext"/> property will be set to the containing
    /// <see cref="C1RichTextBoxToolbar"/> control's Context property, facilitating binding user interface properties to values of tools
    /// within the associated <see cref="C1RichTextBoxToolbar"/>.
    /// </para>
    /// </remarks>
    public static void Initialize(FrameworkElement element, DependencyProperty property) {
      // Binding to "RichTextBox" on the data context lets the tool pick up its editor from the
      // surrounding toolbar.
      element.SetBinding(property, new Binding("RichTextBox"));
      // The data context is bound to the toolbar's attached Context property on the element
      // itself, so it follows the toolbar that holds the tool.
      element.SetBinding(
        FrameworkElement.DataContextProperty,
        new Binding {
          Path = new PropertyPath(C1RichTextBoxToolbar.ContextProperty),
          Source = element
        });
    }

    // Trims the runs of the box's selection and sets a value on each of its edit ranges, as one
    // undo step, then refocuses the box.
    internal static void SetOnEditRanges(C1.WPF.RichTextBox.C1RichTextBox box, System.Action<C1.WPF.RichTextBox.Documents.C1TextRange> set) {
      using (new C1.WPF.RichTextBox.Documents.DocumentHistoryGroup(box.DocumentHistory)) {
        var selection = box.Selection;
        selection.TrimRuns();
        box.Selection = selection;
        foreach (var range in selection.EditRanges) {
          set(range);
        }
        box.Focus();
      }
    }

    private static void OnRichTextBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs a) {
      // Elements that do not implement IUpdateableTool get no handlers at all and never refresh.
      var tool = d as IUpdateableTool;

      if (tool == null) {
        return;
      }

      // Update runs before the new handlers are attached, so the tool shows the current state
      // right away.
      if (a.NewValue != null) {
        tool.Update();
      }

      // The old editor's handlers are removed first, so the tool never updates twice for one event
      // or keeps the old editor's events wired up.
      if (a.OldValue is C1.WPF.RichTextBox.C1RichTextBox) {
        var oldValue = (C1.WPF.RichTextBox.C1RichTextBox)a.OldValue;
        var oldTextChangedHandler = (System.EventHandler<C1TextChangedEventArgs>)
          d.GetValue(TextChangedHandlerProperty);
        // A handler is removed only if one was stored, so a first assignment with no old handlers
        // is handled safely.
        if (oldTextChangedHandler != null) {
          oldValue.TextChanged -= oldTextChangedHandler;
          d.ClearValue(TextChangedHandlerProperty);
        }

        var oldSelectionChangedHandler = (System.EventHandler)
          d.GetValue(SelectionChangedHandlerProperty);
        if (oldSelectionChangedHandler != null) {
          oldValue.SelectionChanged -= oldSelectionChangedHandler;
          d.ClearValue(SelectionChangedHandlerProperty);
        }

        var oldDocumentChangedHandler = (System.EventHandler)
          d.GetValue(DocumentChangedHandlerProperty);
        if (oldDocumentChangedHandler != null) {
          oldValue.DocumentChanged -= oldDocumentChangedHandler;
          d.ClearValue(DocumentChangedHandlerProperty);
        }

        var oldViewModeChangedHandler = (System.EventHandler<PropertyChangedEventArgs<TextViewMode>>)
          d.GetValue(ViewModeChangedHandlerProperty);
        if (oldViewModeChangedHandler != null) {
          oldValue.ViewModeChanged -= oldViewModeChangedHandler;
          d.ClearValue(ViewModeChangedHandlerProperty);
        }

      }

      // A fresh set of handlers is made for every new editor and stored, so the exact same
      // delegates can be removed later.
      if (a.NewValue is C1.WPF.RichTextBox.C1RichTextBox) {
        var newValue = (C1.WPF.RichTextBox.C1RichTextBox)a.NewValue;

        // Text, selection, document and view-mode changes all just call Update, so the tool
        // re-reads its state after any of them.
        System.EventHandler<C1TextChangedEventArgs> textChangedHandler = (s, e) => {
          tool.Update();
        };
        System.EventHandler selectionChangedHandler = (s, e) => {
          tool.Update();
        };
        System.EventHandler documentChangedHandler = (s, e) => {
          tool.Update();
        };
        System.EventHandler<PropertyChangedEventArgs<TextViewMode>> viewModeChangedHandler = (s, e) => {
          tool.Update();
        };

        newValue.TextChanged += textChangedHandler;
        d.SetValue(TextChangedHandlerProperty, textChangedHandler);

        newValue.SelectionChanged += selectionChangedHandler;
        d.SetValue(SelectionChangedHandlerProperty, selectionChangedHandler);

        newValue.DocumentChanged += documentChangedHandler;
        d.SetValue(DocumentChangedHandlerProperty, documentChangedHandler);

        newValue.ViewModeChanged += viewModeChangedHandler;
        d.SetValue(ViewModeChangedHandlerProperty, viewModeChangedHandler);
      }
    }
  }
}
