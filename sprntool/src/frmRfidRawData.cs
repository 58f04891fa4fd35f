using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace sprntool
{
	/// <summary>
	/// Shows the hex dump of an RFID read, read-only, in a fixed-width font.
	/// </summary>
	public class frmRfidRawData : Form
	{
		#region "Закрытые поля                                               "
		private IContainer components;
		#endregion

		#region "Конструктор и деструктор                                    "
		public frmRfidRawData(string text)
		{
			InitializeComponent();
			valData.Text = text;
			// Leaves the dump unselected with the caret at its start.
			valData.Select(0, 0);
		}

		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it stays null in this form and the
			// null check keeps Dispose from throwing.
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region "Представление                                               "
		#region " Автоматически сгенерированный код                           "
		private System.Windows.Forms.TextBox valData;
		private System.Windows.Forms.Button btnClose;

		private void InitializeComponent()
		{
			this.valData = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//valData
			//
			this.valData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.valData.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.valData.Location = new System.Drawing.Point(12, 12);
			this.valData.Multiline = true;
			this.valData.Name = "valData";
			this.valData.ReadOnly = true;
			this.valData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.valData.Size = new System.Drawing.Size(600, 380);
			this.valData.TabIndex = 1;
			this.valData.WordWrap = false;
			//
			//btnClose
			//
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(522, 400);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(90, 25);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Закрыть";
			this.btnClose.UseVisualStyleBackColor = true;
			//
			//frmRfidRawData
			//
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(624, 437);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.valData);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "frmRfidRawData";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Данные метки RFID";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
