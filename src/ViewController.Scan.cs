/*
 * Turns the user's input list into a checkable folder tree of OLM archives, and holds the status,
 * progress and completion handlers for the scan and export screens. FillDataforTab2 walks the
 * inputs: items ending in "_D" are directories searched recursively for .olm files, other items
 * are single .olm files. Each archive is extracted to a temporary folder by OlmFolderExtraction,
 * and getDirTree copies that folder's structure into Node objects under nodeTree before the folder
 * is deleted. Per-file counters are appended to lists that share indexes with inputOLMFilesList,
 * and GetSelectedItems later reads the tree back into inputListFin. UI refreshes are posted to the
 * main thread with BeginInvokeOnMainThread.
 */
using Foundation;
using System;
using System.IO;
using System.Linq;
using AppKit;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Email;
using System.Diagnostics;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Microsoft.Identity.Client;
using CoreFoundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Rebuilds nodeTree from inputList and returns a status code: 0 when at least one
        /// non-empty OLM file was added, 2 when none was, 3 when OlmFolderExtraction returned
        /// "stop", and 1 on any handled error or caught exception. Every node id comes from the Did
        /// counter, which increases by one per node and is passed by reference into getDirTree. As
        /// a result, ids stay unique across all inputs in the order the nodes are created.
        /// </summary>
        public int FillDataforTab2()
        {
            
            try
            {
                // Clears the tree and the per-file lists so that a rescan does not add to the
                // results of an earlier one.
                nodeTree.NodeList.Clear();
                nodeTree.State = (int)ChekedState.CHECKED;

                inputOLMFilesList.Clear();
                inputOLMFilesRootList.Clear();
                TotXMLFilesInOLMCountList.Clear();
                TotFolderCountList.Clear();

                long x;
                // Pid is the parent id given to every top-level node, whether directory or single
                // file. Did is the id for the next node and starts one above Pid.
                long Pid = 101; 
                long Did = 102;

                foreach (var ipItem in inputList)
                {
                    
                    // The stop flag is checked once per input item, so a stop request takes effect
                    // before the next item starts. A stop reported during extraction instead
                    // leaves the method through the return 3 below.
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                    // A trailing "_D" marks an input as a directory. The two marker characters are
                    // removed to get the path, so "/in_D" gives the root "/in".
                    if (ipItem.EndsWith("_D", StringComparison.Ordinal))
                    {
                        int iIndex;
                        var root = "";
                        int iLen = ipItem.Length;
                        root = ipItem.Remove(iLen - 2);
                        var extn = "*.olm";

                        // Lists .olm files at every depth below root. The enumeration is lazy, so
                        // directory errors can surface inside the loop and end up in the catch
                        // block.
                        var files = Directory.EnumerateFiles(root, extn, SearchOption.AllDirectories);

                        // The directory gets one node directly under nodeTree. Every archive found
                        // beneath it is placed in a folder chain under this node.
                        Node node = new Node(root, root, Did, Pid, 0, 0);
                        if (node == null)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                                MessageText = "Memory allocation error during dir1 Tree creation."
                            };
                            alert.RunModal();
                            Log.WriteErrorLog("FileInfo: " + root + " Memory allocation error in VC.FillDataForTab2-1 func");
                            return 1;
                        }
                        
                        node.Parent = nodeTree;
                        node.State = (int)ChekedState.CHECKED;
                        nodeTree.NodeList.Add(node);
                        // x keeps the id of the node just created, to be used as the parent id of
                        // the next node. Pid1 and node1 keep the directory node as the fixed
                        // starting point for each file.
                        x = Did;
                        Did = Did + 1;

                        long Pid1 = x;
                        Node node1 = node;

                        foreach (var file in files)
                        {
                            FileInfo fInfo = new FileInfo(file);
                            // Empty files are skipped entirely, so they never appear in
                            // inputOLMFilesList or in the tree.
                            if (fInfo.Length > 0)
                            {
                                // Only this branch appends to inputOLMFilesRootList. The
                                // single-file branch below does not, so its indexes match
                                // inputOLMFilesList only for files found through directories.
                                inputOLMFilesList.Add(file);
                                inputOLMFilesRootList.Add(root);
                                Node nodef = node1;
                                iIndex = 0;
                                // FindNode searches the existing children for the file's leading
                                // folder names. It returns 1 when at least one level matches, and
                                // in that case nodef is the deepest match and iIndex is the number
                                // of levels matched.
                                int found = FindNode(ref nodef, root, file, ref iIndex);

                                Node leafnode = nodef;

                                // Splits the file's path relative to root into folder names
                                // followed by the file name. For example, "/in/a/b/x.olm" under
                                // "/in" gives ["a","b","x.olm"].
                                string[] folder = getSubDirInfo(root, file);
                                if (folder == null)
                                {
                                    return 1;
                                }

                                // When part of the chain already exists, only the missing folders
                                // are created below the deepest match. For example, after
                                // "/in/a/b/x.olm" was added, "/in/a/c/y.olm" matches "a" (iIndex
                                // 1), and the loop runs i from 1 to 1, creating only "c".
                                if (found == 1)
                                {
                                    x = Pid1;
                                    node = nodef;

                                    // The upper bound Length - 1 leaves out the last element,
                                    // which is the file name itself.
                                    for (int i = iIndex; i < folder.Length - 1; i++)
                                    {
                                        leafnode = new Node(folder[i], folder[i], Did, x, 0, 0);
                                        if (leafnode == null)
                                        {
                                            var alert = new NSAlert()
                                            {
                                                AlertStyle = NSAlertStyle.Critical,
                                                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                                                MessageText = "Memory allocation error during dir2 Tree creation."
                                            };
                                            alert.RunModal();
                                            Log.WriteErrorLog("FileInfo1: " + root + "FileInfo2: " + file + " Memory allocation error in VC.FillDataForTab2-2 func");
                                            return 1;
                                        }
                                        leafnode.State = (int)ChekedState.CHECKED;
                                        leafnode.Parent = node;
                                        node.NodeList.Add(leafnode);
                                        // After each folder node, x and node move down to it, so
                                        // the next folder is created as its child and the id
                                        // counter advances by one.
                                        x = Did;
                                        Did = Did + 1;
                                        node = leafnode;
                                    }
                                }
                                else
                                {
                                    // When nothing matched, the whole folder chain is built from
                                    // the directory node. The loop stops at the element equal to
                                    // the file's own name, so only folder names become nodes.
                                    x = Pid1;
                                    node = node1;

                                    foreach(var folder1 in folder)
                                    {
                                       if(folder1== fInfo.Name)
                                        {
                                            break;
                                        }
                                        leafnode = new Node(folder1, folder1, Did, x, 0, 0);
                                        if (leafnode == null)
                                        {
                                            var alert = new NSAlert()
                                            {
                                                AlertStyle = NSAlertStyle.Critical,
                                                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                                                MessageText = "Memory allocation error during dir3 Tree creation."
                                            };
                                            alert.RunModal();
                                            Log.WriteErrorLog("FileInfo1: " + root + "FileInfo2: " + file + " Memory allocation error in VC.FillDataForTab2-3 func");
                                            return 1;
                                        }
                                        leafnode.State = (int)ChekedState.CHECKED;
                                        leafnode.Parent = node;
                                        node.NodeList.Add(leafnode);
                                        x = Did;
                                        Did = Did + 1;
                                        node = leafnode;
                                    }
                                }

                                // These counters are zeroed before extraction and appended to the
                                // per-file lists right after it. Each list entry therefore holds
                                // the values present after this one file was extracted.
                                iTotXMLFilesInOLM = 0;
                                iTotFoldersCountInOLM = 0;
                                // txt is used below as the path of the extracted folder:
                                // getDirTree reads it and Directory.Delete removes it. The value
                                // "stop" is used as a signal to return 3.
                                string txt = OlmFolderExtraction(file); //OLM folder extraction
                                if (txt == "stop")
                                    return 3;

                                TotXMLFilesInOLMCountList.Add(iTotXMLFilesInOLM);
                                TotFolderCountList.Add(iTotFoldersCountInOLM);

                                string strFileName = file;
                                FileInfo filenameInfo = new FileInfo(strFileName);
                                Node namenode;
                                string strFile = filenameInfo.Name;
                                // The archive's node shows only the file name but keeps the full
                                // path as its second argument. It is attached under the deepest
                                // folder node built above.
                                namenode = new Node(strFile, strFileName, Did, x, 0, 0);
                                if (namenode == null)
                                {
                                    var alert = new NSAlert()
                                    {
                                        AlertStyle = NSAlertStyle.Critical,
                                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                                        MessageText = "Memory allocation error during dir4 Tree creation."
                                    };
                                    alert.RunModal();
                                    Log.WriteErrorLog(" Memory allocation error in VC.FillDataForTab2-4 func");
                                    return 1;
                                }
                                namenode.State = (int)ChekedState.CHECKED;
                                namenode.Parent = leafnode;

                                // Fills the archive node with the extracted folder structure
                                // before adding it to the tree, so the outline only gets the
                                // finished subtree.
                                getDirTree(txt, ref Did, namenode);
                                if (leafnode == null)
                                {
                                    Log.WriteErrorLog("Null reference for " + file + " in VC.FillDataForTab2-4 func");
                                }
                                leafnode.NodeList.Add(namenode);
                                // The refresh is posted without waiting, so the outline grows file
                                // by file while the scan continues on the current thread.
                                this.BeginInvokeOnMainThread(delegate
                                {
                                    RefreshTab2();
                                });
                                // The extracted folder is deleted right after the tree is built.
                                // Tree nodes keep only names and paths relative to the temporary
                                // folder, not the folder itself.
                                System.IO.Directory.Delete(txt, true);

                            }
                        }

                        // Directory inputs end here, so the single-file handling below never sees
                        // a path ending in "_D".
                        continue;
                    }
                    FileInfo fileInfo = new FileInfo(ipItem);
                    // The extension is compared in lower case, so ".OLM" is accepted too. Any
                    // other type is skipped without an error.
                    if (fileInfo.Extension.ToLower() != ".olm")
                        continue;

                    if (fileInfo.Length <= 0)
                    {
                        continue;
                    }

                    // A single file is appended before extraction, so inputOLMFilesList.Count is
                    // its 1-based position while getDirTree builds its nodes.
                    inputOLMFilesList.Add(ipItem);

                   
                    iTotXMLFilesInOLM = 0;
                    iTotFoldersCountInOLM = 0;
                    string txtOLM = OlmFolderExtraction(ipItem); 
                    if (txtOLM == "stop")
                        return 3;
                    TotXMLFilesInOLMCountList.Add(iTotXMLFilesInOLM);
                    TotFolderCountList.Add(iTotFoldersCountInOLM);
                    
                    // A single-file node sits directly under nodeTree and keeps the whole input
                    // path as both its name and its full name.
                    Node nNode = new Node(ipItem, ipItem, Did, Pid, 0, 0);

                    if (nNode == null)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                            MessageText = "Memory allocation error during files Tree creation."
                        };
                        alert.RunModal();
                        Log.WriteErrorLog(" Memory allocation error in VC.FillDataForTab2-5 func");
                        return 1;
                    }

                    nNode.State = (int)ChekedState.CHECKED;
                    nNode.Parent = nodeTree;

                    getDirTree(txtOLM, ref Did, nNode);
                    nodeTree.NodeList.Add(nNode);
                    this.BeginInvokeOnMainThread(delegate
                    {
                        RefreshTab2();
                    });
                    System.IO.Directory.Delete(txtOLM, true);
                }

                // Reaching the end without any non-empty OLM file is reported separately (2), so
                // callers can tell "nothing found" apart from an error.
                if(inputOLMFilesList.Count == 0)
                {
                    return 2;
                }
                return(0);
            }
            catch (Exception e)
            {
                // Any exception in the scan, including file-system errors and exceptions from
                // getDirTree's callers, is logged and reported as 1. Nodes already added stay in
                // the tree.
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.FillDataforTab2-6 func");
                return 1;
            }

        }

        /// <summary>
        /// Returns the parts of file's path below root, split on '/'. Returns null after logging if
        /// file is shorter than root plus one separator, because Remove then throws.
        /// </summary>
        public string[] getSubDirInfo(string root, string file)
        {
            try
            {
                // Removing root.Length + 1 characters drops both the root and the separator after
                // it. This assumes file really starts with root.
                var path3 = file.Remove(0, root.Length + 1);

                string[] folder = path3.Split('/');

                return folder;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.getSubDirInfo func");
                return null;
            }
        }
        /// <summary>
        /// Recursively copies the directory structure under dir into Node objects attached below
        /// parentNode. Pid is a shared counter passed by reference: each subdirectory takes the
        /// next value, so ids are given in depth-first order. The caller's counter ends past the
        /// last id used. Files are not turned into nodes; only directories are.
        /// </summary>
        public void getDirTree(string dir, ref long Pid, Node parentNode)
        {
            try
            {
                // A directory without subdirectories ends the recursion here.
                string[] fList = Directory.GetDirectories(dir);
                if (fList.Length == 0)
                {
                    return;
                }

                // pidTemp keeps the counter value from before this level. Every sibling at this
                // level is created with it as its fourth constructor argument.
                long pidTemp = Pid;
                foreach (string s in fList)
                {
                    // The shared status string is set, and then a UI update is queued. The main
                    // thread shows whatever value the field holds when the queued call runs, which
                    // may be a later path.
                    Tab2StatusUpdateStr = s;
                    this.BeginInvokeOnMainThread(delegate
                    {
                        Tab2ScanInProgressStatusUpdate();
                    });

                    DirectoryInfo dir1 = new DirectoryInfo(s);
                    Pid = Pid + 1;

                    // Stores the path relative to the temporary extraction folder, with its root
                    // and the following separator removed. For example, with a 10-character temp
                    // root, "/tmp/xyz12/Inbox/Sub" becomes "Inbox/Sub".
                    string outStr1 = s.Remove(0, strTempFolderLen+1);
            
                    Node leafnode;

                    // The last two arguments are 1 and the current count of inputOLMFilesList,
                    // which is the 1-based position of the archive being scanned. GetSelectedItems
                    // reads these back as itemFlag 1 and FileIndex, using FileIndex - 1 to index
                    // that list. Nodes built in FillDataforTab2 pass 0, 0 here.
                    leafnode = new Node(dir1.Name, outStr1, Pid, pidTemp, 1, inputOLMFilesList.Count);
                    if (leafnode == null)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                            MessageText = "Memory allocation error during Tree creation."
                        };
                        alert.RunModal();
                        Log.WriteErrorLog(" Memory allocation error in VC.getDirTree func");
                        return;
                    }
                    leafnode.State = (int)ChekedState.CHECKED;
                    leafnode.Parent = parentNode;

                    // The child's own subtree is built first and the child is added to its parent
                    // afterwards, so a parent never lists a child whose subtree is still being
                    // built.
                    getDirTree(s, ref Pid, leafnode);
                    parentNode.leaf.Add(leafnode);
                }

            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.getDirTree func");
            }
        }

        /// <summary>
        /// Sets the final scan message according to Tab2StopFlag and disables the stop button, so a
        /// finished scan cannot be stopped again.
        /// </summary>
        public void Tab2UIStatusUpdatePostOLMScan()
        {
            try
            {
                if(Tab2StopFlag == 1)
                {
                    Tab2WaitMessage2.StringValue = "OLM Files scanning is aborted";
                }
                else
                {
                    Tab2WaitMessage2.StringValue = "OLM Files scanning is complete";
                }
                Tab2StopButton.Enabled = false;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2UIStatusUpdatePostOLMScan func");
            }
        }
        /// <summary>
        /// Copies Tab2StatusUpdateStr into the wait label. It is queued from getDirTree onto the
        /// main thread once per folder.
        /// </summary>
        public void Tab2ScanInProgressStatusUpdate()
        {
            try
            {
                Tab2WaitMessage.StringValue = Tab2StatusUpdateStr;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }
        /// <summary>
        /// The Tab4 status handlers below each copy a shared status string into its label, adding a
        /// fixed prefix where needed. The strings are set elsewhere before each handler is invoked.
        /// </summary>
        public void Tab4ContactsStatusUpdate()
        {
            try
            {
                String strtemp = "Contact : ";
                strtemp = strtemp + Tab4ContactStatusUpdateStr;

                Tab4StatusText3.StringValue = strtemp;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }
        public void Tab4CalendarStatusUpdate()
        {
            try
            {
                String strtemp = "Calendar : ";
                strtemp = strtemp + Tab4CalendarStatusUpdateStr;

                Tab4StatusText3.StringValue = strtemp;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }
        public void Tab4EmailStatusUpdate()
        {
            try
            {
                String strtemp = "Mail : ";
                strtemp = strtemp + Tab4EmailStatusUpdateStr;

                Tab4StatusText3.StringValue = strtemp;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }

        /// <summary>
        /// Updates three labels at once: the current folder, the folder count and the file count.
        /// All three come from their own shared strings.
        /// </summary>
        public void Tab4FolderStatusUpdate()
        {
            try
            {
                Tab4StatusText2.StringValue = Tab4FolderStatusUpdateStr;
                Tab4FolderCountStatusText.StringValue = Tab4FolderCountStatusUpdateStr;
                Tab4FileCountStatusText.StringValue = Tab4FilesCountStatusUpdateStr;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }
        public void Tab4FileStatusUpdate()
        {
            try
            {
                Tab4StatusText.StringValue = Tab4FileStatusUpdateStr;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }
        /// <summary>
        /// Reloads the outline and expands the root and its direct children one level each. The
        /// false argument keeps deeper levels collapsed.
        /// </summary>
        public void RefreshTab2()
        {
            try
            {
                Tab2OutlineView.ReloadData();
                
                Tab2OutlineView.ExpandItem(nodeTree, false);
                if (nodeTree.HasChildren)
                {
                    foreach (Node node in nodeTree.leaf)
                    {
                        Tab2OutlineView.ExpandItem(node, false);
                    }
                }
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.RefreshTab2 func");
            }

        }

        /// <summary>
        /// Walks the subtree depth-first. A node is descended into only when it has children and a
        /// parent, so a node with a null Parent is not descended into. The shown body performs no
        /// other action on the nodes it visits.
        /// </summary>
        public void ShowAllNodes(Node node)
        {
            try
            {
                if (node.HasChildren)
                {
                    if (node.Parent != null)
                    {
                        foreach (Node node1 in node.leaf)
                        {
                            ShowAllNodes(node1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.ShowAllNodes func");
            }
        }

        /// <summary>
        /// Matches the folder names in the path of folder (relative to root) against successive
        /// child levels, starting at node. The last path element is treated as the file name and
        /// never matched. On the first name with no match the loop stops. If at least one level
        /// matched, node is set to the deepest matched child and 1 is returned. Otherwise 0 is
        /// returned and node may be left null by the failed lookup.
        /// </summary>
        public int FindNode(ref Node node, string root, string folder, ref int foundLevel)
        {

            try
            {
                var path3 = folder.Remove(0, root.Length+1);

                string[] folderL = path3.Split('/');

                int ldel = folderL.Length;

                int start = 0;
                int i;
                int startnew=0;
                foundLevel = 0;
                Node prevnode = null;
                for (i = startnew; i < ldel-1; i++)
                {
                    start = 0;
                    // Lookup is by exact, case-sensitive Name among the current node's leaf
                    // children, and the first match wins if names repeat.
                    node = node.leaf.Find(n => n.Name == folderL[i]);
                    if (node == null)
                    {
                        start = 0;
                        break;
                    }
                    
                    prevnode = node;
                    foundLevel = foundLevel + 1;
                }

                if (foundLevel > 0)
                {
                    node = prevnode;
                    return 1;
                }

                return 0;
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.FindNode func");
                return 0;
            }
        }

        /// <summary>
        /// Depth-first search for the first node whose Name equals folder. The ref flag found is
        /// set to 1 on a match so that the parent loops stop and return the same node. Callers must
        /// pass found as 0, because a nonzero value would end the loop after the first child even
        /// without a match.
        /// </summary>
        public Node searchFolder(Node node, string folder, ref int found)
        {
            try
            {
                if (node == null)
                    return null;

                if (node.Name == folder)
                {
                    found = 1;
                    return node;
                }

                if (node.HasChildren)
                {
                    foreach (Node node1 in node.leaf)
                    {
                        Node node2 = searchFolder(node1, folder, ref found);
                        if (found == 1)
                        {
                            return node2;
                        }
                    }
                }

                return null;
               
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.searchFolder func");
                return null;
            }
        }

        /// <summary>
        /// Collects every checked node with itemFlag 1 into inputListFin as "FileIndex:FullName",
        /// for example "2:Inbox/Sub". Each distinct FileIndex is recorded once in
        /// SkipFileIndexList, and the matching input path in SkipFileNameList. A node with children
        /// is recorded and then its children are visited as well, so parent and child folders are
        /// listed separately.
        /// </summary>
        public void GetSelectedItems(Node node)
        {
            try
            {
                if (node.Name == "Root")
                {
                    // the root itself is never a selectable item; only its children are visited
                }
                else if (node.HasChildren)
                {
                    // Requires FileIndex to be at least 1, because FileIndex - 1 indexes
                    // inputOLMFilesList.
                    if (node.State == (int)ChekedState.CHECKED && node.itemFlag == 1)
                    {
                        if(FindIndexInSkipFileIndexList(node.FileIndex) == false)
                        {
                            SkipFileIndexList.Add(node.FileIndex);
                            SkipFileNameList.Add(inputOLMFilesList[node.FileIndex - 1]);
                        }

                        var filenamestr = node.FileIndex.ToString();
                        filenamestr += ":" + node.FullName;
                        inputListFin.Add(filenamestr);
                    }
                }
                else
                {
                    // Leaves are handled the same way as inner nodes, but the method returns here
                    // because there are no children to visit.
                    if (node.State == (int)ChekedState.CHECKED && node.itemFlag == 1)
                    {
                        if (FindIndexInSkipFileIndexList(node.FileIndex) == false)
                        {
                            SkipFileIndexList.Add(node.FileIndex);
                            SkipFileNameList.Add(inputOLMFilesList[node.FileIndex - 1]);
                        }

                        var filenamestr = node.FileIndex.ToString();
                        filenamestr += ":" + node.FullName;
                        inputListFin.Add(filenamestr);
                    }
                    return;
                }

                foreach (Node node1 in node.leaf)
                {
                    GetSelectedItems(node1);
                }
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in VC.GetSelectedItems func");
            }
        }

        /// <summary>
        /// Returns the trailing run of folder names ending in ".mbox" in the parent directory of
        /// strPath, joined with '/' and ending in '/'. For "/x/A.mbox/B.mbox/mbox" the loop takes
        /// "B.mbox", then "A.mbox", stops at "x", and returns "A.mbox/B.mbox/". If the parent's own
        /// name does not end in ".mbox", the result is "".
        /// </summary>
        public string getDestDir(string strPath)
        {
            FileInfo fi = new FileInfo(strPath);
            string dir = fi.DirectoryName;
            string res = "";

            while (true)
            {
                int lastSlash = dir.LastIndexOf('/');
                string lastDirL = dir.Substring(lastSlash + 1);
 
                if (!lastDirL.EndsWith(".mbox", StringComparison.Ordinal))
                {
                    break;
                }

                // Each match is put in front of the earlier ones, so the result keeps the top-down
                // order.
                res = lastDirL + "/" + res;

                // Removes the separator and the matched name from the end of dir, so the next pass
                // looks at the parent folder.
                dir = dir.Remove(lastSlash, lastDirL.Length + 1);
            }
            return res;
        }

        /// <summary>
        /// Hides the window's close button; ShowXButton makes it visible again. They are used to
        /// keep the window from being closed while an export runs.
        /// </summary>
        public void HideXButton()
        {
            var closeButton = View.Window.StandardWindowButton(NSWindowButton.CloseButton);
            closeButton.Hidden = true;

        }

        public void ShowXButton()
        {
            var closeButton = View.Window.StandardWindowButton(NSWindowButton.CloseButton);

            closeButton.Hidden = false;

        }

        /// <summary>
        /// Rebuilds the Tab4 table from the first iFileCountForDispaly input files. A row is added
        /// only when FindFileInSkipList accepts the file and its index lies within every per-file
        /// count and status list. Reassigning the data source and delegate before ReloadData makes
        /// the table read the new list.
        /// </summary>
        public void UpdateExportStatus()
        {
            try
            {
                Tab4DataSourceObj.Tab4TableList.Clear();
                for (int i = 0; i < iFileCountForDispaly; i++)
                {
                    if (FindFileInSkipList(inputOLMFilesList[i]) && i < inputOLMFilesList.Count &&  i < TotEmailCountList.Count && i < TotContactCountList.Count && i < TotCalendarCountList.Count && i < TotOtherCountList.Count && i < ExportedStatusList.Count)
                    
                        Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(inputOLMFilesList[i], TotEmailCountList[i].ToString(), TotContactCountList[i].ToString(), TotCalendarCountList[i].ToString(), TotOtherCountList[i].ToString(), ExportedStatusList[i]));
                    
                }
               
                this.Tab4Table.DataSource = Tab4DataSourceObj;

                this.Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);

                this.Tab4Table.ReloadData();

                // Scrolls to the last row that could be displayed, so the most recent file stays
                // in view.
                this.Tab4Table.ScrollRowToVisible(iFileCountForDispaly - 1);

                Tab4FileCount.DoubleValue = iFileCount;
                Tab4ItemCountStatusText.StringValue = Tab4CurXMLFileContactUpdateStr;
            }
            catch (Exception ex)
            {
                var reason = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + reason + " in UpdateExportStatus func");
            }
        }

        public void UpdateProgressBar()
        {
            try
            {

                // Progress grows by ProgressValue on each call, so this is meant to be invoked
                // once per finished step. The intermediate updates below set the bar to absolute
                // values instead of adding to it.
                Progress += ProgressValue;
                Tab4ProgressBar.DoubleValue = Progress;

            }
            catch (Exception ex)
            {
                var reason = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + reason + " in UpdateProgressBar func");
            }
        }
        public void UpdateIntermediateProgressBar()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = IntermediateProgress;
            }
            catch (Exception ex)
            {
                var reason = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + reason + " in UpdateIntermediateProgressBar func");
            }
        }
        public void UpdateIntermediateProgressBarLevel2()
        {
            try
            {
                // Shows the second-level progress on top of the first-level value without storing
                // the sum.
                Tab4ProgressBar.DoubleValue = IntermediateProgress + IntermediateProgressValue2;
            }
            catch (Exception ex)
            {
                var reason = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + reason + " in UpdateIntermediateProgressBar func");
            }
        }

        /// <summary>
        /// Shows strExpString in a modal alert. The text must be set before this call is queued to
        /// the main thread.
        /// </summary>
        public void OnExceptionRaisedInThread()
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                MessageText = strExpString
            };            
            alert.RunModal();

        }
        /// <summary>
        /// Restores the window controls, labels the stop button "Show Report" and fills the
        /// progress bar. It then shows an aborted or completed alert depending on StopFlag.
        /// </summary>
        public void OnExportComplete()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;

                StopButton.Title = "Show Report";
                Tab4ProgressBar.DoubleValue = 100.0;
                NSAlert objAlert;

                if (StopFlag == true)
                {
                    objAlert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Olm file conversion aborted. Please check destination folder " + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Conversion Aborted"
                    };
                }
                else 
                {
                    objAlert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Olm file conversion completed successfully. Please check destination folder " + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.StatusPartiallyAvailable),
                        MessageText = "Conversion Complete"
                    };
                }
                // The first button added returns 1000 from RunModal (the AppKit first-button
                // code), which is tested below to open the saving log.
                objAlert.AddButton("Ok");
                objAlert.AddButton("Cancel");
                var returnValue = objAlert.RunModal();

                // When strProductType is "1", a trial notice follows the result alert no matter
                // which button was pressed.
                if(strProductType == "1")
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "This will convert first 25 items in trial edition. Purchase licensed edition for converting all data.",
                        Icon = NSImage.ImageNamed(NSImageName.StatusPartiallyAvailable),
                        MessageText = "Trial version"
                    };
                    alert.RunModal();
                }
                

                if (returnValue == 1000)
                {
                    String strPath = System.Environment.GetFolderPath(
                    Environment.SpecialFolder.Desktop);
                    // The log path is built under the user's Desktop from the product directory
                    // constants.
                    strPath = strPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR + "/" + "SavingLog.txt";
                    System.Diagnostics.Process.Start(strPath);
                }

                // The destination folder is opened only for file-based exports. The listed
                // mail-server types upload to a server and have no local output to open.
                if (iExportType != (int)Constants.MailServerType.IMAP && iExportType != (int)Constants.MailServerType.GSUITE && iExportType != (int)Constants.MailServerType.OUTLOOK && iExportType != (int)Constants.MailServerType.YANDEX && iExportType != (int)Constants.MailServerType.OFFICE365 && iExportType != (int)Constants.MailServerType.HOTMAIL && iExportType != (int)Constants.MailServerType.EXCHANGE)
                {
                    System.Diagnostics.Process.Start(strDestFilePathForDisplay);
                }
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in OnExportComplete func");
            }
        }

        /// <summary>
        /// Same completion steps as OnExportComplete, but always with the error alert. For
        /// file-based exports it opens both the display path and strDestFilePathTab3.
        /// </summary>
        public void OnExportCompleteInCaseOfError()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;

                StopButton.Title = "Show Report";
                Tab4ProgressBar.DoubleValue = 100.0;
                
                var objAlert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Olm file conversion is not complete due to some error. Please check destination folder " + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Aborted"
                    };
              
                objAlert.AddButton("Ok");
                objAlert.AddButton("Cancel");
                var returnValue = objAlert.RunModal();

                if (strProductType == "1")
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "This will convert first 25 items in trial edition. Purchase licensed edition for converting all data.",
                        Icon = NSImage.ImageNamed(NSImageName.StatusPartiallyAvailable),
                        MessageText = "Trial version"
                    };
                    alert.RunModal();
                }

                if (returnValue == 1000)
                {
                    String strPath = System.Environment.GetFolderPath(
                    Environment.SpecialFolder.Desktop);
                    strPath = strPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR + "/" + "SavingLog.txt";
                    System.Diagnostics.Process.Start(strPath);
                }
                if (iExportType != (int)Constants.MailServerType.IMAP && iExportType != (int)Constants.MailServerType.GSUITE && iExportType != (int)Constants.MailServerType.OUTLOOK && iExportType != (int)Constants.MailServerType.YANDEX && iExportType != (int)Constants.MailServerType.OFFICE365 && iExportType != (int)Constants.MailServerType.HOTMAIL && iExportType != (int)Constants.MailServerType.EXCHANGE)
                {
                    System.Diagnostics.Process.Start(strDestFilePathForDisplay);

                    // The path is wrapped in double quotes and any embedded quote is escaped with
                    // a backslash, so a"b becomes "a\"b". A null path becomes "".
                    System.Diagnostics.Process.Start("open", "\"" + (strDestFilePathTab3 ?? "").Replace("\"", "\\\"") + "\"");
                }
            }
            catch (Exception e)
            {
                var reason = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + reason + " in OnExportCompleteInCaseOfError func");
            }
        }

        /// <summary>
        /// Maps the popup's selected title to iExportType. Both the msgType and MailServerType
        /// constants are stored in this one int. A title that matches no case leaves iExportType
        /// unchanged, and matching is exact and case-sensitive.
        /// </summary>
        public void GetSelectedExportType()
        {
            var selectedTitle = PopupExportType.SelectedItem.Title;

            switch(selectedTitle)
            {
                case "PST": iExportType = (int)Constants.msgType.PST; break;
                case "MSG": iExportType = (int)Constants.msgType.MSG; break;
                case "EML": iExportType = (int)Constants.msgType.EML; break;
                case "EMLX": iExportType = (int)Constants.msgType.EMLX; break;
                case "MBOX": iExportType = (int)Constants.msgType.MBOX; break;
                case "HTML":iExportType= (int)Constants.msgType.HTML; break;
                case "MHT": iExportType = (int)Constants.msgType.MHTML; break;
                case "CSV": iExportType = (int)Constants.msgType.CSV; break;
                case "vCard": iExportType = (int)Constants.msgType.VCARD; break;
                case "ICS": iExportType = (int)Constants.msgType.ICALENDER; break;
                case "Gmail": iExportType = (int)Constants.MailServerType.GSUITE; break;
                case "Outlook": iExportType = (int)Constants.MailServerType.OUTLOOK; break;
                case "Yahoo": iExportType = (int)Constants.MailServerType.YANDEX; break;
                case "PDF": iExportType = (int)Constants.msgType.PDF; break;
                case "Thunderbird": iExportType = (int)Constants.MailServerType.THUNDERBIRD; break;
                case "Office365": iExportType = (int)Constants.MailServerType.OFFICE365; break;
                case "IMAP": iExportType = (int)Constants.MailServerType.IMAP; break;
                case "DOC": iExportType = (int)Constants.msgType.DOC; break;
                case "TXT": iExportType = (int)Constants.msgType.TXT; break;
                case "Hotmail": iExportType = (int)Constants.MailServerType.HOTMAIL; break;
                case "Exchange Server": iExportType = (int)Constants.MailServerType.EXCHANGE; break;
            }
        }

        /// <summary>
        /// Converts an export type back to the popup title used by GetSelectedExportType, so the
        /// two round-trip for every listed value. Unknown values return a single space. Because
        /// duplicate case labels do not compile, the msgType and MailServerType values used here
        /// must all be distinct.
        /// </summary>
        public string GetExportTypeString(int ExportType)
        {
            string strExportType = " ";
            switch (ExportType)
            {
                case (int)Constants.msgType.PST: strExportType = "PST"; break;
                case (int)Constants.msgType.MSG: strExportType = "MSG"; break;
                case (int)Constants.msgType.EML: strExportType = "EML"; break;
                case (int)Constants.msgType.EMLX: strExportType = "EMLX"; break;
                case (int)Constants.msgType.MBOX: strExportType = "MBOX"; break;
                case (int)Constants.msgType.HTML: strExportType = "HTML"; break;
                case (int)Constants.msgType.MHTML: strExportType = "MHT"; break;
                case (int)Constants.msgType.CSV: strExportType = "CSV"; break;
                case (int)Constants.msgType.VCARD: strExportType = "vCard"; break;
                case (int)Constants.msgType.ICALENDER: strExportType = "ICS"; break;
                case (int)Constants.MailServerType.GSUITE: strExportType = "Gmail"; break;
                case (int)Constants.MailServerType.OUTLOOK: strExportType = "Outlook"; break;
                case (int)Constants.MailServerType.YANDEX: strExportType = "Yahoo"; break;
                case (int)Constants.msgType.PDF: strExportType = "PDF"; break;
                case (int)Constants.MailServerType.THUNDERBIRD: strExportType = "Thunderbird"; break;
                case (int)Constants.MailServerType.OFFICE365: strExportType = "Office365"; break;
                case (int)Constants.MailServerType.IMAP: strExportType = "IMAP"; break;
                case (int)Constants.msgType.DOC: strExportType = "DOC"; break;
                case (int)Constants.msgType.TXT: strExportType = "TXT"; break;
                case (int)Constants.MailServerType.HOTMAIL: strExportType = "Hotmail"; break;
                case (int)Constants.MailServerType.EXCHANGE: strExportType = "Exchange Server"; break;
                default: break;
            }
            return strExportType;
        }
        /// <summary>
        /// Shows and animates the Tab2 busy indicator. Tab2StopBusyCursor stops the animation but
        /// does not hide it.
        /// </summary>
        public void Tab2ShowBusyCursor()
        {
            Tab2WaitCursor.Hidden = false;
            Tab2WaitCursor.StartAnimation(this);
        }

        public void Tab2StopBusyCursor()
        {
            Tab2WaitCursor.StopAnimation(this);
        }

        /// <summary>
        /// Shows and animates the first progress bar; HideFirstProgressBar stops it and hides it
        /// again.
        /// </summary>
        public void ShowFirstProgressBar()
        {
            FirstProgressBar.Hidden = false;
            FirstProgressBar.StartAnimation(this);
        }

        public void HideFirstProgressBar()
        {
            FirstProgressBar.StopAnimation(this);
            FirstProgressBar.Hidden = true;
        }

        /// <summary>
        /// Resets the export counters and per-file result lists before a new export run.
        /// inputOLMFilesList and the scan lists are kept, so the export still refers to the files
        /// found by the scan.
        /// </summary>
        public void ThreadInitializaion()
        {
            iFileCount = 0;
            iFileCountForDispaly = 0;

            TotFilesCountList.Clear();
            TotEmailCountList.Clear();
            TotContactCountList.Clear();
            TotCalendarCountList.Clear();
            TotOtherCountList.Clear();
            TotExportedCountList.Clear();
            ExportedStatusList.Clear();

            iTotalMailCount = 0;
            iExportedMailCount = 0;
            iTotExportedItemCount = 0;
        }

        /// <summary>
        /// Shows a warning naming the rejected IMAPPort value.
        /// </summary>
        public void PortError()
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                InformativeText = "Invalid port number- " + IMAPPort,
                MessageText = "Error"
            };
            alert.RunModal();
        }
    }
}
