// Plain stand-in of the DevExpress UI library (DevExpress.XtraTreeList): a tree grid holding
// columns (caption, visible index) and nodes with one value per column, read as display text.
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
	public class TreeListColumn
	{
		public string FieldName { get; set; }
		public string Caption { get; set; }
		// A negative index marks a hidden column.
		public int VisibleIndex { get; set; }
	}

	public class TreeListColumnCollection : List<TreeListColumn>
	{
		// The column with this field name, or null.
		public TreeListColumn this[string fieldName] => Find(c => c.FieldName == fieldName);
	}

	public class TreeList : Control
	{
		public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
		public TreeListNodes Nodes { get; } = new TreeListNodes();
	}
}

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNodes : List<TreeListNode>
	{
	}

	public class TreeListNode
	{
		private readonly Dictionary<TreeListColumn, object> values = new Dictionary<TreeListColumn, object>();

		public TreeListNodes Nodes { get; } = new TreeListNodes();

		public void SetValue(TreeListColumn column, object value)
		{
			values[column] = value;
		}

		// The value's text, or "" for an unknown column or a missing value.
		public string GetDisplayText(TreeListColumn column)
		{
			object value;
			return column != null && values.TryGetValue(column, out value) && value != null ? value.ToString() : "";
		}
	}
}
