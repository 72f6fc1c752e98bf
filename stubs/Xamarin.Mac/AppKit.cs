// Stand-in for Xamarin.Mac's AppKit controls (macOS only): each control keeps its state in plain
// properties; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	/// <summary>
	/// Controls keep their state in plain properties that the text-driven main loop sets and
	/// prints: a click is PerformClick, an alert prints its text, an open panel returns the paths
	/// given with the last send command, and a view controller holds the outlets, element objects,
	/// ancestor ids and storyboard scene that the loader fills in.
	/// </summary>
	public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }
	public enum NSButtonType { Switch = 3 }
	public enum NSLineBreakMode { TruncatingTail = 4 }
	public enum NSAlertStyle { Warning = 0, Informational = 1, Critical = 2 }
	public enum NSWindowButton { CloseButton = 0, ZoomButton = 2 }
	public enum NSImageName { Caution, Computer, Info, StatusAvailable, StatusPartiallyAvailable, StatusUnavailable, StopProgressFreestandingTemplate }

	public class NSResponder : NSObject
	{
		public NSResponder() { }
		public NSResponder(IntPtr handle) : base(handle) { }
	}

	public class NSColor : NSObject
	{
		public static NSColor Black { get; } = new NSColor();
		public static NSColor White { get; } = new NSColor();
		public static NSColor LightGray { get; } = new NSColor();
		public static NSColor Clear { get; } = new NSColor();
	}

	public class NSImage : NSObject
	{
		/// <summary>
		/// Any name, known or not, gives a new empty image, unlike AppKit, which returns null for a
		/// name it cannot find.
		/// </summary>
		public static NSImage ImageNamed(string name) => new NSImage();
		public static NSImage ImageNamed(NSImageName name) => new NSImage();
	}

	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView>();
		public NSView() { }
		public NSView(CGRect frame) { }
		public bool Hidden { get; set; }
		public string Identifier { get; set; }
		public string ToolTip { get; set; }
		public NSWindow Window { get; internal set; }
		public NSView[] Subviews => subviews.ToArray();
		public void AddSubview(NSView view) { subviews.Add(view); }
	}

	public class NSCell : NSObject
	{
		public NSLineBreakMode LineBreakMode { get; set; }
	}

	public class NSPopUpButtonCell : NSCell { }

	public class NSControl : NSView
	{
		public NSControl() { }
		public NSControl(CGRect frame) : base(frame) { }
		public virtual string StringValue { get; set; } = "";
		public double DoubleValue
		{
			get { double.TryParse(StringValue, out double d); return d; }
			set { StringValue = value.ToString(); }
		}
		public bool Enabled { get; set; } = true;
		public NSCell Cell { get; } = new NSCell();
	}

	public class NSTextField : NSControl
	{
		public NSTextField() { }
		public NSTextField(CGRect frame) : base(frame) { }
		public NSColor TextColor { get; set; }
		public NSColor BackgroundColor { get; set; }
		public bool Bordered { get; set; }
		public bool Selectable { get; set; }
		public bool Editable { get; set; }
	}

	public class NSSecureTextField : NSTextField { }

	public class NSComboBox : NSTextField { }

	public class NSButton : NSControl
	{
		public NSButton() { }
		public NSButton(CGRect frame) : base(frame) { }
		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }
		public bool AllowsMixedState { get; set; }
		public NSButtonType ButtonType { get; private set; }
		public event EventHandler Activated;
		public void SetButtonType(NSButtonType type) { ButtonType = type; }

		// A click: a check box changes its state, then the button's action runs.
		public void PerformClick()
		{
			if (ButtonType == NSButtonType.Switch)
			{
				// Mixed is never reached here, even with AllowsMixedState set, though AppKit's
				// clicks cycle into it; a Mixed box goes On.
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			}
			Activated?.Invoke(this, EventArgs.Empty);
		}
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem(string title) { Title = title; }
		public string Title { get; set; }
	}

	public class NSPopUpButton : NSControl
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();
		public nint IndexOfSelectedItem { get; private set; } = -1;
		public NSMenuItem SelectedItem => IndexOfSelectedItem >= 0 && IndexOfSelectedItem < items.Count ? items[(int)IndexOfSelectedItem] : null;
		public string[] ItemTitles => items.Select(i => i.Title).ToArray();

		public void AddItem(string title)
		{
			items.Add(new NSMenuItem(title));
			if (IndexOfSelectedItem < 0) IndexOfSelectedItem = 0;
		}

		public void RemoveItem(string title)
		{
			int index = items.FindIndex(i => i.Title == title);
			if (index < 0) return;
			string selected = SelectedItem?.Title;
			items.RemoveAt(index);
			IndexOfSelectedItem = items.FindIndex(i => i.Title == selected);
			if (IndexOfSelectedItem < 0 && items.Count > 0) IndexOfSelectedItem = 0;
		}

		public void RemoveAllItems() { items.Clear(); IndexOfSelectedItem = -1; }

		public void SelectItem(nint index) { if (index >= -1 && index < items.Count) IndexOfSelectedItem = index; }

		public void SelectItem(string title) { IndexOfSelectedItem = items.FindIndex(i => i.Title == title); }
	}

	public class NSProgressIndicator : NSView
	{
		public double DoubleValue { get; set; }
		public void StartAnimation(NSObject sender) { }
		public void StopAnimation(NSObject sender) { }
	}

	public class NSBox : NSView
	{
		public string Title { get; set; } = "";
	}

	public class NSImageView : NSView
	{
		public NSImageView(CGRect frame) : base(frame) { }
		public NSImage Image { get; set; }
	}

	public class NSTableCellView : NSView
	{
		public NSTextField TextField { get; set; }
		public NSImageView ImageView { get; set; }
	}

	public class NSTabViewItem : NSObject
	{
		public string Label { get; set; } = "";
	}

	public class NSTabView : NSView
	{
		internal readonly List<NSTabViewItem> Items = new List<NSTabViewItem>();
		public NSTabViewItem Selected { get; private set; }
		public NSTabViewItem Item(nint index) => Items[(int)index];
		public void Select(NSTabViewItem item) { Selected = item; }
	}

	public class NSTableColumn : NSObject
	{
		public string Title { get; set; } = "";
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView) => 0;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
		public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
	}

	public class NSTableView : NSControl
	{
		internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();
		internal List<int> SelectedRowList = new List<int>();
		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public NSIndexSet SelectedRows => new NSIndexSet(SelectedRowList);
		public virtual void ReloadData() { SelectedRowList.Clear(); }
		/// <summary>
		/// Always null here, unlike AppKit, which returns a view registered under the identifier; a
		/// delegate must build its own views.
		/// </summary>
		public NSView MakeView(string identifier, NSObject owner) => null;
		public void ScrollRowToVisible(nint row) { }
	}

	public class NSOutlineView : NSTableView
	{
		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }
		/// <summary>
		/// Nothing expands here; the row walk that set and show use visits every expandable item's
		/// children regardless.
		/// </summary>
		public void ExpandItem(NSObject item, bool expandChildren) { }
	}

	public class NSWindow : NSResponder
	{
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
		public string Title { get; set; } = "";

		public NSButton StandardWindowButton(NSWindowButton button)
		{
			if (!buttons.ContainsKey(button)) buttons[button] = new NSButton();
			return buttons[button];
		}
	}

	public class NSAlert : NSObject
	{
		readonly List<string> buttons = new List<string>();
		public NSAlertStyle AlertStyle { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";
		public NSImage Icon { get; set; }
		public void AddButton(string title) { buttons.Add(title); }

		// The user reads the alert and presses Return: the first button.
		public nint RunModal()
		{
			Console.Out.WriteLine("ALERT " + AlertStyle + ": " + MessageText + " | " + InformativeText + " [" + string.Join(", ", buttons) + "]");
			return 1000;
		}
	}

	public class NSOpenPanel : NSObject
	{
		// What the next panel returns: the paths typed after a send command, or null when cancelled.
		internal static string[] NextPaths;
		string[] paths = new string[0];

		public static NSOpenPanel OpenPanel => new NSOpenPanel();
		public bool CanChooseFiles { get; set; }
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl[] Urls => paths.Select(p => new NSUrl(p)).ToArray();
		public NSUrl Url => Urls.FirstOrDefault();

		/// <summary>
		/// The paths are not checked against the settings above: they need not exist, and files,
		/// folders and counts above one all pass.
		/// </summary>
		public nint RunModal()
		{
			string[] next = NextPaths;
			NextPaths = null;
			if (next == null || next.Length == 0) return 0;
			paths = next;
			return 1;
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue(string identifier, NSObject destination)
		{
			Identifier = identifier;
			DestinationController = destination;
		}
		public string Identifier { get; }
		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSResponder
	{
		internal readonly List<KeyValuePair<string, object>> Outlets = new List<KeyValuePair<string, object>>();
		internal readonly Dictionary<object, List<string>> Ancestors = new Dictionary<object, List<string>>();
		internal readonly Dictionary<string, object> Elements = new Dictionary<string, object>();
		internal System.Xml.Linq.XElement Scene;

		public NSViewController(IntPtr handle) : base(handle) { }

		public NSView View { get; } = new NSView();
		public virtual NSObject RepresentedObject { get; set; }
		public virtual void ViewDidLoad() { }
		public virtual void ViewWillAppear() { }
		public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }
		public void DismissViewController(NSViewController viewController) { NSApplication.Dismiss(viewController); }
	}
}
