namespace TouchWatch2
{
    partial class editTime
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

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOK = new System.Windows.Forms.MenuItem();
            this.numHours = new System.Windows.Forms.NumericUpDown();
            this.numMinutes = new System.Windows.Forms.NumericUpDown();
            this.numSeconds = new System.Windows.Forms.NumericUpDown();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOK);
            // 
            // menuItemOK
            // 
            this.menuItemOK.Text = "OK";
            this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
            // 
            // numHours
            // 
            this.numHours.Location = new System.Drawing.Point(10, 20);
            this.numHours.Maximum = new decimal(999);
            this.numHours.Minimum = new decimal(-999);
            this.numHours.Name = "numHours";
            this.numHours.Size = new System.Drawing.Size(66, 22);
            this.numHours.TabIndex = 0;
            // 
            // numMinutes
            // 
            this.numMinutes.Location = new System.Drawing.Point(87, 20);
            this.numMinutes.Maximum = new decimal(59);
            this.numMinutes.Minimum = new decimal(-59);
            this.numMinutes.Name = "numMinutes";
            this.numMinutes.Size = new System.Drawing.Size(66, 22);
            this.numMinutes.TabIndex = 1;
            // 
            // numSeconds
            // 
            this.numSeconds.Location = new System.Drawing.Point(164, 20);
            this.numSeconds.Maximum = new decimal(59);
            this.numSeconds.Minimum = new decimal(-59);
            this.numSeconds.Name = "numSeconds";
            this.numSeconds.Size = new System.Drawing.Size(66, 22);
            this.numSeconds.TabIndex = 2;
            // 
            // editTime
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.numHours);
            this.Controls.Add(this.numMinutes);
            this.Controls.Add(this.numSeconds);
            this.Menu = this.mainMenu1;
            this.Name = "editTime";
            this.Text = "Time";
            this.Load += new System.EventHandler(this.editTime_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemOK;
        private System.Windows.Forms.NumericUpDown numHours;
        private System.Windows.Forms.NumericUpDown numMinutes;
        private System.Windows.Forms.NumericUpDown numSeconds;
    }
}
