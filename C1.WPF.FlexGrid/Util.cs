using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace C1.Util {
	/// <summary>
	/// Tree walks, focus, binding and drawing helpers shared by the grid's parts.
	/// </summary>
	public static class Util {
		public static readonly Thickness ThicknessEmpty = new Thickness(0);

		public static Point GetPosition(MouseEventArgs e, UIElement relativeTo) {
			return e.GetPosition(relativeTo);
		}
		/// <summary>
		/// Creates a filled polygon from x,y pairs.
		/// </summary>
		public static Polygon CreatePolygon(Brush fill, params double[] xy) {
			var p = new Polygon();
			p.Fill = fill;
			for (int i = 0; i + 1 < xy.Length; i += 2) {
				p.Points.Add(new Point(xy[i], xy[i + 1]));
			}
			return p;
		}
		/// <summary>
		/// Returns the first descendant of type T (depth first), or null.
		/// </summary>
		public static T GetFirstChildOfType<T>(this DependencyObject root) where T : DependencyObject {
			foreach (var d in Descendants(root)) {
				if (d is T) return (T)d;
			}
			return null;
		}
		/// <summary>
		/// Returns the element itself or its nearest ancestor of type T (visual parents, then
		/// logical ones), or null.
		/// </summary>
		public static T GetParentOfType<T>(this DependencyObject e) where T : DependencyObject {
			while (e != null && !(e is T)) {
				e = GetParent(e);
			}
			return (T)e;
		}
		public static bool ContainsFocus(DependencyObject e) {
			var ui = e as UIElement;
			return ui != null && ui.IsKeyboardFocusWithin;
		}
		/// <summary>
		/// Refreshes every binding target in the subtree, which throws away typed text.
		/// </summary>
		public static void CancelBindings(FrameworkElement e) {
			foreach (var be in GetBindings(e)) be.UpdateTarget();
		}
		/// <summary>
		/// Writes every binding in the subtree back to its source.
		/// </summary>
		public static void UpdateBindingSource(FrameworkElement e) {
			foreach (var be in GetBindings(e)) be.UpdateSource();
		}
		/// <summary>
		/// Returns the value of the first editor control in the subtree (text or check state).
		/// </summary>
		public static object GetValueFromBindings(FrameworkElement e) {
			foreach (var d in Descendants(e)) {
				if (d is TextBox) return ((TextBox)d).Text;
				if (d is ToggleButton) return ((ToggleButton)d).IsChecked;
			}
			return null;
		}
		public static UIElement GetRootVisual(DependencyObject e) {
			UIElement root = e as UIElement;
			for (var p = e; p != null; p = p is Visual ? VisualTreeHelper.GetParent(p) : null) {
				if (p is UIElement) root = (UIElement)p;
			}
			return root;
		}
		public static void PositionPopup(Popup popup, FrameworkElement anchor) {
			popup.PlacementTarget = anchor;
			popup.Placement = PlacementMode.Bottom;
		}

		static DependencyObject GetParent(DependencyObject e) {
			var p = e is Visual ? VisualTreeHelper.GetParent(e) : null;
			return p ?? LogicalTreeHelper.GetParent(e);
		}
		// the subtree below root, depth first, root excluded
		static IEnumerable<DependencyObject> Descendants(DependencyObject root) {
			if (!(root is Visual)) yield break;
			int n = VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < n; i++) {
				var child = VisualTreeHelper.GetChild(root, i);
				yield return child;
				foreach (var d in Descendants(child)) yield return d;
			}
		}
		static List<BindingExpressionBase> GetBindings(DependencyObject root) {
			var list = new List<BindingExpressionBase>();
			var items = new List<DependencyObject>(Descendants(root));
			items.Insert(0, root);
			foreach (var d in items) {
				var en = d.GetLocalValueEnumerator();
				while (en.MoveNext()) {
					var be = BindingOperations.GetBindingExpressionBase(d, en.Current.Property);
					if (be != null) list.Add(be);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// A timer that ticks on the UI thread.
	/// </summary>
	public class Timer {
		DispatcherTimer _timer = new DispatcherTimer();

		public Timer() {
			_timer.Tick += (s, e) => { if (Tick != null) Tick(this, e); };
		}
		public event EventHandler Tick;
		public TimeSpan Interval {
			get { return _timer.Interval; }
			set { _timer.Interval = value; }
		}
		public void Start() {
			_timer.Start();
		}
		public void Stop() {
			_timer.Stop();
		}
	}
}
