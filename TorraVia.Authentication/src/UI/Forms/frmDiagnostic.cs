/*
 * Window that shows a read-only, scrollable diagnostic text and lets the user copy it to the
 * clipboard or close the window; the text is supplied through SetText after construction and
 * before the window is shown.
 */
namespace TorraVia.Authentication.UI.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Summary description for frmDiagnostic.
    /// </summary>
    public class frmDiagnostic : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtDiagnostic;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCopyToClipboard;

        public frmDiagnostic()
            : base()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            // Handlers are attached after InitializeComponent, once the buttons exist; each
            // instance wires them exactly once.
            this.cmdCopyToClipboard.Click += new System.EventHandler(this.CmdCopyToClipboard_Click);
            this.cmdOK.Click += new System.EventHandler(this.CmdOK_Click);
        }

        /// <summary>
        /// Replaces any earlier text in the box.
        /// </summary>
        public void SetText(String diagnosticText)
        {
            this.txtDiagnostic.Text = diagnosticText;
        }

        private void CmdOK_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void CmdCopyToClipboard_Click(object sender, System.EventArgs e)
        {
            // Clipboard access needs an STA thread, which Main provides through its STAThread
            // attribute; Clipboard.SetText throws on a null or empty string.
            Clipboard.SetText(this.txtDiagnostic.Text);
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, not from the finalizer,
        /// then lets Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtDiagnostic = new System.Windows.Forms.TextBox();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCopyToClipboard = new System.Windows.Forms.Button();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtDiagnostic
            // 
            this.txtDiagnostic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtDiagnostic.Location = new System.Drawing.Point(0, 0);
            this.txtDiagnostic.Multiline = true;
            this.txtDiagnostic.Name = "txtDiagnostic";
            this.txtDiagnostic.ReadOnly = true;
            this.txtDiagnostic.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDiagnostic.Size = new System.Drawing.Size(564, 324);
            this.txtDiagnostic.TabIndex = 0;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.cmdOK);
            this.panelBottom.Controls.Add(this.cmdCopyToClipboard);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 324);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(564, 40);
            this.panelBottom.TabIndex = 1;
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(428, 6);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(124, 27);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "Close";
            this.cmdOK.UseVisualStyleBackColor = true;
            // 
            // cmdCopyToClipboard
            // 
            this.cmdCopyToClipboard.Location = new System.Drawing.Point(298, 6);
            this.cmdCopyToClipboard.Name = "cmdCopyToClipboard";
            this.cmdCopyToClipboard.Size = new System.Drawing.Size(124, 27);
            this.cmdCopyToClipboard.TabIndex = 0;
            this.cmdCopyToClipboard.Text = "Copy to Clipboard";
            this.cmdCopyToClipboard.UseVisualStyleBackColor = true;
            // 
            // frmDiagnostic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(564, 364);
            this.Controls.Add(this.txtDiagnostic);
            this.Controls.Add(this.panelBottom);
            this.Name = "frmDiagnostic";
            this.Text = "License Diagnostic";
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
