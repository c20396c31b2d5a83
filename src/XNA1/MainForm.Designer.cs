namespace XNA1
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.pctSurface = new System.Windows.Forms.PictureBox();
            this.pnlSide = new System.Windows.Forms.Panel();
            this.lblX = new System.Windows.Forms.Label();
            this.numX = new System.Windows.Forms.NumericUpDown();
            this.lblY = new System.Windows.Forms.Label();
            this.numY = new System.Windows.Forms.NumericUpDown();
            this.lblZ = new System.Windows.Forms.Label();
            this.numZ = new System.Windows.Forms.NumericUpDown();
            this.lblU = new System.Windows.Forms.Label();
            this.numU = new System.Windows.Forms.NumericUpDown();
            this.lblV = new System.Windows.Forms.Label();
            this.numV = new System.Windows.Forms.NumericUpDown();
            this.lblW = new System.Windows.Forms.Label();
            this.numW = new System.Windows.Forms.NumericUpDown();
            this.btnGo = new System.Windows.Forms.Button();
            this.btnPTP = new System.Windows.Forms.Button();
            this.lblPTP = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pctSurface
            // 
            this.pctSurface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pctSurface.Name = "pctSurface";
            // 
            // pnlSide
            // 
            this.pnlSide.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSide.Name = "pnlSide";
            this.pnlSide.Size = new System.Drawing.Size(190, 730);
            this.pnlSide.Controls.Add(this.lblX);
            this.pnlSide.Controls.Add(this.numX);
            this.pnlSide.Controls.Add(this.lblY);
            this.pnlSide.Controls.Add(this.numY);
            this.pnlSide.Controls.Add(this.lblZ);
            this.pnlSide.Controls.Add(this.numZ);
            this.pnlSide.Controls.Add(this.lblU);
            this.pnlSide.Controls.Add(this.numU);
            this.pnlSide.Controls.Add(this.lblV);
            this.pnlSide.Controls.Add(this.numV);
            this.pnlSide.Controls.Add(this.lblW);
            this.pnlSide.Controls.Add(this.numW);
            this.pnlSide.Controls.Add(this.btnGo);
            this.pnlSide.Controls.Add(this.btnPTP);
            this.pnlSide.Controls.Add(this.lblPTP);
            this.lblX.Name = "lblX";
            this.lblX.Location = new System.Drawing.Point(10, 14);
            this.lblX.Size = new System.Drawing.Size(20, 20);
            this.lblX.Text = "X";
            this.numX.DecimalPlaces = 2;
            this.numX.Name = "numX";
            this.numX.Location = new System.Drawing.Point(35, 10);
            this.numX.Maximum = 10000;
            this.numX.Minimum = -10000;
            this.numX.Size = new System.Drawing.Size(140, 22);
            this.lblY.Name = "lblY";
            this.lblY.Location = new System.Drawing.Point(10, 42);
            this.lblY.Size = new System.Drawing.Size(20, 20);
            this.lblY.Text = "Y";
            this.numY.DecimalPlaces = 2;
            this.numY.Name = "numY";
            this.numY.Location = new System.Drawing.Point(35, 38);
            this.numY.Maximum = 10000;
            this.numY.Minimum = -10000;
            this.numY.Size = new System.Drawing.Size(140, 22);
            this.lblZ.Name = "lblZ";
            this.lblZ.Location = new System.Drawing.Point(10, 70);
            this.lblZ.Size = new System.Drawing.Size(20, 20);
            this.lblZ.Text = "Z";
            this.numZ.DecimalPlaces = 2;
            this.numZ.Name = "numZ";
            this.numZ.Location = new System.Drawing.Point(35, 66);
            this.numZ.Maximum = 10000;
            this.numZ.Minimum = -10000;
            this.numZ.Size = new System.Drawing.Size(140, 22);
            this.lblU.Name = "lblU";
            this.lblU.Location = new System.Drawing.Point(10, 98);
            this.lblU.Size = new System.Drawing.Size(20, 20);
            this.lblU.Text = "U";
            this.numU.DecimalPlaces = 2;
            this.numU.Name = "numU";
            this.numU.Location = new System.Drawing.Point(35, 94);
            this.numU.Maximum = 10000;
            this.numU.Minimum = -10000;
            this.numU.Size = new System.Drawing.Size(140, 22);
            this.lblV.Name = "lblV";
            this.lblV.Location = new System.Drawing.Point(10, 126);
            this.lblV.Size = new System.Drawing.Size(20, 20);
            this.lblV.Text = "V";
            this.numV.DecimalPlaces = 2;
            this.numV.Name = "numV";
            this.numV.Location = new System.Drawing.Point(35, 122);
            this.numV.Maximum = 10000;
            this.numV.Minimum = -10000;
            this.numV.Size = new System.Drawing.Size(140, 22);
            this.lblW.Name = "lblW";
            this.lblW.Location = new System.Drawing.Point(10, 154);
            this.lblW.Size = new System.Drawing.Size(20, 20);
            this.lblW.Text = "W";
            this.numW.DecimalPlaces = 2;
            this.numW.Name = "numW";
            this.numW.Location = new System.Drawing.Point(35, 150);
            this.numW.Maximum = 10000;
            this.numW.Minimum = -10000;
            this.numW.Size = new System.Drawing.Size(140, 22);
            this.btnGo.Name = "btnGo";
            this.btnGo.Location = new System.Drawing.Point(35, 180);
            this.btnGo.Size = new System.Drawing.Size(140, 25);
            this.btnGo.Text = "Go";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            this.btnPTP.Name = "btnPTP";
            this.btnPTP.Location = new System.Drawing.Point(35, 220);
            this.btnPTP.Size = new System.Drawing.Size(140, 25);
            this.btnPTP.Text = "PTP from file...";
            this.btnPTP.Click += new System.EventHandler(this.btnPTP_Click);
            this.lblPTP.Name = "lblPTP";
            this.lblPTP.Location = new System.Drawing.Point(35, 250);
            this.lblPTP.Size = new System.Drawing.Size(140, 20);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(1000, 730);
            this.Controls.Add(this.pctSurface);
            this.Controls.Add(this.pnlSide);
            this.Name = "MainForm";
            this.Text = "3D Scanner";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pctSurface;
        private System.Windows.Forms.Panel pnlSide;
        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.NumericUpDown numX;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.NumericUpDown numY;
        private System.Windows.Forms.Label lblZ;
        private System.Windows.Forms.NumericUpDown numZ;
        private System.Windows.Forms.Label lblU;
        private System.Windows.Forms.NumericUpDown numU;
        private System.Windows.Forms.Label lblV;
        private System.Windows.Forms.NumericUpDown numV;
        private System.Windows.Forms.Label lblW;
        private System.Windows.Forms.NumericUpDown numW;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.Button btnPTP;
        private System.Windows.Forms.Label lblPTP;
    }
}
