/*
 * Builds tab-separated text from a DevExpress TreeList and puts it on the clipboard as Unicode
 * text, either for the whole tree or for one node and its descendants. Both entry points first
 * collect the visible columns and write a header row of their captions. They then walk the nodes
 * depth first, starting each node on a new line, so the text ends without a newline. When no
 * column is visible, the clipboard is set to an empty string.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace TorraVia.Utils
{
    public static class GridUtils
    {
        /// <summary>
        /// Placed between cells but not before the first, so each row has one tab fewer than it has
        /// columns.
        /// </summary>
        private const string separator = "\t";

        public static void CopyGridToClipboard(TreeList grid)
        {
            StringBuilder str = new StringBuilder();

            List<int> visibleColumnIndices = GetVisibleColumnIndices(grid);

            if (visibleColumnIndices.Count > 0)
            {
                CopyHeadersToStringBuilder(grid, str, visibleColumnIndices);

                // Only root nodes are listed here; passing true makes each root bring in its whole
                // subtree.
                foreach (TreeListNode node in grid.Nodes)
                {
                    CopyRecursiveNodeToStringBuilder(grid, node, str, visibleColumnIndices, true);
                }
            }

            Clipboard.SetData(DataFormats.UnicodeText, str.ToString());
        }

        public static void CopyNodeToClipboard(TreeList grid, TreeListNode node)
        {
            StringBuilder str = new StringBuilder();

            List<int> visibleColumnIndices = GetVisibleColumnIndices(grid);

            if (visibleColumnIndices.Count > 0)
            {
                CopyHeadersToStringBuilder(grid, str, visibleColumnIndices);

                // A null node still yields the header row.
                if (node != null)
                {
                    CopyRecursiveNodeToStringBuilder(grid, node, str, visibleColumnIndices, true);
                }
            }

            Clipboard.SetData(DataFormats.UnicodeText, str.ToString());
        }

        private static List<int> GetVisibleColumnIndices(TreeList grid)
        {
            List<int> visibleColumnIndices = new List<int>();
            for (int i = 0; i < grid.Columns.Count; ++i)
            {
                // Hidden columns have a negative VisibleIndex. The kept indices are positions in
                // grid.Columns in collection order, not display order.
                if (grid.Columns[i].VisibleIndex >= 0)
                {
                    visibleColumnIndices.Add(i);
                }
            }
            return visibleColumnIndices;
        }

        private static void CopyHeadersToStringBuilder(TreeList grid, StringBuilder str, List<int> visibleColumnIndices)
        {
            for (int columnIndex = 0; columnIndex < visibleColumnIndices.Count; columnIndex++)
            {
                if (columnIndex > 0)
                {
                    str.Append(separator);
                }

                str.Append(grid.Columns[visibleColumnIndices[columnIndex]].Caption);
            }
        }

        private static void CopyRecursiveNodeToStringBuilder(
            TreeList grid,
            TreeListNode node,
            StringBuilder str,
            List<int> visibleColumnIndices,
            bool isRecursive)
        {
            // The newline comes before each row and so ends the previous one.
            str.Append(Environment.NewLine);
            for (int columnIndex = 0; columnIndex < visibleColumnIndices.Count; columnIndex++)
            {
                if (columnIndex > 0)
                {
                    str.Append(separator);
                }

                // Cells use the display text, so formatted values are copied rather than raw data.
                str.Append(node.GetDisplayText(grid.Columns[visibleColumnIndices[columnIndex]]));
            }

            if (isRecursive)
            {
                // Children follow in node.Nodes order with no indentation, so depth is not visible
                // in the text.
                foreach (TreeListNode childNode in node.Nodes)
                {
                    CopyRecursiveNodeToStringBuilder(grid, childNode, str, visibleColumnIndices, isRecursive);
                }
            }
        }
    }
}
