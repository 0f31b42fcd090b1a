using System;
using System.Drawing;
using System.Windows.Forms;

namespace TouchWatch2
{
    /// <summary>
    /// Edits the name of a slot, in the colours of the main screen. The caller reads TimerName
    /// back however the dialog is closed.
    /// </summary>
    public partial class editName : Form
    {
        public Color mTextColor;
        public Color mBackColor;

        public editName()
        {
            InitializeComponent();
        }

        public string TimerName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// The colours are set by the caller after construction, so they are applied here.
        /// </summary>
        private void editName_Load(object sender, EventArgs e)
        {
            this.BackColor = mBackColor;
            txtName.BackColor = mBackColor;
            txtName.ForeColor = mTextColor;
        }

        private void menuItemOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
