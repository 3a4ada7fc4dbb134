namespace TorraVia.Controls
{
    partial class SlidePanel
    {
        private System.Windows.Forms.Timer timerAnimation;
        private System.Windows.Forms.Panel panelTop;
        public System.Windows.Forms.Button cmdUp;
        public System.Windows.Forms.Button cmdDown;
        public System.Windows.Forms.Button cmdLeftRight;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.ImageList imageListIcons;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlidePanel));
            this.cmdUp = new System.Windows.Forms.Button();
            this.cmdDown = new System.Windows.Forms.Button();
            this.timerAnimation = new System.Windows.Forms.Timer(this.components);
            this.panelTop = new System.Windows.Forms.Panel();
            this.cmdLeftRight = new System.Windows.Forms.Button();
            this.panelRight = new System.Windows.Forms.Panel();
            this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // cmdUp
            // 
            this.cmdUp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cmdUp.ImageIndex = 0;
            this.cmdUp.ImageList = this.imageListIcons;
            this.cmdUp.Location = new System.Drawing.Point(496, 1);
            this.cmdUp.Name = "cmdUp";
            this.cmdUp.Size = new System.Drawing.Size(20, 16);
            this.cmdUp.TabIndex = 0;
            this.cmdUp.UseVisualStyleBackColor = true;
            // 
            // cmdDown
            // 
            this.cmdDown.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cmdDown.ImageIndex = 1;
            this.cmdDown.ImageList = this.imageListIcons;
            this.cmdDown.Location = new System.Drawing.Point(515, 1);
            this.cmdDown.Name = "cmdDown";
            this.cmdDown.Size = new System.Drawing.Size(20, 16);
            this.cmdDown.TabIndex = 1;
            this.cmdDown.UseVisualStyleBackColor = true;
            // 
            // timerAnimation
            // 
            this.timerAnimation.Interval = 30;
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.Transparent;
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(537, 0);
            this.panelTop.TabIndex = 2;
            // 
            // cmdLeftRight
            // 
            this.cmdLeftRight.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cmdLeftRight.ImageIndex = 2;
            this.cmdLeftRight.ImageList = this.imageListIcons;
            this.cmdLeftRight.Location = new System.Drawing.Point(476, 1);
            this.cmdLeftRight.Name = "cmdLeftRight";
            this.cmdLeftRight.Size = new System.Drawing.Size(20, 16);
            this.cmdLeftRight.TabIndex = 3;
            this.cmdLeftRight.UseVisualStyleBackColor = true;
            // 
            // panelRight
            // 
            this.panelRight.BackColor = System.Drawing.Color.Transparent;
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelRight.Location = new System.Drawing.Point(537, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(0, 224);
            this.panelRight.TabIndex = 4;
            // 
            // imageListIcons
            // 
            this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
            this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListIcons.Images.SetKeyName(0, "up 16x16.png");
            this.imageListIcons.Images.SetKeyName(1, "down 16x16.png");
            this.imageListIcons.Images.SetKeyName(2, "left 16x16.png");
            this.imageListIcons.Images.SetKeyName(3, "right 16x16.png");
            // 
            // SlidePanel
            // 
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.cmdLeftRight);
            this.Controls.Add(this.cmdDown);
            this.Controls.Add(this.cmdUp);
            this.Controls.Add(this.panelTop);
            this.Name = "SlidePanel";
            this.Size = new System.Drawing.Size(537, 224);
            this.ResumeLayout(false);
        }
    }
}
