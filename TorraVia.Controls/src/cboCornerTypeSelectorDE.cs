using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using TorraVia.DataStructures.Corners;
namespace TorraVia.Controls
{
    /// <summary>
    /// ImageComboBox that allows the user to select from the available CornerStyle types
    /// </summary>
    public class cboCornerTypeSelectorDE : DevExpress.XtraEditors.ImageComboBoxEdit
    {
        /// <summary>
        /// String constant for the path to where the images are stored.
        /// </summary>
        private const string IMAGE_PATH = "TorraVia.Controls.Images.";

        /// <summary>
        /// Internal image list for storing the user icons.
        /// </summary>
        private System.Windows.Forms.ImageList ImageListIcons;

        /// <summary>
        /// Property for the corner objects current CornerType.
        /// </summary>
        public CornerData.CornerType CornerType
        {
            get
            {
                // Returns the first enum value whose mapped index equals the selection; unmapped
                // values share index 0 with Normal but come after it only if Normal is declared
                // first.
                foreach (CornerData.CornerType iCornerType in Enum.GetValues(typeof(CornerData.CornerType)))
                {
                    if (CornerTypeToItemIndex(iCornerType) == this.SelectedIndex)
                    {
                        return iCornerType;
                    }
                }

                // Fallback when the selection matches no mapped index, such as -1 when nothing is
                // selected.
                return CornerData.CornerType.Normal;
            }
            set
            {
                // Any type not listed in CornerTypeToItemIndex selects the Normal item.
                this.SelectedIndex = CornerTypeToItemIndex(value);
            }
        }

        /// <summary>
        /// Maps the CornerStyle value to the editors selected index
        /// </summary>
        /// <param name="aCornerStyle">CornerStyle value to map</param>
        /// <returns>Item Index Val</returns>
        private int CornerTypeToItemIndex(CornerData.CornerType aCornerType)
        {
            // These indexes must stay in step with the item order in OnLoaded and the image order
            // in CreateImageList.
            if (aCornerType == CornerData.CornerType.Normal)
            {
                return 0;
            }
            else if (aCornerType == CornerData.CornerType.Chamfered)
            {
                return 1;
            }
            else if (aCornerType == CornerData.CornerType.Radiused)
            {
                return 2;
            }
            else if (aCornerType == CornerData.CornerType.CutOff)
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }//CornerTypeToItemIndex

        /// <summary>
        /// Default constructor for the corner type control.
        /// </summary>
        public cboCornerTypeSelectorDE()
        {
            // Clear out the item collection.
            this.Properties.Items.Clear();

            // Create the image list and set it as our image list.
            this.CreateImageList();
            this.Properties.SmallImages = this.ImageListIcons;
            // Set while the item list is still empty; the real items only arrive in OnLoaded.
            this.SelectedIndex = 0;
        }//constructor

        /// <summary>
        /// Overridded OnLoad.
        /// </summary>
        protected override void OnLoaded()
        {
            // Clear out the item collection.
            this.Properties.Items.Clear();

            // The list is cleared first so a repeated load does not duplicate items.
            this.Properties.Items.Add(new ImageComboBoxItem("Normal", 0, 0));
            this.Properties.Items.Add(new ImageComboBoxItem("Chamfered", 1, 1));
            this.Properties.Items.Add(new ImageComboBoxItem("Radiused", 2, 2));
            this.Properties.Items.Add(new ImageComboBoxItem("CutOff", 3, 3));
            // The items are added before the base call so they exist when the loaded logic runs.
            base.OnLoaded();
        }//OnLoaded

        /// Creates the image list for all possible combobox items
        private void CreateImageList()
        {
            // The images are added in index order 0 to 3 and must match the item image indexes.
            this.ImageListIcons = new System.Windows.Forms.ImageList();
            this.ImageListIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.ImageListIcons.TransparentColor = System.Drawing.Color.White;

            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "normal.PNG")
                )
            );
            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "chamfered.PNG")
                )
            );
            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "radiused.PNG")
                )
            );
            this.ImageListIcons.Images.Add(
                new System.Drawing.Bitmap(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "cutoff.PNG")
                )
            );
        }//CreateImageList
    }//cboCornerTypeSelectorDE class
}//namepspace
