/*
 * Form that hosts three SKCLNET LFile components created and configured in InitializeComponent;
 * they are public fields so other code can reach them, and the form has no behavior beyond
 * construction and disposal.
 */
namespace TorraVia.Authentication.UI.Forms
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SKCLNET;

    public class frmLFile : Form
    {
        private System.ComponentModel.IContainer components;
        public SKCLNET.LFile lFile1;
        public SKCLNET.LFile lFile2;
        public SKCLNET.LFile lFile1Alt;

        public frmLFile()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lFile1 = new SKCLNET.LFile();
            this.lFile2 = new SKCLNET.LFile();
            this.lFile1Alt = new SKCLNET.LFile();
            this.SuspendLayout();
            // 
            // lFile1
            // 
            this.lFile1.CPAlgorithm = 130;
            this.lFile1.CPAlgorithmDrive = "0";
            this.lFile1.DateFormat = "dd/MM/yyyy";
            this.lFile1.ExecutionCount = 1236827568;
            this.lFile1.ExecutionsAllowed = 813429492;
            this.lFile1.EZTrial = false;
            this.lFile1.InstallCount = 813429660;
            this.lFile1.InstallsAllowed = 813429636;
            this.lFile1.LFOpenFlags = ((SKLFOPENFLAGS)(SKLFOPENFLAGS.skLFOccupyDongle));
            this.lFile1.Location = new System.Drawing.Point(128, 12);
            this.lFile1.Name = "lFile1";
            this.lFile1.SemPath = "C:\\";
            this.lFile1.SemPrefix = "sema";
            this.lFile1.Size = new System.Drawing.Size(32, 32);
            this.lFile1.TabIndex = 0;
            this.lFile1.Text = "lFile1";
            this.lFile1.UseEZTrigger = false;
            this.lFile1.UseLastUsedTime = true;
            this.lFile1.LFName = "";
            // 
            // lFile2
            // 
            this.lFile2.CPAlgorithm = 130;
            this.lFile2.CPAlgorithmDrive = "0";
            this.lFile2.DateFormat = "dd/MM/yyyy";
            this.lFile2.ExecutionCount = 1236827568;
            this.lFile2.ExecutionsAllowed = 813429492;
            this.lFile2.EZTrial = false;
            this.lFile2.InstallCount = 813429660;
            this.lFile2.InstallsAllowed = 813429636;
            this.lFile2.LFOpenFlags = ((SKLFOPENFLAGS)(SKLFOPENFLAGS.skLFOccupyDongle));
            this.lFile2.LFType = ((SKLFTYPES)(SKLFTYPES.skLFRotativeFile));
            this.lFile2.Location = new System.Drawing.Point(128, 160);
            this.lFile2.Name = "lFile2";
            this.lFile2.SemPath = "C:\\";
            this.lFile2.SemPrefix = "sema";
            this.lFile2.Size = new System.Drawing.Size(32, 32);
            this.lFile2.TabIndex = 1;
            this.lFile2.Text = "lFile2";
            this.lFile2.UseEZTrigger = false;
            this.lFile2.UseLastUsedTime = true;
            this.lFile2.LFName = "";
            // 
            // lFile1Alt
            // 
            this.lFile1Alt.CPAlgorithm = 130;
            this.lFile1Alt.CPAlgorithmDrive = "0";
            this.lFile1Alt.DateFormat = "dd/MM/yyyy";
            this.lFile1Alt.ExecutionCount = 1236827568;
            this.lFile1Alt.ExecutionsAllowed = 813429492;
            this.lFile1Alt.EZTrial = false;
            this.lFile1Alt.InstallCount = 813429660;
            this.lFile1Alt.InstallsAllowed = 813429636;
            this.lFile1Alt.LFOpenFlags = ((SKLFOPENFLAGS)(SKLFOPENFLAGS.skLFOccupyDongle));
            this.lFile1Alt.Location = new System.Drawing.Point(128, 82);
            this.lFile1Alt.Name = "lFile1Alt";
            this.lFile1Alt.SemPath = "C:\\";
            this.lFile1Alt.SemPrefix = "sema";
            this.lFile1Alt.Size = new System.Drawing.Size(32, 32);
            this.lFile1Alt.TabIndex = 2;
            this.lFile1Alt.Text = "lFile1Alt";
            this.lFile1Alt.UseEZTrigger = false;
            this.lFile1Alt.UseLastUsedTime = true;
            this.lFile1Alt.LFName = "";
            // 
            // frmLFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.lFile1Alt);
            this.Controls.Add(this.lFile2);
            this.Controls.Add(this.lFile1);
            this.Name = "frmLFile";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
