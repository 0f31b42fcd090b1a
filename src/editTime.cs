using System;
using System.Drawing;
using System.Windows.Forms;

namespace TouchWatch2
{
    /// <summary>
    /// Edits the set time of a countdown as hours, minutes and seconds, in the colours of the
    /// main screen. The caller reads Milliseconds back however the dialog is closed.
    /// </summary>
    public partial class editTime : Form
    {
        public Color mTextColor;
        public Color mBackColor;

        public editTime()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whole seconds only: the fields drop the milliseconds of a set time. A negative set time,
        /// which the step buttons allow, fills every field with zero or a negative value.
        /// </summary>
        public long Milliseconds
        {
            get
            {
                return (((long)numHours.Value * 60 + (long)numMinutes.Value) * 60 + (long)numSeconds.Value) * 1000;
            }
            set
            {
                long seconds = value / 1000;
                numHours.Value = seconds / 3600;
                numMinutes.Value = seconds / 60 % 60;
                numSeconds.Value = seconds % 60;
            }
        }

        /// <summary>
        /// The colours are set by the caller after construction, so they are applied here.
        /// </summary>
        private void editTime_Load(object sender, EventArgs e)
        {
            this.BackColor = mBackColor;
            foreach (Control field in this.Controls)
            {
                field.BackColor = mBackColor;
                field.ForeColor = mTextColor;
            }
        }

        private void menuItemOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
