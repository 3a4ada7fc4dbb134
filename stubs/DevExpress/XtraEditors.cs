// Plain stand-in of the DevExpress UI library (DevExpress.XtraEditors): editors built on the
// Windows Forms controls. List items are painted owner-draw and then handed to DrawItem for extra
// painting; the image combo box loads its items through OnLoaded once its handle is created; the
// track bar keeps its value within its range.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
	public class PanelControl : Panel
	{
	}

	public class LabelControl : Label
	{
	}

	public class TextEdit : TextBox
	{
	}

	public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

	public class ListBoxDrawItemEventArgs : EventArgs
	{
		public ListBoxDrawItemEventArgs(int index, Graphics graphics, Rectangle bounds)
		{
			Index = index;
			Graphics = graphics;
			Bounds = bounds;
		}

		public int Index { get; }
		public Graphics Graphics { get; }
		public Rectangle Bounds { get; }
	}

	internal static class ItemPainter
	{
		// Paints background and text of one item; false when there is no item to paint.
		public static bool Paint(DrawItemEventArgs e, ListControl list, object item)
		{
			e.DrawBackground();
			if (e.Index < 0)
				return false;
			TextRenderer.DrawText(e.Graphics, list.GetItemText(item), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
			return true;
		}
	}

	public class ComboBoxEditProperties
	{
		public event ListBoxDrawItemEventHandler DrawItem;

		internal void RaiseDrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
			DrawItem?.Invoke(sender, e);
		}
	}

	public class ComboBoxEdit : ComboBox
	{
		public ComboBoxEdit()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		public ComboBoxEditProperties Properties { get; } = new ComboBoxEditProperties();

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (ItemPainter.Paint(e, this, e.Index < 0 ? null : Items[e.Index]))
				Properties.RaiseDrawItem(this, new ListBoxDrawItemEventArgs(e.Index, e.Graphics, e.Bounds));
		}
	}

	public class ImageListBoxControl : ListBox
	{
		public ImageListBoxControl()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		public new event ListBoxDrawItemEventHandler DrawItem;

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (ItemPainter.Paint(e, this, e.Index < 0 ? null : Items[e.Index]))
				DrawItem?.Invoke(this, new ListBoxDrawItemEventArgs(e.Index, e.Graphics, e.Bounds));
		}
	}

	public class ImageComboBoxItemCollection
	{
		private readonly ComboBox owner;

		internal ImageComboBoxItemCollection(ComboBox owner)
		{
			this.owner = owner;
		}

		public int Count => owner.Items.Count;

		public ImageComboBoxItem this[int index] => (ImageComboBoxItem)owner.Items[index];

		public int Add(ImageComboBoxItem item)
		{
			return owner.Items.Add(item);
		}

		public void Clear()
		{
			owner.Items.Clear();
		}
	}

	public class ImageComboBoxProperties
	{
		internal ImageComboBoxProperties(ComboBox owner)
		{
			Items = new ImageComboBoxItemCollection(owner);
		}

		public ImageComboBoxItemCollection Items { get; }
		public ImageList SmallImages { get; set; }
	}

	public class ImageComboBoxEdit : ComboBox
	{
		private bool loaded;

		public ImageComboBoxEdit()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
			Properties = new ImageComboBoxProperties(this);
		}

		public ImageComboBoxProperties Properties { get; }

		// An index outside the list (e.g. 0 while the list is still empty) selects nothing.
		public override int SelectedIndex
		{
			get { return base.SelectedIndex; }
			set { base.SelectedIndex = value >= 0 && value < Items.Count ? value : -1; }
		}

		// Called once when the control is created; the editors fill their items here.
		protected virtual void OnLoaded()
		{
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!loaded)
			{
				loaded = true;
				OnLoaded();
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0 || e.Index >= Items.Count)
				return;
			ImageComboBoxItem item = (ImageComboBoxItem)Items[e.Index];
			int x = e.Bounds.X;
			ImageList images = Properties.SmallImages;
			if (images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count)
			{
				e.Graphics.DrawImage(images.Images[item.ImageIndex], x, e.Bounds.Y + (e.Bounds.Height - images.ImageSize.Height) / 2, images.ImageSize.Width, images.ImageSize.Height);
				x += images.ImageSize.Width + 2;
			}
			TextRenderer.DrawText(e.Graphics, item.Description, e.Font, new Rectangle(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height), e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
		}
	}

	public class TrackBarProperties : ISupportInitialize
	{
		private readonly TrackBar owner;

		internal TrackBarProperties(TrackBar owner)
		{
			this.owner = owner;
		}

		public int Minimum { get { return owner.Minimum; } set { owner.Minimum = value; } }
		public int Maximum { get { return owner.Maximum; } set { owner.Maximum = value; } }
		public int LargeChange { get { return owner.LargeChange; } set { owner.LargeChange = value; } }
		public int TickFrequency { get { return owner.TickFrequency; } set { owner.TickFrequency = value; } }
		public bool AutoSize { get { return owner.AutoSize; } set { owner.AutoSize = value; } }

		// Kept here only: a Windows Forms TrackBar refuses a transparent BackColor.
		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}

	public class TrackBarControl : TrackBar
	{
		public TrackBarControl()
		{
			Properties = new TrackBarProperties(this);
		}

		public TrackBarProperties Properties { get; }

		// Out-of-range values are clamped into [Minimum, Maximum].
		public new int Value
		{
			get { return base.Value; }
			set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
		}

		// null stands for no value: the track bar goes to its minimum.
		public object EditValue
		{
			get { return Value; }
			set { Value = value == null ? Minimum : Convert.ToInt32(value); }
		}
	}
}
