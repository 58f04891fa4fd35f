/*
 * Dialog that picks which sectors of an RFID tag to read: either all of them as a dump, or a
 * first-to-last range. The constructor validates the tag type and the range against the tag's
 * sector count, throwing on bad input. It then loads the spinners. The two ValueChanged handlers
 * keep first no greater than last and both inside the tag, and the getters report the whole tag in
 * dump mode.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using sprncore;


namespace sprntool
{
	public class frmRfidSectors : Form
	{
		#region "Закрытые поля                                               "
		/// <summary>
		/// Sector count for the tag type passed to the constructor; valid sector numbers run from 0
		/// to _max_sectors - 1.
		/// </summary>
		private int _max_sectors;
		
		private IContainer components;
		#endregion

		#region "Открытые поля                                               "
		/// <summary>
		/// In dump mode, the spinner values are ignored and the whole tag is reported: with
		/// _max_sectors of 16, the range is 0 to 15.
		/// </summary>
		public int first_sector
		{
			get
			{
				if (rbtDump.Checked) return 0;
				else return (int) valFirstSector.Value;
			}
		}

		public int last_sector
		{
			get
			{
				if (rbtDump.Checked) return _max_sectors - 1;
				else return (int) valLastSector.Value;
			}
		}
		
		public bool dump
		{
			get { return rbtDump.Checked; }
		}
		#endregion
		
		#region "Закрытые методы                                             "
		private void AdjustControls()
		{
			bool sectors = rbtSectors.Checked;
			lblFirstSector.Enabled = sectors;
			valFirstSector.Enabled = sectors;
			lblLastSector.Enabled = sectors;
			valLastSector.Enabled = sectors;
		}
		#endregion

		#region "Обработчики событий                                         "
		private void rbtCheckedChanged(object sender, EventArgs e)
		{
			AdjustControls();
		}

		/// <summary>
		/// Clamps first to the last tag sector and then down to last. Assigning Value raises this
		/// event again, and that second call finds nothing to change.
		/// </summary>
		private void valFirstSector_ValueChanged(object sender, EventArgs e)
		{
			if (valFirstSector.Value > _max_sectors - 1) valFirstSector.Value = _max_sectors - 1;
			if (valFirstSector.Value > valLastSector.Value) valFirstSector.Value = valLastSector.Value;
		}
		
		/// <summary>
		/// Mirror of the first handler: clamps last to the tag and then up to first.
		/// </summary>
		private void valLastSector_ValueChanged(object sender, EventArgs e)
		{
			if (valLastSector.Value > _max_sectors - 1) valLastSector.Value = _max_sectors - 1;
			if (valLastSector.Value < valFirstSector.Value) valLastSector.Value = valFirstSector.Value;
		}
		#endregion
		
		#region "Конструктор и деструктор                                    "
		/// <summary>
		/// Bad arguments throw instead of being clamped, so a wrong range from the caller is
		/// reported rather than silently changed.
		/// </summary>
		public frmRfidSectors(byte rfid_type, bool dump, int first_sector, int last_sector)
		{
	   		InitializeComponent();
	   		
	   		if (!RfidType.IsKnownType(rfid_type))
	   		{
	   			throw new ArgumentOutOfRangeException("Неизвестный тип метки RFID.");
	   		}
	   		
	   		if (first_sector > last_sector)
	   		{
	   			throw new ArgumentException("Номер начального сектора больше номера конечного.");
	   		}
	   		
	   		_max_sectors = MifareMetrics.GetNrSectors(rfid_type);
	   		if (first_sector < 0 || first_sector >= _max_sectors)
	   		{
	   			string msg = string.Format("Недопустимое значение номера начального сектора: {0}.", first_sector);
	   			throw new ArgumentOutOfRangeException(msg);
	   		}
	   		
	   		if (last_sector < 0 || last_sector >= _max_sectors)
	   		{
	   			string msg = string.Format("Недопустимое значение номера конечного сектора: {0}.", last_sector);
	   			throw new ArgumentOutOfRangeException(msg);
	   		}

	   		rbtDump.Checked = dump;
	   		rbtSectors.Checked = !dump;
	   		if (dump)
	   		{
	   			valFirstSector.Value = 0;
	   			valLastSector.Value = _max_sectors - 1;
	   		}
	   		else
	   		{
	   			// Last is set before first because first's handler clamps it to last. With both
	   			// spinners at 0, setting first to 3 before last to 7 would leave first at 0.
	   			valLastSector.Value = last_sector;
	   			valFirstSector.Value = first_sector;
	   		}
	   		// When dump is false, the radios keep their designer state and raise no event, so the
	   		// spinners' enabled state is set here.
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
		private System.Windows.Forms.Label lblFirstSector;
		private System.Windows.Forms.NumericUpDown valFirstSector;
		private System.Windows.Forms.Label lblLastSector;
		private System.Windows.Forms.NumericUpDown valLastSector;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox grpSectorRange;
		private System.Windows.Forms.RadioButton rbtSectors;
		private System.Windows.Forms.RadioButton rbtDump;
		
		private void InitializeComponent()
		{
			this.lblFirstSector = new System.Windows.Forms.Label();
			this.valFirstSector = new System.Windows.Forms.NumericUpDown();
			this.lblLastSector = new System.Windows.Forms.Label();
			this.valLastSector = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpSectorRange = new System.Windows.Forms.GroupBox();
			this.rbtSectors = new System.Windows.Forms.RadioButton();
			this.rbtDump = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.valFirstSector)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.valLastSector)).BeginInit();
			this.grpSectorRange.SuspendLayout();
			this.SuspendLayout();
			//
			//lblFirstSector
			//
			this.lblFirstSector.Location = new System.Drawing.Point(5, 58);
			this.lblFirstSector.Name = "lblFirstSector";
			this.lblFirstSector.Size = new System.Drawing.Size(106, 20);
			this.lblFirstSector.TabIndex = 0;
			this.lblFirstSector.Tag = "";
			this.lblFirstSector.Text = "Начальный сектор";
			this.lblFirstSector.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//valFirstSector
			//
			this.valFirstSector.Location = new System.Drawing.Point(116, 58);
			this.valFirstSector.Name = "valFirstSector";
			this.valFirstSector.Size = new System.Drawing.Size(52, 20);
			this.valFirstSector.TabIndex = 1;
			this.valFirstSector.ValueChanged += new System.EventHandler(this.valFirstSector_ValueChanged);
			//
			//lblLastSector
			//
			this.lblLastSector.Location = new System.Drawing.Point(192, 58);
			this.lblLastSector.Name = "lblLastSector";
			this.lblLastSector.Size = new System.Drawing.Size(106, 20);
			this.lblLastSector.TabIndex = 2;
			this.lblLastSector.Text = "Конечный сектор";
			this.lblLastSector.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//valLastSector
			//
			this.valLastSector.Location = new System.Drawing.Point(304, 58);
			this.valLastSector.Name = "valLastSector";
			this.valLastSector.Size = new System.Drawing.Size(52, 20);
			this.valLastSector.TabIndex = 3;
			this.valLastSector.ValueChanged += new System.EventHandler(this.valLastSector_ValueChanged);
			//
			//btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(80, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(106, 25);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(192, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(106, 25);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			//grpSectorRange
			//
			this.grpSectorRange.Controls.Add(this.rbtSectors);
			this.grpSectorRange.Controls.Add(this.rbtDump);
			this.grpSectorRange.Controls.Add(this.lblLastSector);
			this.grpSectorRange.Controls.Add(this.valLastSector);
			this.grpSectorRange.Controls.Add(this.lblFirstSector);
			this.grpSectorRange.Controls.Add(this.valFirstSector);
			this.grpSectorRange.Location = new System.Drawing.Point(7, 6);
			this.grpSectorRange.Name = "grpSectorRange";
			this.grpSectorRange.Size = new System.Drawing.Size(366, 85);
			this.grpSectorRange.TabIndex = 6;
			this.grpSectorRange.TabStop = false;
			this.grpSectorRange.Text = "Диапазон секторов для чтения";
			//
			//rbtSectors
			//
			this.rbtSectors.Checked = true;
			this.rbtSectors.Location = new System.Drawing.Point(9, 39);
			this.rbtSectors.Name = "rbtSectors";
			this.rbtSectors.Size = new System.Drawing.Size(347, 17);
			this.rbtSectors.TabIndex = 1;
			this.rbtSectors.TabStop = true;
			this.rbtSectors.Tag = "Sectors";
			this.rbtSectors.Text = "Выбранные сектора";
			this.rbtSectors.UseVisualStyleBackColor = true;
			this.rbtSectors.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//rbtDump
			//
			this.rbtDump.Location = new System.Drawing.Point(9, 17);
			this.rbtDump.Name = "rbtDump";
			this.rbtDump.Size = new System.Drawing.Size(347, 17);
			this.rbtDump.TabIndex = 0;
			this.rbtDump.Tag = "Sectors";
			this.rbtDump.Text = "Все сектора (аналогично дампу ПАК РМК)";
			this.rbtDump.UseVisualStyleBackColor = true;
			this.rbtDump.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//frmRfidSectors
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(379, 132);
			this.Controls.Add(this.grpSectorRange);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmRfidSectors";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Сектора для чтения";
			((System.ComponentModel.ISupportInitialize)(this.valFirstSector)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.valLastSector)).EndInit();
			this.grpSectorRange.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
   }
}
