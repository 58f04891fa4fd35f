/*
 * Dialog that collects a picture number and a file path for a ListView. The grid and icon dialogs
 * share it and supply the number check, the file-name-to-number parser and the texts. Every change
 * to the number or the path runs AdjustControls, which shows the first problem found in lblHint
 * and enables OK only when there is none. Choosing a file with the browse button can also fill in
 * the number. Callers read the result through nr and path once the dialog returns OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;


namespace sprntool
{
	/// <summary>
	/// Asks for a picture number and a picture file, for frmAddGrid and frmAddIcon. OK stays
	/// disabled until the number passes is_nr_valid, the file exists and, when adding, the number
	/// is not in the list yet.
	/// </summary>
	public class frmAddPicture : Form
	{
		#region "Закрытые поля                                               "
		private ListView _list;
		private bool _edit;
		private Func<int, bool> _is_nr_valid;
		private Func<string, int> _nr_from_name;
		private string _what;
		private string _what_nom;

		private IContainer components;
		#endregion

		#region "Открытые поля                                               "
		/// <summary>
		/// Read from the typed text rather than Value, which lags behind until the control is
		/// left. Text that is not a number gives -1.
		/// </summary>
		protected int nr
		{
			get
			{
				int nr;
				if (int.TryParse(valNr.Text, out nr)) return nr;
				else return -1;
			}
		}

		protected string path
		{
			// Surrounding spaces are trimmed, so the existence check and the caller both see the
			// bare path.
			get { return valPath.Text.Trim(); }
		}
		#endregion

		#region "Закрытые методы                                             "
		private void AdjustControls()
		{
			int nr = this.nr;
			string hint = "";
			// Checks run in this order and only the first failing one is shown; an empty hint
			// enables OK.
			if (!_is_nr_valid(nr))
				hint = "Недопустимый номер " + _what;
			else if (!_edit && IsNrInList(nr))
				hint = _what_nom + " с таким номером уже есть в списке";
			else if (path.Length == 0)
				hint = "Не выбран файл";
			else if (!File.Exists(path))
				hint = "Файл не найден";
			lblHint.Text = hint;
			btnOK.Enabled = (hint.Length == 0);
		}

		private bool IsNrInList(int nr)
		{
			foreach (ListViewItem item in _list.Items)
			{
				// Compared as text, so an item written "07" would not match 7.
				if (item.Text == nr.ToString()) return true;
			}
			return false;
		}
		#endregion

		#region "Обработчики событий                                         "
		private void valChanged(object sender, EventArgs e)
		{
			AdjustControls();
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = "Файл " + _what;
				dlg.Filter = "Рисунки (*.bmp;*.gif;*.jpg;*.png)|*.bmp;*.gif;*.jpg;*.png";
				dlg.FileName = path;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					valPath.Text = dlg.FileName;
					// A number still at 0 is taken from the file name when that gives a valid one.
					int nr = _nr_from_name(dlg.FileName);
					// Only a number still at 0 is replaced, so a number the user already chose
					// survives browsing.
					if (this.nr == 0 && _is_nr_valid(nr)) valNr.Value = nr;
				}
			}
		}
		#endregion

		#region "Конструктор и деструктор                                    "
		/// <summary>
		/// In edit mode the dialog starts from the list's selected item and accepts any valid
		/// number, because the caller settles duplicates itself. what names the picture in the
		/// texts ("разметки"), what_nom is its nominative ("Разметка").
		/// </summary>
		protected frmAddPicture(ListView list, bool edit, Func<int, bool> is_nr_valid,
			Func<string, int> nr_from_name, string what, string what_nom)
		{
			InitializeComponent();
			_list = list;
			_edit = edit;
			_is_nr_valid = is_nr_valid;
			_nr_from_name = nr_from_name;
			_what = what;
			_what_nom = what_nom;
			this.lblNr.Text = "Номер " + what;
			this.Text = "Добавление " + what;
			// Column 1 of the selected item holds the path; a number that does not parse or is
			// invalid leaves valNr at its default.
			if (edit && list.SelectedItems.Count > 0)
			{
				ListViewItem item = list.SelectedItems[0];
				int nr;
				if (int.TryParse(item.Text, out nr) && is_nr_valid(nr)) valNr.Value = nr;
				valPath.Text = item.SubItems[1].Text;
				this.Text = "Изменение " + what;
			}
			// Runs once at the end so that the hint and the OK state match the starting values
			// before the dialog is shown.
			AdjustControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region "Представление                                               "
		#region " Автоматически сгенерированный код                           "
		private System.Windows.Forms.Label lblNr;
		private System.Windows.Forms.NumericUpDown valNr;
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.TextBox valPath;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Label lblHint;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private void InitializeComponent()
		{
			this.lblNr = new System.Windows.Forms.Label();
			this.valNr = new System.Windows.Forms.NumericUpDown();
			this.lblPath = new System.Windows.Forms.Label();
			this.valPath = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.lblHint = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.valNr)).BeginInit();
			this.SuspendLayout();
			//
			//lblNr
			//
			this.lblNr.Location = new System.Drawing.Point(12, 12);
			this.lblNr.Name = "lblNr";
			this.lblNr.Size = new System.Drawing.Size(112, 20);
			this.lblNr.TabIndex = 0;
			this.lblNr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//valNr
			//
			this.valNr.Location = new System.Drawing.Point(130, 12);
			this.valNr.Maximum = new decimal(new int[] {
			36,
			0,
			0,
			0});
			this.valNr.Name = "valNr";
			this.valNr.Size = new System.Drawing.Size(60, 20);
			this.valNr.TabIndex = 1;
			this.valNr.ValueChanged += new System.EventHandler(this.valChanged);
			this.valNr.TextChanged += new System.EventHandler(this.valChanged);
			//
			//lblPath
			//
			this.lblPath.Location = new System.Drawing.Point(12, 40);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(112, 20);
			this.lblPath.TabIndex = 2;
			this.lblPath.Text = "Файл рисунка";
			this.lblPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//valPath
			//
			this.valPath.Location = new System.Drawing.Point(130, 40);
			this.valPath.Name = "valPath";
			this.valPath.Size = new System.Drawing.Size(288, 20);
			this.valPath.TabIndex = 3;
			this.valPath.TextChanged += new System.EventHandler(this.valChanged);
			//
			//btnBrowse
			//
			this.btnBrowse.Location = new System.Drawing.Point(424, 39);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(30, 22);
			this.btnBrowse.TabIndex = 4;
			this.btnBrowse.Text = "...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			//
			//lblHint
			//
			this.lblHint.ForeColor = System.Drawing.Color.DarkRed;
			this.lblHint.Location = new System.Drawing.Point(12, 68);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(442, 20);
			this.lblHint.TabIndex = 5;
			this.lblHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(138, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 25);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(238, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 25);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			//frmAddPicture
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(466, 133);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblHint);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.valPath);
			this.Controls.Add(this.lblPath);
			this.Controls.Add(this.valNr);
			this.Controls.Add(this.lblNr);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAddPicture";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.valNr)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
