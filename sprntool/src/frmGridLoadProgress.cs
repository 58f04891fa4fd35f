using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;


namespace sprntool
{
	/// <summary>
	/// Modal progress of a transfer to or from the device. It has no buttons and no control box:
	/// only End, called from the transfer callbacks, closes it.
	/// </summary>
	public class frmGridLoadProgress : Form
	{
		#region "Закрытые поля                                               "
		private bool _ended;
		private DialogResult _result;

		private IContainer components;
		#endregion

		#region "Открытые методы                                             "
		public void SetMessageFromFileInfo(FileInfo fi)
		{
			lblMessage.Text = String.Format("Передача файла {0}", fi.Name);
		}

		public void UpdateProgress(int n)
		{
			pbProgress.Value = Math.Max(pbProgress.Minimum, Math.Min(n, pbProgress.Maximum));
		}

		/// <summary>
		/// May come before ShowDialog starts (ShowDialog resets DialogResult), so the result is
		/// kept and applied again in OnLoad.
		/// </summary>
		public void End(DialogResult result)
		{
			_ended = true;
			_result = result;
			this.DialogResult = result;
		}
		#endregion

		#region "Обработчики событий                                         "
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (_ended) this.DialogResult = _result;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Alt+F4 must not end the dialog while the transfer is still running.
			if (!_ended && e.CloseReason == CloseReason.UserClosing) e.Cancel = true;
			base.OnFormClosing(e);
		}
		#endregion

		#region "Конструктор и деструктор                                    "
		/// <summary>
		/// A null message leaves the label empty. The bar runs from 0 to total.
		/// </summary>
		public frmGridLoadProgress(string title, string message, int total)
		{
			InitializeComponent();
			this.Text = title;
			lblMessage.Text = message ?? "";
			pbProgress.Maximum = Math.Max(0, total);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region "Представление                                               "
		#region " Автоматически сгенерированный код                           "
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.ProgressBar pbProgress;

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			//
			//lblMessage
			//
			this.lblMessage.AutoEllipsis = true;
			this.lblMessage.Location = new System.Drawing.Point(12, 9);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(376, 20);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//pbProgress
			//
			this.pbProgress.Location = new System.Drawing.Point(12, 35);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(376, 23);
			this.pbProgress.TabIndex = 1;
			//
			//frmGridLoadProgress
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(400, 70);
			this.ControlBox = false;
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.lblMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmGridLoadProgress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Передача данных";
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
