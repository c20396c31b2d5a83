/*
 * Hosts the surface the 3D view is drawn on, next to a panel of six pose fields. On load the
 * fields are filled from the scanner's initial position, Go sends their values to the scanner, and
 * the PTP button passes a chosen file to it. Closing the form exits the game.
 */
using System;
using System.Windows.Forms;

namespace XNA1
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Must be assigned before the form is shown, because MainForm_Load reads the scanner
        /// through it.
        /// </summary>
        public ModelGenerator GamePointer;

        public MainForm()
        {
            InitializeComponent();
        }

        //handle of the panel the 3D view is presented to
        public IntPtr getDrawSurface()
        {
            return pctSurface.Handle;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            var position = GamePointer.Scanner.InitialPosition;
            // NumericUpDown.Value throws if the value lies outside the designer's range of -10000
            // to 10000.
            numX.Value = (decimal)position.x.Real;
            numY.Value = (decimal)position.y.Real;
            numZ.Value = (decimal)position.z.Real;
            numU.Value = (decimal)position.u.Real;
            numV.Value = (decimal)position.v.Real;
            numW.Value = (decimal)position.w.Real;
        }

        private void btnGo_Click(object sender, EventArgs e)
        {
            GamePointer.Scanner.GoTo((float)numX.Value, (float)numY.Value, (float)numZ.Value,
                                     (float)numU.Value, (float)numV.Value, (float)numW.Value);
        }

        private void btnPTP_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            if (open.ShowDialog() == DialogResult.OK)
            {
                // GoPTP reports with a bool whether the scanner accepted the file; the label shows
                // the result.
                lblPTP.Text = GamePointer.Scanner.GoPTP(open.FileName) ? "PTP started" : "PTP rejected";
            }
        }

        //closing the window ends the game, which terminates the scanner and the robot link
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            GamePointer.Exit();
        }
    }
}
