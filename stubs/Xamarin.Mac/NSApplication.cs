// Stand-in for Xamarin.Mac's NSApplication (macOS only): loads Main.storyboard, runs a main loop
// that takes the user's gestures as typed commands (see the README), one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using CoreFoundation;
using Foundation;

namespace AppKit
{
	/// <summary>
	/// Instead of AppKit's event loop, the program is driven from text: Load builds the initial
	/// scene's controller from Main.storyboard with an object for each outlet, and Run feeds typed
	/// lines to Execute, which sets outlets (set), calls Action methods (send), opens segues
	/// (segue) or prints the front window (show). Between commands it drains
	/// DispatchQueue.MainQueue, so work posted for the main thread runs on the loop's thread.
	/// </summary>
	public static class NSApplication
	{
		static XDocument storyboard;
		static NSViewController windowController;
		static readonly List<NSViewController> presented = new List<NSViewController>();
		// Pool threads busy before the window opened (a test runner's own) are not the program's workers.
		static int hostWorkers;

		public static NSViewController FrontController => presented.Count > 0 ? presented[presented.Count - 1] : windowController;

		// macOS always has a Desktop folder; .NET answers "" for a missing one.
		public static void Init()
		{
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
		}

		public static void Main(string[] args)
		{
			Load();
			Run(Console.In);
		}

		// Loads the storyboard beside the program and opens its initial window.
		public static NSViewController Load()
		{
			presented.Clear();
			// The baseline is the smallest of ten samples taken 10 ms apart, so a thread busy only
			// briefly at start does not raise it.
			hostWorkers = int.MaxValue;
			for (int i = 0; i < 10; i++)
			{
				hostWorkers = Math.Min(hostWorkers, BusyWorkers());
				Thread.Sleep(10);
			}
			storyboard = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Main.storyboard"));
			XElement initial = Element(storyboard.Root.Attribute("initialViewController").Value);
			XElement content = initial;
			if (initial.Name.LocalName == "windowController")
			{
				string contentId = initial.Descendants("segue").First(s => (string)s.Attribute("kind") == "relationship").Attribute("destination").Value;
				content = Element(contentId);
			}
			windowController = Create(content);
			windowController.View.Window.Title = (string)initial.Element("window")?.Attribute("title") ?? "";
			windowController.ViewDidLoad();
			windowController.ViewWillAppear();
			return windowController;
		}

		// Runs what is posted to the main thread while the user types; each line is one command, taken once
		// the program is idle, but a line "now <command>" is taken at once, as a click while a worker runs.
		// At the end of the input, once idle, it ends.
		public static void Run(TextReader input)
		{
			var typed = new System.Collections.Concurrent.BlockingCollection<string>();
			new Thread(() =>
			{
				string typedLine;
				while ((typedLine = input.ReadLine()) != null) typed.Add(typedLine);
				typed.CompleteAdding();
			}) { IsBackground = true }.Start();
			while (!typed.IsCompleted)
			{
				while (DispatchQueue.MainQueue.TryTake(out Action action, 0)) action();
				if (!typed.TryTake(out string line, 20)) continue;
				if (line.StartsWith("now "))
				{
					Execute(line.Substring(4));
					continue;
				}
				WaitIdle();
				Execute(line);
			}
			WaitIdle();
		}

		// Runs what is posted to the main thread until nothing is queued and no worker is busy.
		public static void WaitIdle()
		{
			int idleChecks = 0;
			while (idleChecks < 2)
			{
				if (DispatchQueue.MainQueue.TryTake(out Action action, 20))
				{
					action();
					idleChecks = 0;
					continue;
				}
				// Idle needs two such checks in a row, each after up to 20 ms with nothing posted:
				// an empty queue, no queued pool work and no more busy pool threads than the
				// baseline Load measured; any action run resets the count.
				bool idle = DispatchQueue.MainQueue.Count == 0 && ThreadPool.PendingWorkItemCount == 0 && BusyWorkers() <= hostWorkers;
				idleChecks = idle ? idleChecks + 1 : 0;
			}
		}

		static int BusyWorkers()
		{
			ThreadPool.GetMaxThreads(out int max, out int _);
			ThreadPool.GetAvailableThreads(out int available, out int _);
			int busy = max - available;
			if (Thread.CurrentThread.IsThreadPoolThread) busy--;
			return busy;
		}

		public static void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0) return;
			Console.Out.WriteLine("> " + line);
			string[] words = line.Split(new[] { ' ' }, 3);
			try
			{
				switch (words[0])
				{
					case "set":
						Set(FrontController, words[1], words.Length > 2 ? words[2] : "");
						break;
					case "send":
						// The text after the selector, split on ';', becomes the paths the next
						// open panel returns: "send open: /a.olm;/b.olm" gives two paths; with no
						// text the panel reports a cancel.
						NSOpenPanel.NextPaths = words.Length > 2 ? line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim().Split(';') : null;
						Send(FrontController, words[1]);
						break;
					case "segue":
						PerformSegue(windowController, words[1]);
						break;
					case "show":
						Show(FrontController);
						break;
					default:
						Console.Out.WriteLine("unknown command: " + words[0]);
						break;
				}
			}
			catch (IndexOutOfRangeException)
			{
				Console.Out.WriteLine("missing words: " + line);
			}
		}

		static void Set(NSViewController controller, string name, string value)
		{
			object element = controller.Outlets.FirstOrDefault(o => o.Key == name).Value;
			if (element == null)
			{
				Console.Out.WriteLine("no outlet " + name);
			}
			else if (element is NSOutlineView outline)
			{
				foreach (var row in OutlineRows(outline, null, 0))
				{
					if (row.Item2.TextField?.StringValue == value)
					{
						row.Item2.Subviews.OfType<NSButton>().First().PerformClick();
						return;
					}
				}
				Console.Out.WriteLine("no row " + value);
			}
			else if (element is NSTableView table)
			{
				// Every row with a cell equal to the value is selected; when none match, none is
				// selected.
				table.SelectedRowList = TableRows(table).Select((cells, i) => cells.Contains(value) ? i : -1).Where(i => i >= 0).ToList();
			}
			else if (element is NSButton button)
			{
				button.State = value == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
			}
			else if (element is NSPopUpButton popUp)
			{
				popUp.SelectItem(value);
			}
			else if (element is NSControl control)
			{
				control.StringValue = value;
			}
		}

		static void Send(NSViewController controller, string selector)
		{
			for (Type type = controller.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.GetCustomAttribute<ActionAttribute>()?.Selector == selector)
					{
						try
						{
							method.Invoke(controller, new object[] { null });
						}
						catch (TargetInvocationException ex)
						{
							throw ex.InnerException;
						}
						return;
					}
				}
			}
			Console.Out.WriteLine("no action " + selector);
		}

		public static void PerformSegue(NSViewController source, string identifier)
		{
			XElement segue = source.Scene.Descendants("segue").FirstOrDefault(s => (string)s.Attribute("identifier") == identifier);
			if (segue == null)
			{
				Console.Out.WriteLine("no segue " + identifier);
				return;
			}
			XElement scene = Element(segue.Attribute("destination").Value);
			NSViewController destination = Create(scene);
			destination.View.Window.Title = (string)scene.Attribute("title") ?? "";
			source.PrepareForSegue(new NSStoryboardSegue(identifier, destination), source);
			presented.Add(destination);
			destination.ViewDidLoad();
			destination.ViewWillAppear();
		}

		internal static void Dismiss(NSViewController controller)
		{
			presented.Remove(controller);
		}

		static XElement Element(string id) => storyboard.Descendants().First(e => (string)e.Attribute("id") == id);

		// A scene's controller, from its customClass, with an object for each element its outlets point at.
		static NSViewController Create(XElement scene)
		{
			string className = (string)scene.Attribute("customClass");
			// The first type whose Register name, or whose own name as a view controller, matches
			// the scene's customClass; no match throws.
			Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == className || (t.Name == className && typeof(NSViewController).IsAssignableFrom(t)));
			var controller = (NSViewController)ObjCRuntime.Runtime.ConstructNSObject(type);
			controller.Scene = scene;
			controller.View.Window = new NSWindow();
			var created = controller.Elements;
			foreach (XElement outlet in scene.Element("connections")?.Elements("outlet") ?? Enumerable.Empty<XElement>())
			{
				string name = outlet.Attribute("property").Value;
				object element = CreateElement(outlet.Attribute("destination").Value, created, controller);
				PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				property?.SetValue(controller, element);
				controller.Outlets.Add(new KeyValuePair<string, object>(name, element));
			}
			return controller;
		}

		static object CreateElement(string id, Dictionary<string, object> created, NSViewController controller)
		{
			if (created.TryGetValue(id, out object done)) return done;
			XElement e = Element(id);
			XElement cell = e.Element(e.Name.LocalName + "Cell") ?? e.Elements().FirstOrDefault(c => (string)c.Attribute("key") == "cell");
			string title = (string)e.Attribute("title") ?? (string)cell?.Attribute("title") ?? "";
			string text = (string)e.Attribute("stringValue") ?? (string)cell?.Attribute("title") ?? "";
			object result;
			switch (e.Name.LocalName)
			{
				case "button":
					var button = new NSButton { Title = title };
					if ((string)cell?.Attribute("type") == "check") button.SetButtonType(NSButtonType.Switch);
					if ((string)cell?.Attribute("state") == "on") button.State = NSCellStateValue.On;
					result = button;
					break;
				case "popUpButton":
					var popUp = new NSPopUpButton();
					foreach (XElement item in e.Descendants("menuItem")) popUp.AddItem((string)item.Attribute("title"));
					result = popUp;
					break;
				case "popUpButtonCell":
					result = new NSPopUpButtonCell();
					break;
				case "textField":
					result = new NSTextField { StringValue = text };
					break;
				case "secureTextField":
					result = new NSSecureTextField { StringValue = text };
					break;
				case "comboBox":
					result = new NSComboBox { StringValue = text };
					break;
				case "progressIndicator":
					result = new NSProgressIndicator();
					break;
				case "box":
					result = new NSBox { Title = title };
					break;
				case "tabView":
					var tabView = new NSTabView();
					foreach (XElement item in e.Descendants("tabViewItem"))
					{
						var tab = new NSTabViewItem { Label = (string)item.Attribute("label") ?? "" };
						created[item.Attribute("id").Value] = tab;
						tabView.Items.Add(tab);
					}
					tabView.Select(tabView.Items.FirstOrDefault());
					result = tabView;
					break;
				case "tableView":
				case "outlineView":
					NSTableView table = e.Name.LocalName == "tableView" ? new NSTableView() : new NSOutlineView();
					foreach (XElement column in e.Descendants("tableColumn"))
					{
						var tableColumn = new NSTableColumn { Title = (string)column.Element("tableHeaderCell")?.Attribute("title") ?? "" };
						created[column.Attribute("id").Value] = tableColumn;
						table.Columns.Add(tableColumn);
					}
					result = table;
					break;
				default:
					result = created.ContainsKey(id) ? created[id] : new NSView();
					break;
			}
			if (created.TryGetValue(id, out done)) return done;
			created[id] = result;
			if (result is NSView view)
			{
				view.Hidden = (string)e.Attribute("hidden") == "YES";
				controller.Ancestors[result] = e.Ancestors().Select(a => (string)a.Attribute("id")).Where(a => a != null).ToList();
			}
			return result;
		}

		static IEnumerable<List<string>> TableRows(NSTableView table)
		{
			nint count = table.DataSource?.GetRowCount(table) ?? 0;
			for (nint row = 0; row < count; row++)
			{
				yield return table.Columns.Select(c => (table.Delegate?.GetViewForItem(table, c, row) as NSTextField)?.StringValue ?? "").ToList();
			}
		}

		static IEnumerable<Tuple<int, NSTableCellView>> OutlineRows(NSOutlineView outline, NSObject item, int level)
		{
			if (outline.DataSource == null || outline.Delegate == null) yield break;
			nint count = outline.DataSource.GetChildrenCount(outline, item);
			for (nint i = 0; i < count; i++)
			{
				NSObject child = outline.DataSource.GetChild(outline, i, item);
				// A child without a cell view gets no row, yet its children are still walked, one
				// level deeper.
				if (outline.Delegate.GetView(outline, outline.Columns.FirstOrDefault(), child) is NSTableCellView view)
				{
					yield return Tuple.Create(level, view);
				}
				if (outline.DataSource.ItemExpandable(outline, child))
				{
					foreach (var row in OutlineRows(outline, child, level + 1)) yield return row;
				}
			}
		}

		// A view shows when neither it, nor a box around it, is hidden, and its tab is the selected one.
		static bool Visible(NSViewController controller, NSView view)
		{
			if (view.Hidden) return false;
			foreach (string id in controller.Ancestors[view])
			{
				if (!controller.Elements.TryGetValue(id, out object ancestor)) continue;
				if (ancestor is NSView a && a.Hidden) return false;
				if (ancestor is NSTabViewItem tab && controller.Outlets.Select(x => x.Value).OfType<NSTabView>().Any(t => t.Selected != tab)) return false;
			}
			return true;
		}

		static string Check(NSCellStateValue state) => state == NSCellStateValue.On ? "[x]" : state == NSCellStateValue.Mixed ? "[-]" : "[ ]";

		// Prints the front window: its title, the selected tab, and each visible outlet's state.
		static void Show(NSViewController controller)
		{
			TextWriter o = Console.Out;
			o.WriteLine("Window: " + controller.View.Window.Title);
			var shown = new HashSet<object>();
			foreach (var outlet in controller.Outlets)
			{
				if (outlet.Value is NSTabView tabView && tabView.Selected != null)
				{
					o.WriteLine("Tab: " + controller.Outlets.First(x => x.Value == tabView.Selected).Key + " " + tabView.Selected.Label);
				}
			}
			foreach (var outlet in controller.Outlets)
			{
				if (!(outlet.Value is NSView view) || view is NSTabView || !shown.Add(view) || !Visible(controller, view)) continue;
				string state = "";
				switch (view)
				{
					case NSOutlineView outline:
						foreach (var row in OutlineRows(outline, null, 0))
						{
							NSButton check = row.Item2.Subviews.OfType<NSButton>().FirstOrDefault();
							// Two spaces per level: a checked row at level 2 prints four spaces,
							// then "[x] " and its text.
							state += "\n    " + new string(' ', row.Item1 * 2) + (check != null ? Check(check.State) + " " : "") + row.Item2.TextField?.StringValue;
						}
						break;
					case NSTableView table:
						state = string.Join(" | ", table.Columns.Select(c => c.Title));
						foreach (var cells in TableRows(table)) state += "\n    " + string.Join(" | ", cells);
						break;
					case NSButton button:
						state = button.ButtonType == NSButtonType.Switch ? Check(button.State) + " " + button.Title : "(" + button.Title + ")";
						break;
					case NSPopUpButton popUp:
						state = popUp.SelectedItem?.Title + " {" + string.Join("|", popUp.ItemTitles) + "}";
						break;
					case NSControl control:
						state = "\"" + control.StringValue + "\"";
						break;
					case NSProgressIndicator progress:
						state = progress.DoubleValue.ToString();
						break;
					case NSBox box:
						state = box.Title;
						break;
				}
				if (view is NSControl c && !c.Enabled) state += " (disabled)";
				o.WriteLine("  " + outlet.Key + ": " + state);
			}
		}
	}
}
