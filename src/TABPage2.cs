/*
 * Outline view delegate that draws each Node as a row with a tri-state checkbox, an icon and the
 * node name, and keeps checkbox states consistent across the tree. A click toggles the node and
 * pushes the new state down to every descendant with ShowAllNodes. It then walks up the parents
 * with ShowAllParent, giving each ancestor that state or MIXED, and reloads the view.
 * GetNodeObjState and GetCheckboxState convert between ChekedState and NSCellStateValue.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
namespace MacMBoxExport
{
	public class Tab2TableDelegate:NSOutlineViewDelegate
	{
		public Tab2TableDelegate ()
		{
		}

		public Tab2TableDelegate (Tab2TableDataSource datasource)
		{
		}
		/// <summary>
		/// Walks up the tree recursively until Parent is null. Each ancestor gets the state if all
		/// its direct children share it, otherwise MIXED. For example, a parent with one CHECKED
		/// and one UNCHECKED child becomes MIXED. Checking direct children is enough because lower
		/// levels are updated first.
		/// </summary>
		public void ShowAllParent(Node node,int state)
		{
			try
			{
				if (node == null)
				{
					return;
				}
				else if(node != null)
				{
					if(CheckChildCheckBoxState(node,state) == 0)
						node.State = state;
					else
						node.State = (int)ChekedState.MIXED;
					ShowAllParent(node.Parent,state);
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+str+" in T2TD.ShowAllParent");
			}
		}

		/// <summary>
		/// Returns 1 at the first direct child whose State differs from state. It returns 0 when
		/// all children match, when there are none, or after an exception.
		/// </summary>
		public int CheckChildCheckBoxState(Node node,int state)
		{
			try
			{
				int nState = state;
				int nRet = 0;
				if(node.HasChildren)
				{
					foreach (Node child in node.leaf)
					{
						if (nState != child.State)
						{
							nRet = 1;
							break;
						}
					}
				}
				return nRet;
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+str+" in T2TD.CheckChildCheckBoxState");
				return 0;
			}
		}
		/// <summary>
		/// Sets every descendant, depth-first, to state; the node itself is left unchanged.
		/// </summary>
		public void ShowAllNodes(Node node, int state)
		{
			try
			{
				if (node.HasChildren)
				{
					foreach (Node child in node.leaf)
					{
						child.State = state;
						ShowAllNodes(child, state);
					}
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+str+" in T2TD.ShowAllNodes");
			}
		}

		/// <summary>
		/// Builds a new cell view on every call, with no reuse. Each element is 16 points high: the
		/// checkbox at x 5, the icon at x 22 and the text from x 42.
		/// </summary>
		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			Node NodeObj;
			try
			{
				NodeObj = (Node)item;
				NSTableCellView view = new NSTableCellView();
				view.TextField = new NSTextField(new CGRect(42, 0, 800, 16));
				view.AddSubview(view.TextField);

				view.TextField.BackgroundColor = NSColor.Clear;
				view.TextField.Bordered = false;
				view.TextField.Editable = false;
				view.TextField.Selectable = false;	
				view.TextField.StringValue = NodeObj.Name;
				view.TextField.ToolTip = NodeObj.Name;

				NSButton checkBox = new NSButton(new CGRect(5, 0, 16, 16));
				view.AddSubview(checkBox);

				checkBox.SetButtonType(NSButtonType.Switch);
				checkBox.AllowsMixedState = true;
				checkBox.State = GetNodeObjState(NodeObj);
				try
				{
					// The handler captures NodeObj. UNCHECKED becomes CHECKED, while CHECKED and
					// MIXED both become UNCHECKED. The surrounding try covers only the
					// subscription, not exceptions thrown later while the handler runs.
					checkBox.Activated += (sender, e) =>
					{
						if (NodeObj.State == (int)ChekedState.UNCHECKED)
						{
							NodeObj.State = (int)ChekedState.CHECKED;
						}
						else if (NodeObj.State == (int)ChekedState.CHECKED)
						{
							NodeObj.State = (int)ChekedState.UNCHECKED;
						}
						else
						{
							NodeObj.State = (int)ChekedState.UNCHECKED;
						}
						ShowAllNodes(NodeObj, NodeObj.State);
						ShowAllParent(NodeObj.Parent, NodeObj.State);
						outlineView.ReloadData();
					};
				}
				catch (Exception by)
				{
					string str = String.Format("{0} exception caught", by);
					Log.WriteErrorLog(" " + str + " in T2TD.GetView1");
				}
			
				view.ImageView = new NSImageView(new CGRect(22, 0, 16, 16));
				view.AddSubview(view.ImageView);

				var strImage = "Folder.png";
				// Icons are set only in the "OLM Files" column. The name is lowercased and
				// trimmed, and the first keyword match in this order wins: "inbox contacts" gets
				// Contact.png, and a name with no match gets Folder.png.
				if(tableColumn.Title == "OLM Files")
				{
					if(NodeObj.Name.ToLower().Trim().Contains("address book") || NodeObj.Name.ToLower().Trim().Contains("contacts") || NodeObj.Name.ToLower().Trim().Contains("blacklist") || NodeObj.Name.ToLower().Trim().Contains("whitelist") || NodeObj.Name.ToLower().Trim().Contains("kontakte") || NodeObj.Name.ToLower().Trim().Contains("adressbuch"))
						strImage = "Contact.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("calendar") || NodeObj.Name.ToLower().Trim().Contains("kalender"))
						strImage = "Calender.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("deleted items"))
						strImage = "Deleted.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("drafts"))
						strImage = "Draft.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("inbox"))
						strImage = "Inbox.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("sent items"))
						strImage = "Sent.png";
					else if(NodeObj.Name.ToLower().Trim().Contains("notes"))
						strImage = "Notes.png";
					else if (NodeObj.Name.ToLower().Trim().Contains("tasks"))
						strImage = "Task.png";

					view.ImageView.Image = NSImage.ImageNamed(strImage);
					view.TextField.StringValue = NodeObj.Name;
				}

				return view;
			}
			catch (Exception by)
			{
				string str = String.Format("{0} exception caught", by);
				Log.WriteErrorLog(" " + str + " in T2TD.GetView2");
				// On any exception an empty NSOutlineView is returned as the row view.
				return new NSOutlineView();
			}
		}

		/// <summary>
		/// Maps the button state to ChekedState; any unlisted value becomes UNCHECKED.
		/// </summary>
		int GetCheckboxState(NSButton checkbox)
		{
			try
			{
				NSCellStateValue state = checkbox.State;
				switch (state)
				{
					case NSCellStateValue.On:
						return (int)ChekedState.CHECKED;
					case NSCellStateValue.Off:
						return (int)ChekedState.UNCHECKED;
					case NSCellStateValue.Mixed:
						return (int)ChekedState.MIXED;
					default:
						return (int)ChekedState.UNCHECKED;
				}
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in T2TD.GetCheckboxState");
				return (int)ChekedState.UNCHECKED;
			}
		}

		
		/// <summary>
		/// The reverse mapping; any unknown node state shows as Off.
		/// </summary>
		NSCellStateValue GetNodeObjState(Node NodeObj)
		{
			try
			{
				switch (NodeObj.State)
				{
					case (int)ChekedState.CHECKED:
						return NSCellStateValue.On;
					case (int)ChekedState.UNCHECKED:
						return NSCellStateValue.Off;
					case (int)ChekedState.MIXED:
						return NSCellStateValue.Mixed;
					default:
						return NSCellStateValue.Off;
				}	
			}
			catch (Exception e)
			{
				string str = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + str + " in T2TD.GetNodeObjState");
				return NSCellStateValue.Off;
			}
		}
		/// <summary>
		/// Appends the bare message to DirInfo.txt on the Desktop, returning false on any failure.
		/// </summary>
		public bool WriteLog(string strMessage)
		{
					string strLogPath;
			try
			{
				strLogPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/" + "DirInfo.txt";

				System.IO.FileStream objLogFile = new System.IO.FileStream(@strLogPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(objLogFile);
				objWriter.WriteLine(strMessage);
				objWriter.Close();
				objLogFile.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}

}
