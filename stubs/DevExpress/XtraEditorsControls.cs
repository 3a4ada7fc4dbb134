// Plain stand-in of the DevExpress UI library (DevExpress.XtraEditors.Controls): the item of an
// image combo box, a description with a value and an index into the editor's SmallImages.
namespace DevExpress.XtraEditors.Controls
{
	public class ImageComboBoxItem
	{
		public ImageComboBoxItem(string description) : this(description, null, -1)
		{
		}

		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Description { get; set; }
		public object Value { get; set; }
		public int ImageIndex { get; set; }

		public override string ToString()
		{
			return Description;
		}
	}
}
