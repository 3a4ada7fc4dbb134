using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace TorraVia.Controls
{
    /// <summary>
    /// txtUnitPadlock extends UnitTextBox by 
    /// using a lockable padlock on an extended panel container. It has a locked/unlocked 
    /// status. If locked, textbox becomes readonly.
    /// </summary>
    public class txtUnitPadlock : System.Windows.Forms.Panel
    {
        #region Editor controls

        /// <summary>
        /// Docked Left inside the panel; with txtInput docked Fill it takes the first 20 px.
        /// </summary>
        private System.Windows.Forms.Label lblPadlock;
        private UnitTextBox txtInput;
        private System.Windows.Forms.ToolTip aToolTip;

        /// <summary>
        /// The sender passed to handlers is this container, not the inner text box.
        /// </summary>
        public delegate void ValueChanged(object sender);

        public event ValueChanged onValueChanged;

        public delegate void KeyPressTextBox(object sender, System.Windows.Forms.KeyPressEventArgs e);

        public event KeyPressTextBox onKeyPressTextBox;

        /// <summary>
        /// Reads and writes the inner text box, so the panel's own Text is never used.
        /// </summary>
        public override string Text
        {
            get
            {
                return this.txtInput.Text;
            }
            set
            {
                txtInput.Text = value;
            }
        }

        public int SelectionStart
        {
            get { return txtInput.SelectionStart; }

            set { txtInput.SelectionStart = value; }
        }

        /// <summary>Holds whether the padlock is locked or not.</summary>
        private bool l_isLocked = false;

        /// <summary>Holds whether the padlock is showing or not.</summary>
        private bool l_ShowPadlock = true;

        /// <summary>Holds whether the padlock is enabled (can be clicked) or not.</summary>
        private bool l_EnablePadlock = true;

        /// <summary>Holds whether the padlock can lock the textbox.</summary>
        private bool l_PadlockLocksInput = true;

        //These images hold the png files for the padlock.
        private Image imgOpen;
        /// <summary>
        /// Both images are loaded once per instance from embedded resources and reused on every
        /// lock toggle.
        /// </summary>
        private Image imgClosed;

        //This path is used to locate the image of the padlock.
        private const string IMAGE_PATH = "TorraVia.Controls.Images.";

        /// <summary>
        /// Gets or sets whether the padlock is locked or not
        /// </summary>
        [DefaultValue(false), Description("True if the padlock is locked")]
        public bool isLocked
        {
            get
            {
                return this.l_isLocked;
            }
            set
            {
                this.l_isLocked = value;

                // With the padlock hidden the image is cleared but the lock state and read-only
                // effect below still apply.
                if (this.l_ShowPadlock)
                {
                    if (this.l_isLocked)
                    {
                        this.lblPadlock.Image = imgClosed;
                    }
                    else
                    {
                        this.lblPadlock.Image = imgOpen;
                    }
                }
                else
                {
                    this.lblPadlock.Image = null;
                }

                // ReadOnly follows the lock only when PadlockLocksInput is set; otherwise the
                // input stays editable even while locked.
                if (this.l_PadlockLocksInput)
                {
                    this.txtInput.ReadOnly = this.l_isLocked;
                }
                else
                {
                    this.txtInput.ReadOnly = false;
                }

                //Make sure the image updates properly
                this.lblPadlock.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets whether the padlock is visible or not
        /// </summary>
        [DefaultValue(true), Description("True if the padlock is visible")]
        public bool ShowPadlock
        {
            get
            {
                return this.l_ShowPadlock;
            }
            set
            {
                // Changing visibility does not touch ReadOnly, so a locked input stays read-only
                // after the padlock is hidden.
                this.l_ShowPadlock = value;

                if (this.l_ShowPadlock)
                {
                    if (this.l_isLocked)
                    {
                        this.lblPadlock.Image = imgClosed;
                    }
                    else
                    {
                        this.lblPadlock.Image = imgOpen;
                    }
                }
                else
                {
                    this.lblPadlock.Image = null;
                }
                //Make sure the image updates properly
                this.lblPadlock.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets whether the padlock is enabled or not
        /// </summary>
        [DefaultValue(true), Description("True if the padlock is enabled")]
        public bool EnablePadlock
        {
            get
            {
                return this.l_EnablePadlock;
            }
            set
            {
                // Disabling the label greys it, and lblPadlock_Click also checks this flag, so
                // clicks stop toggling.
                this.l_EnablePadlock = value;
                this.lblPadlock.Enabled = this.l_EnablePadlock;

                this.lblPadlock.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets whether the padlock locks the input or not (makes it readonly or not)
        /// </summary>
        [DefaultValue(true), Description("True if the padlock locks the input (i.e. makes it read only)")]
        public bool PadlockLocksInput
        {
            get
            {
                return this.l_PadlockLocksInput;
            }
            set
            {
                this.l_PadlockLocksInput = value;
                // ReadOnly is only refreshed when the padlock is enabled, visible and locked; in
                // other cases the new setting takes effect at the next isLocked assignment.
                if (this.l_EnablePadlock && this.l_ShowPadlock && this.l_isLocked)
                {
                    this.txtInput.ReadOnly = this.l_PadlockLocksInput;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the text box allows fractions or not
        /// </summary>
        [DefaultValue(false), Description("Set to true if you would like to allow fractions")]
        public bool AllowFractions
        {
            get
            {
                return this.txtInput.AllowFractions;
            }
            set
            {
                this.txtInput.AllowFractions = value;
            }

        }

        /// <summary>
        /// Gets or sets whether the text box shows zero as a logical value or shows it as an empty string
        /// </summary>
        [DefaultValue(false), Description("True if the zero value is shown as '0'.")] 
        public bool ShowZero
        {
            get
            {
                return this.txtInput.ShowZero;
            }
            set
            {
                this.txtInput.ShowZero = value;
            }
        }

        /// <summary>
        /// Gets or sets number of decimal places displayed.
        /// </summary>
        [DefaultValue(3), Description("Number of decimal places displayed.")]
        public int DecimalPlaces
        {
            get
            {
                return this.txtInput.DecimalPlaces;
            }
            set
            {
                this.txtInput.DecimalPlaces = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurement that is attached to the text box. This value is used
        /// to determine the current units being used.
        /// </summary>
        /// <returns>Measurement name.</returns>
        [DefaultValue(""), Browsable(true), Description("Measurement name for the text box.")]
        public string MeasurementName
        {
            get
            {
                return this.txtInput.MeasurementName;
            }
            set
            {
                this.txtInput.MeasurementName = value;
            }
        }

        /// <summary>
        /// Gets or sets the current value represented by the text box on the user interface.
        /// Conversions between millimeter unit and current unit are automatically performed.
        /// </summary>
        /// <returns>Current value represented by the text box.</returns>
        [DefaultValue(0.0), Browsable(false), Description("Numerical value of the text box.")]
        public double DoubleValue
        {
            get
            {
                return this.txtInput.DoubleValue;
            }
            set
            {
                this.txtInput.DoubleValue = value;
            }
        }

        /// <summary>
        /// Value in SI units; conversion to and from the current unit is done by the inner
        /// UnitTextBox.
        /// </summary>
        [DefaultValue(0.0), Browsable(false), Description("Numerical value of the field in SI system")]
        public double DoubleValueSI
        {
            get
            {
                return this.txtInput.DoubleValueSI;
            }
            set
            {
                this.txtInput.DoubleValueSI = value;
            }
        }

        /// <summary>
        /// Applied to a private field this attribute has no designer effect; the visible property
        /// is TooltipPadlock.
        /// </summary>
        [DefaultValue(""), Browsable(true), Description("Padlock label tooltip")]
        private string l_TooltipPadlock = "";

        /// <summary>
        /// Gets or sets string value displayed as a tooltip when the mouse hovers over the padlock label.
        /// </summary>
        /// <returns>String value displayed as a tooltip.</returns>
        public string TooltipPadlock
        {
            get
            {
                return this.l_TooltipPadlock;
            }
            set
            {
                this.l_TooltipPadlock = value;
                this.aToolTip.SetToolTip(this.lblPadlock, this.l_TooltipPadlock);
            }
        }

        [DefaultValue(""), Browsable(true), Description("Input text box tooltip")]
        private string l_TooltipTextBox = "";

        /// <summary>
        /// Gets or sets the tooltip shown when the mouse hovers over the input box.
        /// </summary>
        public string TooltipTextBox
        {
            get
            {
                return this.l_TooltipTextBox;
            }
            set
            {
                this.l_TooltipTextBox = value;
                this.aToolTip.SetToolTip(this.txtInput, this.l_TooltipTextBox);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the txtUnitPadlock class.
        /// </summary>
        public txtUnitPadlock()
        {
            this.aToolTip = new System.Windows.Forms.ToolTip();
            // GetManifestResourceStream returns null when the resource name is not found, and the
            // Bitmap constructor then throws, so the image names must match the embedded files.
            this.imgOpen = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "padlockopen.png"));
            this.imgClosed = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(IMAGE_PATH + "padlockclosed.png"));

            this.txtInput = new UnitTextBox();
            // Added before the label; WinForms docks later children first, so the label claims the
            // left edge and the text box fills what remains.
            this.txtInput.Parent = this;
            this.txtInput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtInput.onValueChanged += txtInput_onValueChanged;
            this.txtInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(txtInput_KeyPress);

            this.lblPadlock = new System.Windows.Forms.Label();
            this.lblPadlock.Parent = this;

            this.lblPadlock.Size = new System.Drawing.Size(20, 20);
            this.lblPadlock.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblPadlock.Image = imgOpen;
            this.lblPadlock.Click += new EventHandler(lblPadlock_Click);

        }

        /// <summary>
        /// Passes on the inner box's key presses with the inner box as sender.
        /// </summary>
        private void txtInput_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (onKeyPressTextBox != null) { onKeyPressTextBox(sender, e); }
        }

        private void txtInput_onValueChanged(object sender)
        {
            // Raised with this container as sender so handlers can treat the padlock control as
            // the source.
            if (onValueChanged != null) { onValueChanged(this); }
        }

        private void lblPadlock_Click(object sender, EventArgs e)
        {
            // Clicks toggle the lock only when the padlock is both enabled and shown.
            if (this.l_EnablePadlock == true && this.l_ShowPadlock)
            {
                this.isLocked = !this.isLocked;
                // A lock toggle counts as a value change, so listeners (including the timed
                // subclass) are told.
                if (onValueChanged != null) { onValueChanged(this); }
            }
        }
    }
}
