using System;
using System.Collections.Generic;
using Foundation;

namespace MacMBoxExport
{
	public enum ChekedState
	{
		UNCHECKED = 0,
		MIXED = 1,
		CHECKED = 2
	}

	// One folder of the OLM tree in Tab2: its name, its path inside the archive and its check state.
	public class Node : NSObject
	{
		public Node(string strName, string strFullName, long lId, long lParentId, int iItemFlag, int iFileIndex)
		{
			Name = strName;
			FullName = strFullName;
			itemFlag = iItemFlag;
			FileIndex = iFileIndex;
			State = (int)ChekedState.CHECKED;
		}

		public string Name { get; set; }
		public string FullName { get; set; }
		public Node Parent { get; set; }
		public int State { get; set; }
		public int itemFlag { get; set; }
		public int FileIndex { get; set; }
		public List<Node> NodeList { get; } = new List<Node>();
		public List<Node> leaf => NodeList;
		public bool HasChildren => NodeList.Count > 0;
	}
}
