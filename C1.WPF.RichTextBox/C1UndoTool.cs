using System;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows undoing a change in a RichTextBox.
	/// </summary>
	public class C1UndoTool : C1ButtonTool, IUpdateableTool
	{
		/// <summary>
		/// The history this tool is subscribed to; it is kept so the handler can be removed when
		/// the box's history changes.
		/// </summary>
		private DocumentHistory _documentHistory;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1UndoTool" /> class.
		/// </summary>
		public C1UndoTool()
		{
			DefaultStyleKey = typeof (C1UndoTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_Undo);
			TrimRuns = false;
		}

		/// <summary>
		/// Updates this tool.
		/// </summary>
		public void Update()
		{
			// The box can swap its history; the old one is unsubscribed first so it no longer
			// drives this tool. With no box the handler is only taken off the old history.
			if (RichTextBox?.DocumentHistory != _documentHistory)
			{
				if (_documentHistory != null)
				{
					_documentHistory.HistoryChanged -= OnHistoryChanged;
				}
				_documentHistory = RichTextBox?.DocumentHistory;
				if (_documentHistory != null)
					_documentHistory.HistoryChanged += OnHistoryChanged;
			}
			
			// Runs on every Update, including those from HistoryChanged, so the button follows
			// each undo and edit.
			IsEnabled = _documentHistory != null && _documentHistory.CanUndo;
		}

		private void OnHistoryChanged(object sender, EventArgs e)
		{
			// A history change re-runs Update, which re-reads CanUndo; the history stays the same,
			// so no resubscription happens.
			Update();
		}

		/// <summary>
		/// Undoes a change in a RichTextBox.
		/// </summary>
		/// <param name="range">The range.</param>
		protected override void Do(C1TextRange range)
		{
			RichTextBox.DocumentHistory.Undo();
		}
	}
}
