/*
 * Dialog that chooses an RFID key type (A or B), a key location (Transport, User or Special) and,
 * where needed, a six-byte key typed as 12 hex digits. The constructor loads the initial state
 * through SetData. Every radio or text change recalculates whether OK is allowed. Pressing OK
 * copies the controls into the read-only properties through GetData before the caller reads them.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using sprncore;


namespace sprntool
{
	public class frmRfidKey : System.Windows.Forms.Form
	{
		#region "Открытые поля                                               "
		private RfidKeyType _key_type;
		private RfidKeyLocation _key_location;
		
		public RfidKeyType key_type
		{
			get { return _key_type; }
		}
		
		public RfidKeyLocation key_location
		{
			get { return _key_location; }
		}
		
		/// <summary>
		/// Null while a Transport or User key is being set, since the text box is disabled then;
		/// otherwise the bytes parsed by GetData.
		/// </summary>
		public byte[] key
		{
			get
			{
				if (_to_be_set && _key_location != RfidKeyLocation.Special) return null;
				else return _key;
			}
		}
		#endregion
		
		#region "Закрытые поля                                               "
		/// <summary>
		/// Filled in place by GetData; the key getter hands out this same array.
		/// </summary>
		private byte[] _key = new byte[6];
		/// <summary>
		/// True while choosing a key to set, where only Special takes typed text; false disables
		/// Special and makes every location need typed text.
		/// </summary>
		private bool _to_be_set = true;
		#endregion

		#region "Закрытые методы                                             "
		/// <summary>
		/// Accepts exactly 12 hex digits in either case; null and other lengths fail. ASCII
		/// encoding turns non-ASCII characters into '?', which fails the test.
		/// </summary>
		private bool IsValidKey(String txt)
		{
			bool is_valid = false;
			
			if (txt != null && txt.Length == 12)
			{
				is_valid = true;
				byte[] ba = System.Text.Encoding.ASCII.GetBytes(txt);
				foreach (byte b in ba)
				{
					if (!(b >= '0' && b <= '9' || b >= 'A' && b <= 'F' || b >= 'a' && b <= 'f'))
					{
						is_valid = false;
						break;
					}
				}
			}

			return is_valid;
		}
		
		/// <summary>
		/// In set mode, Transport allows OK only with type A. In the other mode, Transport with B
		/// is refused, and every other choice needs a valid key text.
		/// </summary>
		private void AdjustControls()
		{
			if (_to_be_set)
			{
				if (rbtKeySpecial.Checked)
				{
					valKey.Enabled = true;
					btnOK.Enabled = IsValidKey(valKey.Text);
				}
				else
				{
					valKey.Enabled = false;
					if (rbtKeyTransport.Checked) btnOK.Enabled = rbtKeyA.Checked;
					else btnOK.Enabled = true;
				}
			}
			else
			{
				if (rbtKeyTransport.Checked && rbtKeyB.Checked) btnOK.Enabled = false;
				else btnOK.Enabled = IsValidKey(valKey.Text);
			}
		}
		
		private void GetData()
		{
			// The text is parsed exactly when OK required it to be valid; in set mode with
			// Transport or User it is ignored.
			bool is_special = !_to_be_set || rbtKeySpecial.Checked;
			
			if (rbtKeyA.Checked) _key_type = RfidKeyType.A;
			else _key_type = RfidKeyType.B;
			
			if (rbtKeyTransport.Checked) _key_location = RfidKeyLocation.Transport;
			else if (rbtKeyUser.Checked) _key_location = RfidKeyLocation.User;
			else _key_location = RfidKeyLocation.Special;
			
			if (is_special)
			{
				int k = 0;
				byte b = 0;
				string str = valKey.Text;
				// Each digit becomes 0 to 15: '7' gives 55-48=7; 'C' gives 67-48=19, minus 7 is
				// 12; 'c' gives 99-48=51, minus 7 is 44, minus 32 is 12. Every second digit
				// completes a byte, so "1FC0" yields 0x1F then 0xC0, and 12 digits fill all six
				// bytes.
				for (int i = 0; i < str.Length; i++)
				{
					byte d = (byte) str[i];
					d -= 48;
					if (d > 9)
					{
						d -= 7;
						if (d > 15) d -= 32;
					}
					
					b <<= 4;
					b |= d;
					if (i % 2 == 1)
					{
						_key[k++] = b;
						b = 0;
					}
				}
			}
		}
		
		private void SetData(RfidKeyType key_type, RfidKeyLocation key_location, byte[] key, bool to_be_set)
		{
			this._to_be_set = to_be_set;
			rbtKeySpecial.Enabled = to_be_set;
			if (key_type == RfidKeyType.A) rbtKeyA.Checked = true;
			else rbtKeyB.Checked = true;
			if (key_location == RfidKeyLocation.Transport) rbtKeyTransport.Checked = true;
			else if (key_location == RfidKeyLocation.User) rbtKeyUser.Checked = true;
			else rbtKeySpecial.Checked = true;
			// The text is shown only where the key getter would return bytes and the given key has
			// six of them; otherwise the box is cleared.
			if (to_be_set && key_location != RfidKeyLocation.Special || key == null || key.Length != 6)
			{
				valKey.Text = string.Empty;
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(12, 12);
				foreach (byte b in key) sb.AppendFormat("{0:X2}", b);
				valKey.Text = sb.ToString();
			}
			// No event fires when neither the radios nor the text change, so the OK state is
			// computed here explicitly.
			AdjustControls();
		}
		#endregion
		
		#region "Обработчики событий                                         "
		private void rbtCheckedChanged(object sender, EventArgs e)
		{
			AdjustControls();
		}
		
		private void valKey_TextChanged(object sender, EventArgs e)
		{
			AdjustControls();
		}
		
		private void btnOK_Click(object sender, EventArgs e)
		{
			// Runs before the dialog closes with OK, so the properties match the controls when the
			// caller reads them.
			GetData();
		}
		#endregion
		
		#region "Конструктор и деструктор                                    "
		public frmRfidKey(RfidKeyType key_type, RfidKeyLocation key_location, byte[] key, bool to_be_set = true)
		{
			InitializeComponent();
			SetData(key_type, key_location, key, to_be_set);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		
		#region "Представление                                               "
        #region " Автоматически сгенерированный код                           "
		// Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.GroupBox grpKeyType;
		private System.Windows.Forms.RadioButton rbtKeyB;
		private System.Windows.Forms.RadioButton rbtKeyA;
		private System.Windows.Forms.GroupBox grpKeyValue;
		private System.Windows.Forms.TextBox valKey;
		private System.Windows.Forms.RadioButton rbtKeySpecial;
		private System.Windows.Forms.RadioButton rbtKeyUser;
		private System.Windows.Forms.RadioButton rbtKeyTransport;
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRfidKey));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.grpKeyType = new System.Windows.Forms.GroupBox();
			this.rbtKeyB = new System.Windows.Forms.RadioButton();
			this.rbtKeyA = new System.Windows.Forms.RadioButton();
			this.grpKeyValue = new System.Windows.Forms.GroupBox();
			this.valKey = new System.Windows.Forms.TextBox();
			this.rbtKeySpecial = new System.Windows.Forms.RadioButton();
			this.rbtKeyUser = new System.Windows.Forms.RadioButton();
			this.rbtKeyTransport = new System.Windows.Forms.RadioButton();
			this.grpKeyType.SuspendLayout();
			this.grpKeyValue.SuspendLayout();
			this.SuspendLayout();
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(212, 85);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(100, 30);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			//btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(93, 85);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(100, 30);
			this.btnOK.TabIndex = 7;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			//grpKeyType
			//
			this.grpKeyType.Controls.Add(this.rbtKeyB);
			this.grpKeyType.Controls.Add(this.rbtKeyA);
			this.grpKeyType.Location = new System.Drawing.Point(9, 7);
			this.grpKeyType.Name = "grpKeyType";
			this.grpKeyType.Size = new System.Drawing.Size(52, 72);
			this.grpKeyType.TabIndex = 9;
			this.grpKeyType.TabStop = false;
			this.grpKeyType.Text = "Тип";
			//
			//rbtKeyB
			//
			this.rbtKeyB.Location = new System.Drawing.Point(6, 43);
			this.rbtKeyB.Name = "rbtKeyB";
			this.rbtKeyB.Size = new System.Drawing.Size(35, 18);
			this.rbtKeyB.TabIndex = 1;
			this.rbtKeyB.Tag = "KeyType";
			this.rbtKeyB.Text = "B";
			this.rbtKeyB.UseVisualStyleBackColor = true;
			this.rbtKeyB.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//rbtKeyA
			//
			this.rbtKeyA.Checked = true;
			this.rbtKeyA.Location = new System.Drawing.Point(6, 19);
			this.rbtKeyA.Name = "rbtKeyA";
			this.rbtKeyA.Size = new System.Drawing.Size(35, 18);
			this.rbtKeyA.TabIndex = 0;
			this.rbtKeyA.TabStop = true;
			this.rbtKeyA.Tag = "KeyType";
			this.rbtKeyA.Text = "A";
			this.rbtKeyA.UseVisualStyleBackColor = true;
			this.rbtKeyA.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//grpKeyValue
			//
			this.grpKeyValue.Controls.Add(this.valKey);
			this.grpKeyValue.Controls.Add(this.rbtKeySpecial);
			this.grpKeyValue.Controls.Add(this.rbtKeyUser);
			this.grpKeyValue.Controls.Add(this.rbtKeyTransport);
			this.grpKeyValue.Location = new System.Drawing.Point(67, 7);
			this.grpKeyValue.Name = "grpKeyValue";
			this.grpKeyValue.Size = new System.Drawing.Size(330, 72);
			this.grpKeyValue.TabIndex = 10;
			this.grpKeyValue.TabStop = false;
			this.grpKeyValue.Text = "Значение ключа";
			//
			//valKey
			//
			this.valKey.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.valKey.Location = new System.Drawing.Point(6, 43);
			this.valKey.MaxLength = 12;
			this.valKey.Name = "valKey";
			this.valKey.Size = new System.Drawing.Size(315, 20);
			this.valKey.TabIndex = 3;
			this.valKey.TextChanged += new System.EventHandler(this.valKey_TextChanged);
			//
			//rbtKeySpecial
			//
			this.rbtKeySpecial.Location = new System.Drawing.Point(251, 19);
			this.rbtKeySpecial.Name = "rbtKeySpecial";
			this.rbtKeySpecial.Size = new System.Drawing.Size(70, 17);
			this.rbtKeySpecial.TabIndex = 2;
			this.rbtKeySpecial.Tag = "KeyValue";
			this.rbtKeySpecial.Text = "Особый";
			this.rbtKeySpecial.UseVisualStyleBackColor = true;
			this.rbtKeySpecial.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//rbtKeyUser
			//
			this.rbtKeyUser.Location = new System.Drawing.Point(116, 19);
			this.rbtKeyUser.Name = "rbtKeyUser";
			this.rbtKeyUser.Size = new System.Drawing.Size(125, 17);
			this.rbtKeyUser.TabIndex = 1;
			this.rbtKeyUser.Tag = "KeyValue";
			this.rbtKeyUser.Text = "Пользовательский";
			this.rbtKeyUser.UseVisualStyleBackColor = true;
			this.rbtKeyUser.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//rbtKeyTransport
			//
			this.rbtKeyTransport.Checked = true;
			this.rbtKeyTransport.Location = new System.Drawing.Point(6, 19);
			this.rbtKeyTransport.Name = "rbtKeyTransport";
			this.rbtKeyTransport.Size = new System.Drawing.Size(100, 17);
			this.rbtKeyTransport.TabIndex = 0;
			this.rbtKeyTransport.TabStop = true;
			this.rbtKeyTransport.Tag = "KeyValue";
			this.rbtKeyTransport.Text = "Транспортный";
			this.rbtKeyTransport.UseVisualStyleBackColor = true;
			this.rbtKeyTransport.CheckedChanged += new System.EventHandler(this.rbtCheckedChanged);
			//
			//frmRfidKey
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(404, 127);
			this.Controls.Add(this.grpKeyValue);
			this.Controls.Add(this.grpKeyType);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmRfidKey";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Ключ для работы с RFID";
			this.grpKeyType.ResumeLayout(false);
			this.grpKeyValue.ResumeLayout(false);
			this.grpKeyValue.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
