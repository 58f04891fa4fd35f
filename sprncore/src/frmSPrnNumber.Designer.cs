namespace sprncore {
    partial class frmSPrnNumber {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent () {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (frmSPrnNumber));
            this.grpNumber = new System.Windows.Forms.GroupBox ();
            this.lblNumber = new System.Windows.Forms.Label ();
            this.valNumber = new System.Windows.Forms.NumericUpDown ();
            this.btnCancel = new System.Windows.Forms.Button ();
            this.btnOK = new System.Windows.Forms.Button ();
            this.grpNumber.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize) (this.valNumber)).BeginInit ();
            this.SuspendLayout ();
            //
            // grpNumber
            //
            this.grpNumber.Controls.Add (this.lblNumber);
            this.grpNumber.Controls.Add (this.valNumber);
            this.grpNumber.Location = new System.Drawing.Point (10, 9);
            this.grpNumber.Name = "grpNumber";
            this.grpNumber.Size = new System.Drawing.Size (299, 47);
            this.grpNumber.TabIndex = 0;
            this.grpNumber.TabStop = false;
            this.grpNumber.Text = "Заводской номер БПУ";
            //
            // lblNumber
            //
            this.lblNumber.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.lblNumber.Location = new System.Drawing.Point (65, 15);
            this.lblNumber.Name = "lblNumber";
            this.lblNumber.Size = new System.Drawing.Size (95, 20);
            this.lblNumber.TabIndex = 1;
            this.lblNumber.Text = "2118748020";
            this.lblNumber.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //
            // valNumber
            //
            this.valNumber.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.valNumber.Location = new System.Drawing.Point (160, 17);
            this.valNumber.Maximum = new decimal (new int[] { 9999, 0, 0, 0 });
            this.valNumber.Minimum = new decimal (new int[] { 1, 0, 0, 0 });
            this.valNumber.Name = "valNumber";
            this.valNumber.Size = new System.Drawing.Size (60, 20);
            this.valNumber.TabIndex = 2;
            this.valNumber.Value = new decimal (new int[] { 1, 0, 0, 0 });
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point (161, 62);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size (90, 25);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // btnOK
            //
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point (65, 62);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size (90, 25);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler (this.btnOK_Click);
            //
            // frmSPrnNumber
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size (319, 97);
            this.Controls.Add (this.btnCancel);
            this.Controls.Add (this.btnOK);
            this.Controls.Add (this.grpNumber);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSPrnNumber";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Установка заводского номера БПУ";
            this.grpNumber.ResumeLayout (false);
            ((System.ComponentModel.ISupportInitialize) (this.valNumber)).EndInit ();
            this.ResumeLayout (false);
        }

        #endregion

        private System.Windows.Forms.GroupBox grpNumber;
        private System.Windows.Forms.Label lblNumber;
        private System.Windows.Forms.NumericUpDown valNumber;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
    }
}
