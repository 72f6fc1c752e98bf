/*
 * Support for a six-column results table. Tab4Table holds one row as six strings, the data source
 * reports the row count from Tab4TableList, and the delegate fills a text cell by matching the
 * column title. Callers fill the list and then reload the table.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
namespace MacMBoxExport
{
	public class Tab4Table
	{
		/// <summary>
		/// Defaults of "" make unset columns show as empty text rather than null.
		/// </summary>
		public string FirstColumn { get; set; } = "";
		public string SecondColumn { get; set; } = "";
		public string ThirdColumn { get; set; } = "";
		public string ForthColumn { get; set; } = "";
		public string FifthColumn { get; set; } = "";
		public string SixthColumn { get; set; } = "";

		public Tab4Table()
		{
		}

		public Tab4Table(string FirstColumn, string SecondColumn, string ThirdColumn, string ForthColumn, string FifthColumn, string SixthColumn)
		{
			this.FirstColumn = FirstColumn;
			this.SecondColumn = SecondColumn;
			this.ThirdColumn = ThirdColumn;
			this.ForthColumn = ForthColumn;
			this.FifthColumn = FifthColumn;
			this.SixthColumn = SixthColumn;
		}
	}

    public class Tab4TableDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// Row indexes in the table map directly to positions in this list.
        /// </summary>
        public List<Tab4Table> Tab4TableList = new List<Tab4Table>();

        public Tab4TableDataSource()
        {
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab4TableList.Count;
        }
    }

	public class Tab4TableDelegate : NSTableViewDelegate
	{
		/// <summary>
		/// Reuse identifier: MakeView returns a recycled cell with this identifier or null, and a
		/// new cell is tagged with it so it can be reused later.
		/// </summary>
		const string CellIdentifier = "ProdCell";
		Tab4TableDataSource DataSource;

		public Tab4TableDelegate()
		{
		}

		/// <summary>
		/// GetViewForItem reads rows through DataSource, so this constructor must be used; the
		/// parameterless one leaves it null.
		/// </summary>
		public Tab4TableDelegate(Tab4TableDataSource datasource)
		{
			DataSource = datasource;
		}

		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			return true;
		}

		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTextField view = (NSTextField)tableView.MakeView(CellIdentifier, this);

			if (view == null)
			{
				view = new NSTextField();
				view.Identifier = CellIdentifier;
				view.BackgroundColor = NSColor.Clear;
                view.Bordered = false;
				view.Selectable = false;
				view.Editable = false;
				view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
			}

			// A title not listed here leaves the cell as it was, which for a recycled cell is its
			// previous text. Only "Files" sets a tooltip.
			switch (tableColumn.Title)
			{
				case "Files":
					// row must be below the list count; GetRowCount keeps this true as long as the
					// list is not shrunk without a reload.
					view.StringValue = DataSource.Tab4TableList[(int)row].FirstColumn;
					view.ToolTip = DataSource.Tab4TableList[(int)row].FirstColumn;
					break;
				case "Email Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].SecondColumn;
					break;
                case "Contact Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].ThirdColumn;
					break;
				case "Calendar Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].ForthColumn;
					break;
                case "Other Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].FifthColumn;
					break;
                case "Status":
					view.StringValue = DataSource.Tab4TableList[(int)row].SixthColumn;
					break;
			}
			return view;
		}
	}
}
