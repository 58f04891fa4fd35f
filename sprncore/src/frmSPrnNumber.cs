/*
 * Modal dialog for choosing a number from 1 to 9999, returned through number after OK.
 */
using System;
using System.Windows.Forms;

namespace sprncore {
    public partial class frmSPrnNumber : Form {
        #region Properties

        private uint _number;
        public UInt32 number { get { return _number; } }

        #endregion //Properties

        #region UI Event Handler

        private void btnOK_Click (object sender, EventArgs e) {
            // Only OK stores the value, so after Cancel number stays 0.
            _number = (uint) valNumber.Value;
            DialogResult = (sender as Button).DialogResult;
        }

        #endregion //UI Event Handler

        #region Constructor

        public frmSPrnNumber (uint number = 1) {
            InitializeComponent ();
            // Values outside 1..9999, including 0, make NumericUpDown throw.
            valNumber.Value = number;
        }

        #endregion //Constructor
    }
}
