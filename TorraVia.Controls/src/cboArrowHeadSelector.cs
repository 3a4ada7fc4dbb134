using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using TorraVia.DataStructures.GraphicsObjects;

namespace TorraVia.Controls
{
    /// <summary>
    /// ImageComboBox that allows the user to select between different arrow tips
    /// for connections, etc.
    /// </summary>
    public class cboArrowHeadSelector : DevExpress.XtraEditors.ImageComboBoxEdit
    {
        /// <summary>
        /// Internal image list for storing the styles images.
        /// </summary>
        private System.Windows.Forms.ImageList ImageListIcons;
        

        /// <summary>
        /// Property for the arrow style
        /// </summary>
        public GraphicsObjectData.ArrowEndStyles ArrowStyle
        {
            get
            {
                // Walks every enum value and returns the first whose mapped index equals the
                // selection, so styles that share an index resolve to whichever comes first in
                // enum order.
                foreach (GraphicsObjectData.ArrowEndStyles iArrowStyle in Enum.GetValues(typeof(GraphicsObjectData.ArrowEndStyles)))
                {
                    if (ArrowTypeToItemIndex(iArrowStyle) == this.SelectedIndex)
                    {
                        return iArrowStyle;
                    }
                }

                // Reached when the selection matches no mapped index, for example -1 with nothing
                // selected.
                return GraphicsObjectData.ArrowEndStyles.None;
            }
            set
            {
                // Styles other than None and Arrow map to 0, so setting them selects the first
                // item.
                this.SelectedIndex = ArrowTypeToItemIndex(value);
            }
        }
        private bool l_isShowEmpty = false;
        public bool isShowEmpty
        {
            get
            {
                return l_isShowEmpty;
            }
            set
            {
                // Update is suspended so the list is rebuilt without repainting after each add.
                this.BeginUpdate();
                this.Properties.Items.Clear();
                // Only the blank item is conditional; the two image items are always added after
                // it, shifting their positions by one.
                if (value)
                this.Properties.Items.Add(new ImageComboBoxItem(""));
                this.Properties.Items.Add(new ImageComboBoxItem("", 0, 0));
                this.Properties.Items.Add(new ImageComboBoxItem("", 1, 1));
                this.EndUpdate();
                // The backing field is set after rebuilding, so the getter reports the new value
                // only once the items are in place.
                l_isShowEmpty = value;
            }
        }
        /// <summary>
        /// String constant for the path to where the images are stored.
        /// </summary>
        private const string IMAGE_PATH = "TorraVia.Controls.Images.";

        /// <summary>
        /// Maps the arrow style to the appropriate item index
        /// </summary>
        /// <param name="aArrowStyle">The arrow style value if supplied</param>
        /// <returns></returns>
        private int ArrowTypeToItemIndex(GraphicsObjectData.ArrowEndStyles aArrowStyle)
        {
            // While the blank item is shown first, the two image items start at 1.
            int first = l_isShowEmpty ? 1 : 0;
            if (aArrowStyle == GraphicsObjectData.ArrowEndStyles.None)
            {
                return first;
            }
            else if (aArrowStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
            {
                return first + 1;
            }
            else
            {
                return first;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public cboArrowHeadSelector()
        {
            // Clear out the item collection.
            this.Properties.Items.Clear();

            // Create the image list and set it as our image list.
            this.CreateImageList();
            // The image list must exist before it is assigned, because item image indexes 0 and 1
            // refer into it.
            this.Properties.SmallImages = this.ImageListIcons;
            // This runs before OnLoaded adds the items, so the list is still empty at this point.
            this.SelectedIndex = 0;
        }

        /// <summary>
        /// OnLoad event handler
        /// </summary>
        protected override void OnLoaded()
        {
            // Clear out the item collection.
            this.Properties.Items.Clear();

            //Clear out the items here so we don't double add on reload.
            if (l_isShowEmpty)
            this.Properties.Items.Add(new ImageComboBoxItem(""));
            this.Properties.Items.Add(new ImageComboBoxItem("", 0, 0));
            // Item order must match ArrowTypeToItemIndex and the image order in CreateImageList:
            // arrowc first, arrownoc second.
            this.Properties.Items.Add(new ImageComboBoxItem("", 1, 1));

            // The items are added before the base call so they exist when the loaded logic runs.
            base.OnLoaded();
        }

        /// <summary>
        /// Creates the image list for all possible combobox items
        /// </summary>
        private void CreateImageList()
        {
            this.ImageListIcons = new System.Windows.Forms.ImageList();
            this.ImageListIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.ImageListIcons.TransparentColor = System.Drawing.Color.White;

            // Throws if the embedded resource name does not match, since a null stream cannot make
            // a bitmap.
            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(cboArrowHeadSelector.IMAGE_PATH + "arrowc.png")
                )
            );
            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(cboArrowHeadSelector.IMAGE_PATH + "arrownoc.png")
                )
            );
        }
    }
}
