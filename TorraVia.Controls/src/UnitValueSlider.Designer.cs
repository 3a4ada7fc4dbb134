namespace TorraVia.Controls
{
    partial class UnitValueSlider
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                TorraVia.Units.UnitService.Instance.onUnitSystemChanged -= Instance_onUnitSystemChanged;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelRight = new System.Windows.Forms.Panel();
            this.lblUnit = new TorraVia.Controls.UnitLabel();
            this.trackBar = new DevExpress.XtraEditors.TrackBarControl();
            this.lblName = new TorraVia.Controls.UnitLabel();
            this.toolTipInfo = new System.Windows.Forms.ToolTip(this.components);
            this.txtInput = new TorraVia.Controls.UnitTextBox();
            this.panelRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.txtInput);
            this.panelRight.Controls.Add(this.lblUnit);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelRight.Location = new System.Drawing.Point(313, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.panelRight.Size = new System.Drawing.Size(83, 37);
            this.panelRight.TabIndex = 3;
            // 
            // lblUnit
            // 
            this.lblUnit.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblUnit.LabelType = TorraVia.Controls.UnitLabel.LabelTypes.UnitOnly;
            this.lblUnit.Location = new System.Drawing.Point(51, 4);
            this.lblUnit.MainText = null;
            this.lblUnit.MeasurementName = "Length";
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lblUnit.SeparatorType = TorraVia.Controls.UnitLabel.SeparatorTypes.Space;
            this.lblUnit.Size = new System.Drawing.Size(32, 33);
            this.lblUnit.TabIndex = 6;
            // 
            // trackBar
            // 
            this.trackBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBar.EditValue = null;
            this.trackBar.Location = new System.Drawing.Point(80, 0);
            this.trackBar.Name = "trackBar";
            this.trackBar.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.trackBar.Properties.Appearance.Options.UseBackColor = true;
            this.trackBar.Properties.AutoSize = false;
            this.trackBar.Properties.LargeChange = 10;
            this.trackBar.Properties.Maximum = 100;
            this.trackBar.Properties.TickFrequency = 10;
            this.trackBar.Size = new System.Drawing.Size(233, 37);
            this.trackBar.TabIndex = 6;
            // 
            // lblName
            // 
            this.lblName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblName.LabelType = TorraVia.Controls.UnitLabel.LabelTypes.TextOnly;
            this.lblName.Location = new System.Drawing.Point(0, 0);
            this.lblName.MainText = "Variable Name";
            this.lblName.MeasurementName = "Length";
            this.lblName.Name = "lblName";
            this.lblName.SeparatorType = TorraVia.Controls.UnitLabel.SeparatorTypes.Space;
            this.lblName.Size = new System.Drawing.Size(80, 37);
            this.lblName.TabIndex = 5;
            // 
            // txtInput
            // 
            this.txtInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtInput.Location = new System.Drawing.Point(0, 4);
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(51, 20);
            this.txtInput.TabIndex = 7;
            // 
            // UnitValueSlider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.trackBar);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.panelRight);
            this.Name = "UnitValueSlider";
            this.Size = new System.Drawing.Size(396, 37);
            this.panelRight.ResumeLayout(false);
            this.panelRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        public System.Windows.Forms.Panel panelRight;
        public UnitLabel lblName;
        public UnitLabel lblUnit;
        private DevExpress.XtraEditors.TrackBarControl trackBar;
        private System.Windows.Forms.ToolTip toolTipInfo;
        private UnitTextBox txtInput;
    }
}
