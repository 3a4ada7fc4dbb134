/*
 * Combo box whose dropdown list draws a thin gray line above each item whose index appears in
 * SeparatorIndecies, so callers can split the items into groups by adding indices.
 */
using System;
using System.Collections;
using System.Drawing;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;

namespace TorraVia.Controls
{
    public class DropDownSeparators : ComboBoxEdit
    {
        /// <summary>
        /// Each entry is unboxed with an int cast while an item is drawn, so every entry must be a
        /// boxed int.
        /// </summary>
        public System.Collections.ArrayList SeparatorIndecies;

        public DropDownSeparators()
        {
            SeparatorIndecies = new System.Collections.ArrayList();
            this.Properties.DrawItem += new ListBoxDrawItemEventHandler(Properties_DrawItem);
        }

        private void Properties_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            for (int i = 0; i <= (this.SeparatorIndecies.Count - 1); i++)
            {
                if (e.Index == (int)this.SeparatorIndecies[i])
                {
                    //Draw the separator on the next efforts.
                    e.Graphics.DrawLine(Pens.Gray, e.Bounds.X, e.Bounds.Y - 1, e.Bounds.X + e.Bounds.Width, e.Bounds.Y - 1);
                }
            }
        }

    }
}
