namespace TorraVia.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// SlidePanel is a panel control which has three states: Min, Med and Max. It has two 
    /// buttons to switch between the states. It also has 
    /// a compression state which is the third button in the upper right corner. The control 
    /// is used for big panels that occupy a lot of the map space (for example: summary of results).
    /// </summary>
    public partial class SlidePanel : DevExpress.XtraEditors.PanelControl
    {
        /// <summary>
        /// Raised after a slide-down finishes its animation; a slide-up never starts the final
        /// resize, so it only fires when the tick reaches the end of the run.
        /// </summary>
        public delegate void ResizeComplete();

        public event ResizeComplete onResizeComplete;

        /// <summary>
        /// The argument carries the compression state after the toggle, so handlers need not read
        /// IsWidthCompressed back.
        /// </summary>
        public delegate void WidthCompressionChanged(bool isNewWidthCompressed);

        public event WidthCompressionChanged onWidthCompressionChanged;

        /// <summary>Records whether animation is currently running or not.</summary>
        private bool isAnimationRunning = false;

        /// <summary>Status of the animation. If Progress is greater than 1.2, animation gets terminated.</summary>
        private double Progress = 0.0;

        /// <summary>Target height of SlidePanel during animation.</summary>
        private int TargetHeight = 0;

        /// <summary>Target width of SlidePanel during animation.</summary>
        private int TargetWidth = 0;

        /// <summary>Defines possible states of SlidePanel.</summary>
        public enum ControlSizes
        {
            /// <summary>
            /// Declared order is Max, Med, Min, so the underlying values run 0, 1, 2 from tallest
            /// to shortest; comparing states numerically reads in reverse of height.
            /// </summary>
            Max,
            Med,
            Min
        }

        /// <summary>Holds current state of the SlidePanel.</summary>
        private ControlSizes l_ControlSize = ControlSizes.Med;

        /// <summary>Minimum height of SlidePanel.</summary>
        private int l_MinimumHeight = 20;

        /// <summary>Medium height of SlidePanel.</summary>
        private int l_MediumHeight = 264;

        /// <summary>Maximum height of SlidePanel.</summary>
        private int l_MaximumHeight = 500;

        /// <summary>Status of the compression state.</summary>
        private bool isWidthCompressed = false;

        /// <summary>Offset from left side of the SlidePanel when visible.</summary>
        private int widthOffset = 200;

        /// <summary>
        /// Initializes a new instance of the SlidePanel class.
        /// </summary>
        public SlidePanel()
        {
            // The buttons and timer referenced below are created here, so handlers can only be
            // wired after this call.
            InitializeComponent();

            this.cmdUp.Click += new System.EventHandler(this.cmdUp_Click);
            this.cmdDown.Click += new System.EventHandler(this.cmdDown_Click);
            this.cmdLeftRight.Click += new System.EventHandler(this.cmdLeftRight_Click);
            this.timerAnimation.Tick += new System.EventHandler(this.timerAnimation_Tick);
            // The timer ticks for the control's whole life; ticks do nothing unless
            // isAnimationRunning is set.
            this.timerAnimation.Enabled = true;
        }

        /// <summary>
        /// Method called when timer needs to update the animation. 
        /// </summary>
        private void timerAnimation_Tick(object sender, EventArgs e)
        {
            // Progress grows by 0.05 per tick, so a run ends after 25 ticks (0.05 * 25 = 1.25 >
            // 1.2), about 750 ms at the 30 ms interval.
            if (!this.isAnimationRunning) { return; }
            //Move Animation along
            this.Progress += 0.05;
            //Set new animation height
            if (this.TargetHeight == 0) { this.panelTop.Height = (int)(this.panelTop.Height * 0.75); } else { this.panelTop.Height = (int)((this.Height - this.TargetHeight) * 0.25 + 0.75 * this.panelTop.Height); }

            // Height of panelRight is set from width values; whatever its effect, TargetWidth is
            // never set in this class, so the first branch is the one always taken.
            if (this.TargetWidth == 0) {  this.panelRight.Height = (int)(this.panelRight.Width * 0.75); } else {  this.panelRight.Height = (int)((this.Width - this.TargetWidth) * 0.25 + 0.75 * this.panelTop.Width); }

            // The height easing above never reaches the target on its own, so the end step snaps
            // to the final layout.
            if (this.Progress > 1.2)
            {
                this.isAnimationRunning = false;
                // TargetHeight 0 marks a slide-up: the panel is already at full height and only
                // the spacer shrinks, so dropping it to 0 finishes the run.
                if (this.TargetHeight == 0) { this.panelTop.Height = 0; } else
                {
                    // For a slide-down the spacer is removed and the real height applied in one
                    // suspended layout pass, so the map underneath sees one change.
                    this.SuspendLayout();
                    this.panelTop.Height = 0;

                    // Controls[2] is cmdDown given the Add order in InitializeComponent;
                    // reordering those Add calls changes which child is hidden here.
                    this.Controls[2].Visible = false;
                    this.UpdateSize();
                    this.Controls[2].Visible = true;
                    this.ResumeLayout(true);
                }
                // Fired after the layout is resumed, so handlers see the final size.
                if (onResizeComplete != null) { onResizeComplete(); }
            }
        }

        /// <summary>
        /// Gets or sets ControlSize state of SlidePanel (Max, Med, Min)
        /// </summary>
        [DefaultValue(ControlSizes.Med), Description("Control state.")]
        public ControlSizes ControlSize
        {
            get
            {
                return this.l_ControlSize;
            }
            set
            {
                // UpdateSize jumps straight to the new height with no animation and no
                // onResizeComplete.
                this.l_ControlSize = value;
                this.UpdateSize();
            }
        }

        /// <summary>
        /// Gets or sets the height of the SlidePanel control when its in the minimum state.
        /// </summary>
        [DefaultValue(20), Description("Height of the control when auto-hidden.")]
        public int MinimumHeight
        {
            get
            {
                return this.l_MinimumHeight;
            }
            set
            {
                // Setting a height does not resize the panel until the state is next applied.
                this.l_MinimumHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the SlidePanel control when in the medium state.
        /// </summary>
        [DefaultValue(260), Description("Height of the control when in medium state.")]
        public int MediumHeight
        {
            get
            {
                return this.l_MediumHeight;
            }
            set
            {
                this.l_MediumHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the SlidePanel control when in the maximum state.
        /// </summary>
        [DefaultValue(500), Description("Height of the control when in maximum state.")]
        public int MaximumHeight
        {
            get
            {
                return this.l_MaximumHeight;
            }
            set
            {
                this.l_MaximumHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the SlidePanel control is in the width compressed state.
        /// </summary>
        public bool IsWidthCompressed
        {
            get
            {
                return isWidthCompressed;
            }
            set
            {
                isWidthCompressed = value;

                // Indexes 2 and 3 are the left and right arrows in imageListIcons. This setter
                // does not raise onWidthCompressionChanged; only the button does.
                if (isWidthCompressed) { this.cmdLeftRight.ImageIndex = 3; } else { this.cmdLeftRight.ImageIndex = 2; }
            }
        }

        /// <summary>
        /// Gets or sets the offset that the sliding panel should have when open.
        /// </summary>
        public int WidthOffset
        {
            get
            {
                return widthOffset;
            }
            set
            {
                widthOffset = value;
            }
        }

        /// <summary>
        /// Method to update the size of the SlidePanel control.
        /// </summary>
        private void UpdateSize()
        {
            // Each state sets the height and disables the button that would move past the end, so
            // Min has no down and Max has no up.
            if (this.l_ControlSize == ControlSizes.Min)
            {
                this.Height = this.l_MinimumHeight;
                this.cmdUp.Enabled = true;
                this.cmdDown.Enabled = false;
            }
            if (this.l_ControlSize == ControlSizes.Med)
            {
                this.Height = this.l_MediumHeight;
                this.cmdUp.Enabled = true;
                this.cmdDown.Enabled = true;
            }
            if (this.l_ControlSize == ControlSizes.Max)
            {
                this.Height = this.l_MaximumHeight;
                this.cmdUp.Enabled = false;
                this.cmdDown.Enabled = true;
            }
        }

        /// <summary>
        /// Event handler for the up button.
        /// </summary>
        private void cmdUp_Click(object sender, EventArgs e)
        {
            // On the way up the panel grows at once and a transparent spacer the size of the gain
            // is docked at the top; the tick then shrinks the spacer by 25% each step so the
            // content appears to slide up.
            this.SuspendLayout();

            // Pressing up while already at Max leaves the state as it is but still restarts the
            // animation.
            if (this.l_ControlSize == ControlSizes.Min)
            {
                this.l_ControlSize = ControlSizes.Med;
                // Example with defaults: 264 - 20 = 244 px of spacer hides the new area at first.
                this.panelTop.Height = this.MediumHeight - this.MinimumHeight;
            }
            else if (this.l_ControlSize == ControlSizes.Med)
            {
                this.panelTop.Height = this.MaximumHeight - this.MediumHeight;
                this.l_ControlSize = ControlSizes.Max;
            }
            this.isAnimationRunning = true;
            this.Progress = 0.0;
            this.TargetHeight = 0;
            this.UpdateSize();
            this.ResumeLayout(true);
        }

        /// <summary>
        /// Event handler for the down button.
        /// </summary>
        private void cmdDown_Click(object sender, EventArgs e)
        {
            // Going down the height is not changed here; the tick grows panelTop toward Height -
            // TargetHeight, then UpdateSize applies the new height at the end.
            if (this.l_ControlSize == ControlSizes.Max)
            {
                this.l_ControlSize = ControlSizes.Med;
                // Example with defaults: from Max the spacer eases toward 500 - 264 = 236 px
                // before the panel shrinks to 264.
                this.TargetHeight = this.MediumHeight;
            }
            else if (this.l_ControlSize == ControlSizes.Med)
            {
                this.TargetHeight = this.MinimumHeight;
                this.l_ControlSize = ControlSizes.Min;
            }
            this.isAnimationRunning = true;
            this.Progress = 0.0;
        }

        /// <summary>
        /// Event handler for the compression button event.
        /// </summary>
        private void cmdLeftRight_Click(object sender, EventArgs e)
        {
            // Only the flag, icon and event change; the panel's width is left to
            // onWidthCompressionChanged handlers.
            isWidthCompressed = !isWidthCompressed;

            if (isWidthCompressed) { this.cmdLeftRight.ImageIndex = 3; } else { this.cmdLeftRight.ImageIndex = 2; }

            if (onWidthCompressionChanged != null) { onWidthCompressionChanged(isWidthCompressed); }
        }
    }
}
