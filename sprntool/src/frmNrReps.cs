/*
 * A fixed-size dialog for choosing a whole-number count of at least 1. The caller passes a caption
 * and a starting value, shows the dialog, and reads nr_reps after OK. Enter and Escape act as the
 * OK and Cancel buttons, whose dialog results close it.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace sprntool
{
	public class frmNrReps : Form
	{
		private IContainer components;

		public int nr_reps
		{
			get
			{
				// Never below 1, because the control's minimum is 1.
				return (int) valNrReps.Value;
			}
		}
		
		
		public frmNrReps(string title, int nr_reps = 1)
		{
			// Must run first, because it creates valNrReps, which the constructor then sets.
			InitializeComponent();
			// The caption passed in replaces the designer's default title.
			this.Text = title;
			// The control's minimum is 1, so a requested count below 1 is not clamped and makes
			// the assignment throw.
			valNrReps.Value = nr_reps;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);			
		}
		#region " Автоматически сгенерированный код                           "
		private Label lblNrReps;
		private NumericUpDown valNrReps;
		private Button btnOK;
		private Button btnCancel;
		
		/// <summary>
		/// Minimum and Value both start at 1, and Maximum keeps the NumericUpDown default.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmNrReps));
			this.lblNrReps = new Label();
			this.valNrReps = new NumericUpDown();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.valNrReps.BeginInit();
			this.SuspendLayout();
			//
			//lblNrReps
			//
			this.lblNrReps.Location = new System.Drawing.Point(12, 9);
			this.lblNrReps.Name = "lblNrReps";
			this.lblNrReps.Size = new System.Drawing.Size(125, 16);
			this.lblNrReps.TabIndex = 0;
			this.lblNrReps.Text = "Количество повторов";
			this.lblNrReps.TextAlign = ContentAlignment.MiddleRight;
			//
			//valNrReps
			//
			this.valNrReps.Location = new System.Drawing.Point(143, 7);
			this.valNrReps.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.valNrReps.Name = "valNrReps";
			this.valNrReps.Size = new Size(65, 20);
			this.valNrReps.TabIndex = 1;
			this.valNrReps.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			//
			//btnOK
			//
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(24, 45);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(90, 25);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(120, 45);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(90, 25);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			//frmNrReps
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6.0f, 13.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(234, 82);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.valNrReps);
			this.Controls.Add(this.lblNrReps);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((Icon)resources.GetObject("$this.Icon"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmNrReps";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Количество повторов теста";
			this.valNrReps.EndInit();
			this.ResumeLayout(false);
		}
		
		#endregion
	}
}
