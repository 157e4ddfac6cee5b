using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace C1.WPF.FlexGrid {
	// what a row or column needs from the collection that holds it
	internal interface IRowColCollection {
		GridPanel Panel { get; }
		double GetSize(RowCol item);
		void OnItemSizeChanged();
	}

	/// <summary>
	/// Rows or columns of a panel, with cached offsets for fast position lookups. The first
	/// <see cref="Frozen"/> items do not scroll.
	/// </summary>
	public class RowColCollection<T> : ObservableCollection<T>, IRowColCollection where T : RowCol {
		GridPanel _panel;
		double _defaultSize;
		int _frozen;
		List<double> _offsets = new List<double>();	// _offsets[i] = position of item i; one more entry for the total
		bool _dirty = true;
		internal double _start;	// extra offset before the first item

		internal RowColCollection(GridPanel panel, double defaultSize) {
			_panel = panel;
			_defaultSize = defaultSize;
		}
		GridPanel IRowColCollection.Panel {
			get { return _panel; }
		}
		/// <summary>
		/// Gets or sets the size of the items that have no size of their own.
		/// </summary>
		public double DefaultSize {
			get { return _defaultSize; }
			set { _defaultSize = value; OnSizeChanged(); }
		}
		/// <summary>
		/// Gets or sets the number of leading items that do not scroll.
		/// </summary>
		public int Frozen {
			get { return _frozen; }
			set { _frozen = Math.Max(0, value); OnSizeChanged(); }
		}
		public bool IsFrozen(int index) {
			return index > -1 && index < _frozen;
		}
		public double GetFrozenSize() {
			return GetItemPosition(Math.Min(_frozen, Count)) - _start;
		}
		public double GetTotalSize() {
			Update();
			return _offsets[Count] + _start;
		}
		public double GetItemPosition(int index) {
			Update();
			return _offsets[index] + _start;
		}
		public double GetItemSize(int index) {
			return GetSize(this[index]);
		}
		/// <summary>
		/// Gets the size of an item; with honorVisibility false a hidden item gives the size it
		/// would have when shown.
		/// </summary>
		public double GetItemSize(int index, bool honorVisibility) {
			var item = this[index];
			return honorVisibility ? GetSize(item) : item._size < 0 ? _defaultSize : item._size;
		}
		/// <summary>
		/// Gets the index of the item at a pixel position (binary search over the offsets):
		/// -1 before the first item or with no items, the last item past the end.
		/// </summary>
		public int GetItemAt(double position) {
			Update();
			position -= _start;
			if (Count == 0 || position < 0) return -1;
			int lo = 0, hi = Count - 1;
			while (lo < hi) {
				int mid = (lo + hi) / 2;
				if (_offsets[mid + 1] > position) hi = mid; else lo = mid + 1;
			}
			return lo;
		}
		/// <summary>
		/// Gets the shown items of the range [first, last], preceded by the shown frozen items
		/// before it (frozen items are always in view).
		/// </summary>
		public IEnumerable<int> EnumerateVisibleElements(int first, int last) {
			for (int i = 0; i < _frozen && i < first && i < Count; i++) {
				if (GetItemSize(i) > 0) yield return i;
			}
			for (int i = Math.Max(first, 0); i <= last && i < Count; i++) {
				if (GetItemSize(i) > 0) yield return i;
			}
		}
		/// <summary>
		/// Gets the target of a cursor move from index, skipping hidden items; the index is kept
		/// when there is nothing to move to. Page moves go pageSize pixels further.
		/// </summary>
		public int FindVisibleCell(int index, SelMove move, double pageSize) {
			switch (move) {
				case SelMove.Next:
				case SelMove.NextCell:
					return Seek(index + 1, 1, index);
				case SelMove.Previous:
				case SelMove.PreviousCell:
					return Seek(index - 1, -1, index);
				case SelMove.Home:
					return Seek(0, 1, index);
				case SelMove.End:
					return Seek(Count - 1, -1, index);
				case SelMove.NextPage: {
					int i = GetItemAt(GetItemPosition(index) + pageSize);
					return i <= index ? Seek(index + 1, 1, index) : Seek(i, -1, index);
				}
				case SelMove.PreviousPage: {
					int i = Math.Max(0, GetItemAt(GetItemPosition(index) - pageSize));
					return i >= index ? Seek(index - 1, -1, index) : Seek(i, 1, index);
				}
			}
			return index;
		}
		public bool IsSelected(int index) {
			return index > -1 && index < Count && this[index].GetFlag(RowColFlags.Selected);
		}

		// first shown item from start in the given direction, or notFound
		int Seek(int start, int step, int notFound) {
			for (int i = start; i > -1 && i < Count; i += step) {
				if (GetItemSize(i) > 0) return i;
			}
			return notFound;
		}
		/// <summary>
		/// Replaces all items at once, raising a single Reset.
		/// </summary>
		internal void Reset(IEnumerable<T> items) {
			CheckReentrancy();
			foreach (var item in Items) item._list = null;
			Items.Clear();
			foreach (var item in items) Items.Add(item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
		protected override void ClearItems() {
			foreach (var item in Items) item._list = null;
			base.ClearItems();
		}
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move) {
				foreach (RowCol item in e.OldItems) item._list = null;
			}
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == Count - 1 && !_dirty) {
				// appending keeps the offsets, so filling a grid row by row stays linear
				var item = this[Count - 1];
				item._list = this;
				item._index = Count - 1;
				_offsets.Add(_offsets[Count - 1] + GetSize(item));
			} else {
				int from = e.Action == NotifyCollectionChangedAction.Reset ? 0
					: Math.Max(0, Math.Min(e.NewStartingIndex < 0 ? Count : e.NewStartingIndex, e.OldStartingIndex < 0 ? Count : e.OldStartingIndex));
				for (int i = from; i < Count; i++) {
					this[i]._list = this;
					this[i]._index = i;
				}
				_dirty = true;
			}
			base.OnCollectionChanged(e);
		}
		double IRowColCollection.GetSize(RowCol item) {
			return GetSize(item);
		}
		void IRowColCollection.OnItemSizeChanged() {
			OnSizeChanged();
		}
		// sizes or visibility changed: offsets are rebuilt and the grid lays out again
		internal void OnSizeChanged() {
			_dirty = true;
			if (_panel != null && _panel.Grid != null) _panel.Grid.OnLayoutChanged();
		}
		double GetSize(RowCol item) {
			return !item.IsShown ? 0 : item._size < 0 ? _defaultSize : item._size;
		}
		void Update() {
			if (!_dirty) return;
			_offsets.Clear();
			double pos = 0;
			_offsets.Add(0);
			foreach (var item in Items) {
				pos += GetSize(item);
				_offsets.Add(pos);
			}
			_dirty = false;
			OnUpdated();
		}
		internal virtual void OnUpdated() {
		}
	}

	/// <summary>
	/// The rows of a panel.
	/// </summary>
	public class RowCollection : RowColCollection<Row> {
		int _maxLevel = -1;

		internal RowCollection(GridPanel panel, int defaultSize) : base(panel, defaultSize) {
		}
		/// <summary>
		/// Gets the deepest group level, or -1 when there are no group rows.
		/// </summary>
		public int MaxGroupLevel {
			get { GetTotalSize(); return _maxLevel; }
		}
		internal override void OnUpdated() {
			_maxLevel = -1;
			foreach (var row in Items) {
				var gr = row as GroupRow;
				if (gr != null) _maxLevel = Math.Max(_maxLevel, gr.Level);
			}
		}
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			// a group row added at the end must still update MaxGroupLevel
			if (e.NewItems != null) {
				foreach (var item in e.NewItems) {
					if (item is GroupRow) _maxLevel = Math.Max(_maxLevel, ((GroupRow)item).Level);
				}
			}
			base.OnCollectionChanged(e);
		}
	}

	/// <summary>
	/// The columns of a panel.
	/// </summary>
	public class ColumnCollection : RowColCollection<Column> {
		internal ColumnCollection(GridPanel panel, int defaultSize) : base(panel, defaultSize) {
		}
		/// <summary>
		/// Gets the first column whose header or bound property has the given name.
		/// </summary>
		public Column this[string name] {
			get {
				foreach (var col in Items) {
					if (col.GetHeader() == name || col.BoundPropertyName == name) return col;
				}
				return null;
			}
		}
		public int FirstVisibleIndex {
			get {
				for (int i = 0; i < Count; i++) {
					if (GetItemSize(i) > 0) return i;
				}
				return -1;
			}
		}
		internal double Indent {
			get { return _start; }
			set { _start = value; OnSizeChanged(); }
		}
	}
}
