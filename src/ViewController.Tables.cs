/*
 * Handles several of the view controller's UI actions and supplies data to its tables. Removing
 * rows from the Tab1 file list deletes the same indexes from `inputList` and from `Tab1TableList`,
 * then rebinds and reloads the table, so the two lists must stay parallel. The Tab2 stop button
 * sets `Tab2StopFlag` after a confirmation dialog, and the two Tab3 checkboxes act as a mutually
 * exclusive pair that also gates `Tab3DefaultFolder`. `Tab1TableDataSource` and
 * `Tab1TableDelegate` render the file list as reusable text cells. `Tab2TableDataSource` exposes a
 * `Node` tree to an outline view with a single top-level root.
 */
using AppKit;
using Foundation;
using System;
using System.IO;
using ObjCRuntime;
using System.Collections.Generic;
using System.Net.Sockets;
using Stream = System.IO.Stream;
using File = System.IO.File;
using Aspose.Email.Mapi;
using Microsoft.Identity.Client;
using Aspose.Email;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        public delegate void RefreshNode();
        public delegate void UpdateTab4Status();

        /// <summary>
        /// Removes every selected row from both backing lists. If nothing is selected, it shows a
        /// warning and changes nothing; any exception is logged and shown in an alert instead of
        /// propagating to AppKit.
        /// </summary>
        [Action("Tab1RemoveClick:")]
        private void Tab1RemoveClick(NSObject sender)
        {
            
            try
            {
                var Selectedrows = this.Tab1Table.SelectedRows;       // Selected rows in Tab1 table

                // `SelectedRows` is an `NSIndexSet`, so an empty selection shows up as a count of
                // zero, never as null.
                if (Selectedrows.Count == 0)
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        MessageText = "Details Missing",
                        InformativeText = "You have not selected any files or folders.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
                    };
                    alert.RunModal();
                    return;
                }
                else 
                {
                    // `iRemoved` counts how many items were already deleted, because each
                    // `RemoveAt` shifts later items down by one. `NSIndexSet` enumerates indexes
                    // in ascending order, so subtracting this count maps each original row to its
                    // current position. For example, with rows 1, 3 and 4 selected, the removals
                    // are at 1, then 3-1=2, then 4-2=2.
                    int iRemoved = 0;

                    foreach (int rownum in Selectedrows)
                    {
                        // Both lists are trimmed at the same index, so row i of the table keeps
                        // matching entry i of `inputList`. Removing from only one of them would
                        // misalign every later row.
                        inputList.RemoveAt(rownum - iRemoved);
                        Tab1DataSourceObj.Tab1TableList.RemoveAt(rownum - iRemoved);
                        iRemoved++;
                    }

                    // The data source is reassigned and a fresh delegate is built around the same
                    // list object before `ReloadData`. The table then asks again for the row count
                    // and for each cell view from the shortened list.
                    this.Tab1Table.DataSource = Tab1DataSourceObj;
                    this.Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    this.Tab1Table.ReloadData();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Formatting the exception with `{0}` uses its full `ToString()`, including type
                // and stack trace. That whole text goes to the log and becomes the alert's
                // headline.
                string error_message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + error_message + " in VC.Tab1RemoveClick func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = error_message,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// To stop the processing
        /// </summary>
        /// <param name="sender"></param>
        [Action("Tab2StopButtonClick:")]
        private void Tab2StopButtonClick(NSObject sender)
        {
            // Asks for confirmation before stopping. The flag is set only when the user picks the
            // first button.
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "Are you sure, you want to stop ?",
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "Aborted"     
            };
            alert.AddButton("Ok");
            alert.AddButton("Cancel");
            // AppKit numbers alert buttons in the order they are added, starting at 1000
            // (`NSAlertFirstButtonReturn`). So 1000 means "Ok" was clicked, and "Cancel" returns
            // 1001, which leaves the flag alone.
            if (alert.RunModal() == 1000)
            {
                Tab2StopFlag = 1;
            }
        }

        /// <summary>
        /// To check/ uncheck the default option
        /// </summary>
        /// <param name="sender"></param>
        [Action("Tab3Box4ACheckClick:")]
        private void Tab3Box4ACheckClick(NSObject sender)
        {
            // When `Tab3Box4ACheck` is turned on, the other checkbox is switched off, and
            // `Tab3DefaultFolder` is cleared and disabled. It stays usable only while
            // `Tab3Box4PCheck` is on.
            if (Tab3Box4ACheck.State == NSCellStateValue.On)
            {
                Tab3Box4PCheck.State = NSCellStateValue.Off;
                Tab3DefaultFolder.State = NSCellStateValue.Off;
                Tab3DefaultFolder.Enabled = false;
            }
            else
            {
                // Unchecking A turns P back on, so exactly one of the two is always on after a
                // click. `Tab3DefaultFolder` is re-enabled but its checked state is not restored.
                Tab3Box4PCheck.State = NSCellStateValue.On;
                Tab3DefaultFolder.Enabled = true;
            }
        }

        /// <summary>
        /// Mirror of the A handler: P on means A off and the default-folder option is enabled. P
        /// off means A on and the default-folder option is cleared and disabled.
        /// </summary>
        [Action("Tab3Box4PCheckClick:")]
        private void Tab3Box4PCheckClick(NSObject sender)
        {
            if (Tab3Box4PCheck.State == NSCellStateValue.On)
            {
                Tab3Box4ACheck.State = NSCellStateValue.Off;
                Tab3DefaultFolder.Enabled = true;
            }
            else
            {
                Tab3Box4ACheck.State = NSCellStateValue.On;
                Tab3DefaultFolder.State = NSCellStateValue.Off;
                Tab3DefaultFolder.Enabled = false;
            }
        }


        /// <summary>
        /// Disposes each outlet's native wrapper and sets the field to null. The null checks make
        /// the method harmless for outlets that were never connected and for repeated calls. A
        /// newly added outlet needs its own block here.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AboutMenu != null)
            {
                AboutMenu.Dispose();
                AboutMenu = null;
            }

            if (ActLic != null)
            {
                ActLic.Dispose();
                ActLic = null;
            }

            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (BuyMenu != null)
            {
                BuyMenu.Dispose();
                BuyMenu = null;
            }

            if (BuyMenuClick != null)
            {
                BuyMenuClick.Dispose();
                BuyMenuClick = null;
            }

            if (CheckPST1 != null)
            {
                CheckPST1.Dispose();
                CheckPST1 = null;
            }

            if (CheckPst2 != null)
            {
                CheckPst2.Dispose();
                CheckPst2 = null;
            }

            if (CheckPST3 != null)
            {
                CheckPST3.Dispose();
                CheckPST3 = null;
            }

            if (ComboExportType != null)
            {
                ComboExportType.Dispose();
                ComboExportType = null;
            }

            if (ComboNameCon != null)
            {
                ComboNameCon.Dispose();
                ComboNameCon = null;
            }

            if (DateRange != null)
            {
                DateRange.Dispose();
                DateRange = null;
            }

            if (DestPathField != null)
            {
                DestPathField.Dispose();
                DestPathField = null;
            }

            if (EDate != null)
            {
                EDate.Dispose();
                EDate = null;
            }

            if (EDateLabel != null)
            {
                EDateLabel.Dispose();
                EDateLabel = null;
            }

            if (EMonth != null)
            {
                EMonth.Dispose();
                EMonth = null;
            }

            if (EYear != null)
            {
                EYear.Dispose();
                EYear = null;
            }

            if (FirstProgressBar != null)
            {
                FirstProgressBar.Dispose();
                FirstProgressBar = null;
            }

            if (HelpMenu != null)
            {
                HelpMenu.Dispose();
                HelpMenu = null;
            }

            if (NextButton != null)
            {
                NextButton.Dispose();
                NextButton = null;
            }

            if (PopupCellExportType != null)
            {
                PopupCellExportType.Dispose();
                PopupCellExportType = null;
            }

            if (PopupExportType != null)
            {
                PopupExportType.Dispose();
                PopupExportType = null;
            }

            if (PopupNameCon != null)
            {
                PopupNameCon.Dispose();
                PopupNameCon = null;
            }

            if (ProdNameLabelText1 != null)
            {
                ProdNameLabelText1.Dispose();
                ProdNameLabelText1 = null;
            }

            if (ProdNameLabelText2 != null)
            {
                ProdNameLabelText2.Dispose();
                ProdNameLabelText2 = null;
            }

            if (SDate != null)
            {
                SDate.Dispose();
                SDate = null;
            }

            if (SDLabel != null)
            {
                SDLabel.Dispose();
                SDLabel = null;
            }

            if (SMonth != null)
            {
                SMonth.Dispose();
                SMonth = null;
            }

            if (StopButton != null)
            {
                StopButton.Dispose();
                StopButton = null;
            }

            if (SupportMenu != null)
            {
                SupportMenu.Dispose();
                SupportMenu = null;
            }

            if (SYear != null)
            {
                SYear.Dispose();
                SYear = null;
            }

            if (Tab1 != null)
            {
                Tab1.Dispose();
                Tab1 = null;
            }

            if (Tab1AddFiles != null)
            {
                Tab1AddFiles.Dispose();
                Tab1AddFiles = null;
            }

            if (Tab1AddFolder != null)
            {
                Tab1AddFolder.Dispose();
                Tab1AddFolder = null;
            }

            if (Tab1BusyCursor != null)
            {
                Tab1BusyCursor.Dispose();
                Tab1BusyCursor = null;
            }

            if (Tab1Remove != null)
            {
                Tab1Remove.Dispose();
                Tab1Remove = null;
            }

            if (Tab1RemoveAll != null)
            {
                Tab1RemoveAll.Dispose();
                Tab1RemoveAll = null;
            }

            if (Tab1Table != null)
            {
                Tab1Table.Dispose();
                Tab1Table = null;
            }

            if (Tab1TableColumn1 != null)
            {
                Tab1TableColumn1.Dispose();
                Tab1TableColumn1 = null;
            }

            if (Tab2 != null)
            {
                Tab2.Dispose();
                Tab2 = null;
            }

            if (Tab2OutlineView != null)
            {
                Tab2OutlineView.Dispose();
                Tab2OutlineView = null;
            }

            if (Tab2StopButton != null)
            {
                Tab2StopButton.Dispose();
                Tab2StopButton = null;
            }

            if (Tab2Table != null)
            {
                Tab2Table.Dispose();
                Tab2Table = null;
            }

            if (Tab2TableColumn1 != null)
            {
                Tab2TableColumn1.Dispose();
                Tab2TableColumn1 = null;
            }

            if (Tab2WaitCursor != null)
            {
                Tab2WaitCursor.Dispose();
                Tab2WaitCursor = null;
            }

            if (Tab2WaitMessage != null)
            {
                Tab2WaitMessage.Dispose();
                Tab2WaitMessage = null;
            }

            if (Tab2WaitMessage2 != null)
            {
                Tab2WaitMessage2.Dispose();
                Tab2WaitMessage2 = null;
            }

            if (Tab3 != null)
            {
                Tab3.Dispose();
                Tab3 = null;
            }

            if (Tab3Box2 != null)
            {
                Tab3Box2.Dispose();
                Tab3Box2 = null;
            }

            if (Tab3Box2DestBrowseButton != null)
            {
                Tab3Box2DestBrowseButton.Dispose();
                Tab3Box2DestBrowseButton = null;
            }

            if (Tab3Box2DestEdit != null)
            {
                Tab3Box2DestEdit.Dispose();
                Tab3Box2DestEdit = null;
            }

            if (Tab3Box2DestText != null)
            {
                Tab3Box2DestText.Dispose();
                Tab3Box2DestText = null;
            }

            if (Tab3Box2THelp != null)
            {
                Tab3Box2THelp.Dispose();
                Tab3Box2THelp = null;
            }

            if (Tab3Box3 != null)
            {
                Tab3Box3.Dispose();
                Tab3Box3 = null;
            }

            if (Tab3Box3C2 != null)
            {
                Tab3Box3C2.Dispose();
                Tab3Box3C2 = null;
            }

            if (Tab3Box3Text != null)
            {
                Tab3Box3Text.Dispose();
                Tab3Box3Text = null;
            }

            if (Tab3Box4 != null)
            {
                Tab3Box4.Dispose();
                Tab3Box4 = null;
            }

            if (Tab3Box4EditEmail != null)
            {
                Tab3Box4EditEmail.Dispose();
                Tab3Box4EditEmail = null;
            }

            if (Tab3Box4EditHost != null)
            {
                Tab3Box4EditHost.Dispose();
                Tab3Box4EditHost = null;
            }

            if (Tab3Box4EditPassword != null)
            {
                Tab3Box4EditPassword.Dispose();
                Tab3Box4EditPassword = null;
            }

            if (Tab3Box4EditPort != null)
            {
                Tab3Box4EditPort.Dispose();
                Tab3Box4EditPort = null;
            }

            if (Tab3Box4TeaxPass != null)
            {
                Tab3Box4TeaxPass.Dispose();
                Tab3Box4TeaxPass = null;
            }

            if (Tab3Box4Text != null)
            {
                Tab3Box4Text.Dispose();
                Tab3Box4Text = null;
            }

            if (Tab3Box4TextEmail != null)
            {
                Tab3Box4TextEmail.Dispose();
                Tab3Box4TextEmail = null;
            }

            if (Tab3Box4TextHost != null)
            {
                Tab3Box4TextHost.Dispose();
                Tab3Box4TextHost = null;
            }

            if (Tab3Box4TextPort != null)
            {
                Tab3Box4TextPort.Dispose();
                Tab3Box4TextPort = null;
            }


            if (Tab3SingleICS != null)
            {
                Tab3SingleICS.Dispose();
                Tab3SingleICS = null;
            }

            if (Tab3SingleVCF != null)
            {
                Tab3SingleVCF.Dispose();
                Tab3SingleVCF = null;
            }

            if (Tab4 != null)
            {
                Tab4.Dispose();
                Tab4 = null;
            }

            if (Tab4FileCount != null)
            {
                Tab4FileCount.Dispose();
                Tab4FileCount = null;
            }

            if (Tab4FileCountStatusText != null)
            {
                Tab4FileCountStatusText.Dispose();
                Tab4FileCountStatusText = null;
            }

            if (Tab4FolderCountStatusText != null)
            {
                Tab4FolderCountStatusText.Dispose();
                Tab4FolderCountStatusText = null;
            }

            if (Tab4ItemCountStatusText != null)
            {
                Tab4ItemCountStatusText.Dispose();
                Tab4ItemCountStatusText = null;
            }

            if (Tab4ProgressBar != null)
            {
                Tab4ProgressBar.Dispose();
                Tab4ProgressBar = null;
            }

            if (Tab4StatusText != null)
            {
                Tab4StatusText.Dispose();
                Tab4StatusText = null;
            }

            if (Tab4StatusText2 != null)
            {
                Tab4StatusText2.Dispose();
                Tab4StatusText2 = null;
            }

            if (Tab4StatusText3 != null)
            {
                Tab4StatusText3.Dispose();
                Tab4StatusText3 = null;
            }

            if (Tab4Table != null)
            {
                Tab4Table.Dispose();
                Tab4Table = null;
            }

            if (Tab4TableColumn1 != null)
            {
                Tab4TableColumn1.Dispose();
                Tab4TableColumn1 = null;
            }

            if (Tab4TableColumn2 != null)
            {
                Tab4TableColumn2.Dispose();
                Tab4TableColumn2 = null;
            }

            if (Tab4TableColumn3 != null)
            {
                Tab4TableColumn3.Dispose();
                Tab4TableColumn3 = null;
            }

            if (Tab4TableColumn4 != null)
            {
                Tab4TableColumn4.Dispose();
                Tab4TableColumn4 = null;
            }

            if (TabView != null)
            {
                TabView.Dispose();
                TabView = null;
            }

            // The handlers above read and write these three checkboxes. After this release they
            // are null, so those handlers must not run once outlets have been released.
            if (Tab3Box4PCheck != null)
            {
                Tab3Box4PCheck.Dispose();
                Tab3Box4PCheck = null;
            }

            if (Tab3Box4ACheck != null)
            {
                Tab3Box4ACheck.Dispose();
                Tab3Box4ACheck = null;
            }

            if (Tab3DefaultFolder != null)
            {
                Tab3DefaultFolder.Dispose();
                Tab3DefaultFolder = null;
            }



        }

        /// <summary>
        /// Callback type that takes a directory path and a parent `Node`. `Pid` is passed by `ref`,
        /// so the callee can update the caller's variable across calls.
        /// </summary>
        public delegate void getDir(string dir, ref long Pid, Node parentNode);
    }

    #region Class declarations 

    /// <summary>
    /// Row model for the Tab1 table. `Tab1TableDelegate` shows `Title` both as the cell text and as
    /// its tooltip.
    /// </summary>
    public class Tab1Table
    {
        public string Title { get; set; } = "";
        public Tab1Table() { }
        public Tab1Table(string title)
        {
            Title = title;
        }
    }

    /// <summary>
    /// Supplies only the row count, and it is the length of `Tab1TableList`. Cell contents come
    /// from `Tab1TableDelegate`, which reads the same list object by index.
    /// </summary>
    public class Tab1TableDataSource : NSTableViewDataSource
    {
        public List<Tab1Table> Tab1TableList = new List<Tab1Table>();
        public Tab1TableDataSource() { }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab1TableList.Count;
        }
    }

    /// <summary>
    /// View-based table delegate. It builds or reuses a read-only text field for each cell and
    /// fills it from the data source's list at the requested row.
    /// </summary>
    public class Tab1TableDelegate : NSTableViewDelegate
    {
        private const string CellIdentifier = "ProdCell";
        private Tab1TableDataSource DataSource;

        public Tab1TableDelegate() { }

        /// <summary>
        /// The list is read at draw time, not copied, so later edits to `Tab1TableList` show up
        /// after the next `ReloadData`.
        /// </summary>
        public Tab1TableDelegate(Tab1TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // `MakeView` returns a view with the "ProdCell" identifier that the table can reuse,
            // or null when there is none. In that case a new field is configured below.
            NSTextField view = (NSTextField)tableView.MakeView(CellIdentifier, this);

            if (view == null)
            {
                view = new NSTextField();
                // Giving the new field the shared identifier lets the table recycle it for other
                // rows as they scroll.
                view.Identifier = CellIdentifier;
                view.BackgroundColor = NSColor.Clear;
                view.Bordered = false;
                view.Selectable = false;
                view.Editable = false;
                // Long paths are cut off at the end in the cell, and the tooltip set below still
                // shows the full text.
                view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            }

            // Only a column whose title is exactly "Files/ Folders" gets its text and tooltip set.
            // Renaming that column in the interface would stop the text from being filled in.
            if (tableColumn.Title == "Files/ Folders")
            {
                // `row` arrives as `nint` and is cast to `int` to index the list. The table only
                // requests rows below `GetRowCount`, which is the list's length.
                view.StringValue = DataSource.Tab1TableList[(int)row].Title;
                view.ToolTip = DataSource.Tab1TableList[(int)row].Title;
            }

            return view;
        }
    }

    /// <summary>
    /// Outline data source over a `Node` tree, rooted at `tdsNode`. Because `tdsNode` is returned
    /// as an `NSObject`, `Node` must derive from `NSObject`, and `Node` instances themselves serve
    /// as the outline's items.
    /// </summary>
    public class Tab2TableDataSource : NSOutlineViewDataSource
    {
        protected Node tdsNode;

        public Tab2TableDataSource() { }

        public Tab2TableDataSource(Node tmpNode)
        {
            this.tdsNode = tmpNode;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                // A null item is the outline asking about its top level, which always holds
                // exactly one entry: the root `tdsNode`.
                if (item == null)
                {
                    return 1;
                }
                else
                {
                    if (item is Node tmpN)
                    {
                        // A node's child count is the length of its `NodeList`, and `GetChild`
                        // indexes into that same list.
                        return tmpN.NodeList.Count;
                    }
                    else return 0;
                }
            }
            catch (Exception ex)
            {
                string error_message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + error_message + " in T2TDS.GetChildrenCount");
                // On failure this reports no children, so the outline shows the item as empty
                // rather than raising an error into AppKit.
                return 0;
            }
        }

        /// <summary>
        /// Expandability follows `HasChildren`. For the top level, that is the root's value; items
        /// that are not `Node` are never expandable.
        /// </summary>
        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                if (item != null)
                {
                    if (item is Node tmpN)
                        return tmpN.HasChildren;
                    else return false;
                }
                else
                {
                    // Throws if the source was built with the parameterless constructor, because
                    // `tdsNode` is then null. The exception is caught below and treated as not
                    // expandable.
                    return tdsNode.HasChildren;
                }
            }
            catch (Exception ex)
            {
                string error_message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + error_message + " in T2TDS.ItemExpandable");
                return false;
            }
        }

        /// <summary>
        /// Returns the node's `Name` for every column, converted to `NSString` by explicit cast.
        /// Items that are not nodes get an empty string.
        /// </summary>
        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return (NSString)tdsNode.Name;
                }
                else
                {
                    if (item is Node tmpN)
                    {
                        return (NSString)tmpN.Name;
                    }
                    else
                        return new NSString();
                }
            }
            catch (Exception ex)
            {
                string error_message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + error_message + " in T2TDS.GetObjectValue");
                // The fallback repeats the root's name, which itself throws if `tdsNode` is null.
                // That second exception would leave this method.
                return (NSString)tdsNode.Name;
            }
        }

        /// <summary>
        /// Maps a parent item and index to a child. At the top level the index is ignored and the
        /// root is returned, matching the count of 1 above.
        /// </summary>
        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            try
            {
                NSObject c;

                if (item == null)
                {
                    c = tdsNode;
                }
                else
                {
                    // The `as` cast yields null for items that are not `Node`, and the resulting
                    // `NullReferenceException` is caught. An index outside `NodeList` is caught
                    // the same way.
                    c = ((item as Node).NodeList[(int)childIndex]);
                }
                return c;
            }
            catch (Exception ex)
            {
                string error_message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + error_message + " in T2TDS.GetChild");
                // Every failure returns the root node and is logged, so the outline always gets a
                // non-null object as long as `tdsNode` is set.
                return tdsNode;
            }
        }
    }
    #endregion
}
