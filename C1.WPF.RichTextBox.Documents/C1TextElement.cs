using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// Key of one formatting value kept in a <see cref="C1TextElementStyle"/>. An inherited
    /// property takes its value from the parent element when the element holds none.
    /// </summary>
    public sealed class C1StyleProperty
    {
        private readonly Func<object> _defaultValue;

        internal C1StyleProperty(string name, bool inherits, Func<object> defaultValue)
        {
            Name = name;
            Inherits = inherits;
            _defaultValue = defaultValue;
        }

        public string Name { get; }
        public bool Inherits { get; }
        // The default is made on demand, so that keys with WPF values cost nothing until read.
        internal object DefaultValue => _defaultValue();

        public override string ToString() => Name;
    }

    /// <summary>
    /// The formatting values set locally on one element; <see cref="Clear"/> returns the element
    /// to the inherited and default values. Each change is reported to the element's document.
    /// </summary>
    public class C1TextElementStyle
    {
        private readonly C1TextElement _owner;
        private readonly Dictionary<C1StyleProperty, object> _values = new Dictionary<C1StyleProperty, object>();

        internal C1TextElementStyle(C1TextElement owner)
        {
            _owner = owner;
        }

        public ICollection<C1StyleProperty> Keys => _values.Keys;

        public object this[C1StyleProperty property]
        {
            get { return _values.TryGetValue(property, out var value) ? value : null; }
            set { Set(property, true, value); }
        }

        public void Clear()
        {
            foreach (var key in new List<C1StyleProperty>(_values.Keys))
            {
                Set(key, false, null);
            }
        }

        internal bool TryGetValue(C1StyleProperty property, out object value) => _values.TryGetValue(property, out value);

        // Sets (has = true) or removes a local value and records the change.
        internal void Set(C1StyleProperty property, bool has, object value)
        {
            var had = _values.TryGetValue(property, out var old);
            if (had == has && Equals(old, value)) return;
            if (has) _values[property] = value;
            else _values.Remove(property);
            _owner.OnChanged(new StyleChange(this, property, had, old, has, value));
        }

        private sealed class StyleChange : IUndoAction
        {
            private readonly C1TextElementStyle _style;
            private readonly C1StyleProperty _property;
            private readonly bool _had, _has;
            private readonly object _old, _new;

            public StyleChange(C1TextElementStyle style, C1StyleProperty property, bool had, object old, bool has, object value)
            {
                _style = style; _property = property; _had = had; _old = old; _has = has; _new = value;
            }

            public void Undo() => _style.Set(_property, _had, _old);
            public void Redo() => _style.Set(_property, _has, _new);
        }
    }

    /// <summary>
    /// Base of every element of a <see cref="C1Document"/>: it knows its parent, enumerates its
    /// children and resolves formatting values from its own style, its ancestors (for inherited
    /// properties) and the defaults.
    /// </summary>
    public abstract class C1TextElement : IEnumerable
    {
        public static readonly C1StyleProperty FontFamilyProperty = new C1StyleProperty("FontFamily", true, () => null);
        public static readonly C1StyleProperty FontSizeProperty = new C1StyleProperty("FontSize", true, () => 16.0);
        public static readonly C1StyleProperty FontWeightProperty = new C1StyleProperty("FontWeight", true, () => FontWeights.Normal);
        public static readonly C1StyleProperty FontStyleProperty = new C1StyleProperty("FontStyle", true, () => FontStyles.Normal);
        public static readonly C1StyleProperty TextDecorationsProperty = new C1StyleProperty("TextDecorations", true, () => null);
        public static readonly C1StyleProperty ForegroundProperty = new C1StyleProperty("Foreground", true, () => null);
        public static readonly C1StyleProperty BackgroundProperty = new C1StyleProperty("Background", false, () => null);
        public static readonly C1StyleProperty BorderBrushProperty = new C1StyleProperty("BorderBrush", false, () => null);
        public static readonly C1StyleProperty BorderThicknessProperty = new C1StyleProperty("BorderThickness", false, () => new Thickness());
        public static readonly C1StyleProperty MarginProperty = new C1StyleProperty("Margin", false, () => new Thickness());
        public static readonly C1StyleProperty LineHeightProperty = new C1StyleProperty("LineHeight", false, () => 1.0);
        public static readonly C1StyleProperty InlineAlignmentProperty = new C1StyleProperty("InlineAlignment", true, () => C1VerticalAlignment.Baseline);

        private C1TextElementStyle _style;

        public C1TextElementStyle Style => _style ?? (_style = new C1TextElementStyle(this));

        public C1TextElement Parent { get; internal set; }

        /// <summary>The document this element belongs to, or null while it is detached.</summary>
        public C1Document Document
        {
            get
            {
                var e = this;
                while (e.Parent != null) e = e.Parent;
                return e as C1Document;
            }
        }

        // The collection that holds this element's children, if it has any.
        internal virtual IList Children => null;

        // The collection that holds the given child.
        internal virtual IList CollectionOf(C1TextElement child) => Children;

        public IEnumerator GetEnumerator() => (Children ?? Array.Empty<object>()).GetEnumerator();

        /// <summary>Gets the effective value of a property: local, inherited, or the default.</summary>
        public object GetValue(C1StyleProperty property)
        {
            for (var e = this; e != null; e = property.Inherits ? e.Parent : null)
            {
                if (e._style != null && e._style.TryGetValue(property, out var value)) return value;
            }
            return property.DefaultValue;
        }

        public void SetValue(C1StyleProperty property, object value) => Style[property] = value;

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>Font size in pixels.</summary>
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>The decorations; null means none.</summary>
        public C1TextDecorationCollection TextDecorations
        {
            get { return (C1TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        /// <summary>Line height as a multiple of the font size; 1 (the default) is single spacing.</summary>
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        /// <summary>Vertical placement of inline content: baseline, subscript or superscript.</summary>
        public C1VerticalAlignment InlineAlignment
        {
            get { return (C1VerticalAlignment)GetValue(InlineAlignmentProperty); }
            set { SetValue(InlineAlignmentProperty, value); }
        }

        /// <summary>The range over this element's content, or null while it is detached.</summary>
        public C1TextRange ContentRange
        {
            get
            {
                var doc = Document;
                if (doc == null) return null;
                var map = new TextMap(doc);
                map.GetSpan(this, out var start, out var end);
                return new C1TextRange(doc, start, end - start);
            }
        }

        /// <summary>Detaches this element from its parent.</summary>
        public void Remove()
        {
            Parent?.CollectionOf(this)?.Remove(this);
        }

        // The document this element was last taken out of, while it is out of every document.
        internal C1Document TakenFrom;

        // The document this element is in or, out of every document, the one that it or an
        // ancestor was taken out of, where an undo step may put it back.
        internal C1Document Home
        {
            get
            {
                var e = this;
                while (e.Parent != null && e.TakenFrom == null) e = e.Parent;
                return e as C1Document ?? e.TakenFrom;
            }
        }

        // Reports a change of this element or its content to the document it belongs to. Out of
        // every document, the change (or one moving an element taken from a document) is recorded
        // while a group of that document's history is open; a change of any other element is not.
        internal void OnChanged(IUndoAction action, C1Document takenFrom = null)
        {
            var doc = Document;
            if (doc != null) doc.OnContentChanged(action);
            else if ((Home ?? takenFrom)?.History is DocumentHistory history && history == DocumentHistory.Active) history.Record(action);
        }

        // Copies the local values of another element; with overwrite false, only those this
        // element does not set itself.
        internal void CopyStyleFrom(C1TextElement source, bool overwrite = true)
        {
            if (source?._style == null) return;
            foreach (var key in new List<C1StyleProperty>(source._style.Keys))
            {
                if (overwrite || _style == null || !_style.TryGetValue(key, out _)) Style[key] = source._style[key];
            }
        }
    }

    /// <summary>
    /// The children of an element: keeps each child's <see cref="C1TextElement.Parent"/> in step
    /// and tells the document of each change, so that it can be undone.
    /// </summary>
    public class ProxyCollection<T> : Collection<T> where T : C1TextElement
    {
        private readonly C1TextElement _owner;

        internal ProxyCollection(C1TextElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            // An element has one parent: one that is moved here leaves its old place first.
            if (item.Parent != null)
            {
                item.Remove();
                index = Math.Min(index, Count);
            }
            var takenFrom = item.Home;
            base.InsertItem(index, item);
            item.Parent = _owner;
            item.TakenFrom = null;
            _owner.OnChanged(new Change(this, index, item, true), takenFrom);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Parent = null;
            item.TakenFrom = _owner.Home;
            _owner.OnChanged(new Change(this, index, item, false));
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }

        private sealed class Change : IUndoAction
        {
            private readonly ProxyCollection<T> _collection;
            private readonly int _index;
            private readonly T _item;
            private readonly bool _inserted;

            public Change(ProxyCollection<T> collection, int index, T item, bool inserted)
            {
                _collection = collection; _index = index; _item = item; _inserted = inserted;
            }

            public void Undo() => Apply(!_inserted);
            public void Redo() => Apply(_inserted);

            private void Apply(bool insert)
            {
                if (insert) _collection.Insert(_index, _item);
                else _collection.RemoveAt(_index);
            }
        }
    }
}
