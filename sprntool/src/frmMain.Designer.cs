namespace sprntool
{
    partial class frmMain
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.lblSprnCom = new System.Windows.Forms.Label();
            this.cbxSprnCom = new System.Windows.Forms.ComboBox();
            this.btnExit = new System.Windows.Forms.Button();
            this.tbcMain = new System.Windows.Forms.TabControl();
            this.tabOperations = new System.Windows.Forms.TabPage();
            this.btnPrintCheque = new System.Windows.Forms.Button();
            this.btnStatus = new System.Windows.Forms.Button();
            this.btnSendFile = new System.Windows.Forms.Button();
            this.btnPrintTicket = new System.Windows.Forms.Button();
            this.btnReadNumber = new System.Windows.Forms.Button();
            this.btnInit = new System.Windows.Forms.Button();
            this.tabSettings = new System.Windows.Forms.TabPage();
            this.btnWriteSettings = new System.Windows.Forms.Button();
            this.btnReadSettings = new System.Windows.Forms.Button();
            this.lblInterline = new System.Windows.Forms.Label();
            this.valInterline = new System.Windows.Forms.NumericUpDown();
            this.valFirstLineOffs = new System.Windows.Forms.NumericUpDown();
            this.lblFirstLineOffs = new System.Windows.Forms.Label();
            this.valLeftOffs = new System.Windows.Forms.NumericUpDown();
            this.valBlankNrOffs = new System.Windows.Forms.NumericUpDown();
            this.lblLeftOffs = new System.Windows.Forms.Label();
            this.lblBlankNrOffs = new System.Windows.Forms.Label();
            this.valBlankWidth = new System.Windows.Forms.NumericUpDown();
            this.lblBlankWidth = new System.Windows.Forms.Label();
            this.valBlankLen = new System.Windows.Forms.NumericUpDown();
            this.lblBlankLen = new System.Windows.Forms.Label();
            this.tabRFID = new System.Windows.Forms.TabPage();
            this.btnRfidReadData = new System.Windows.Forms.Button();
            this.btnRfidLoadKey = new System.Windows.Forms.Button();
            this.btnRfidReadMUL = new System.Windows.Forms.Button();
            this.btnRfidReadM4K = new System.Windows.Forms.Button();
            this.btnRfidReadM1K = new System.Windows.Forms.Button();
            this.btnRfidSetKey = new System.Windows.Forms.Button();
            this.btnRfidFind = new System.Windows.Forms.Button();
            this.tabGrids = new System.Windows.Forms.TabPage();
            this.btnGridClear = new System.Windows.Forms.Button();
            this.btnGridFolder = new System.Windows.Forms.Button();
            this.btnLoadGrids = new System.Windows.Forms.Button();
            this.btnGridDel = new System.Windows.Forms.Button();
            this.btnGridAdd = new System.Windows.Forms.Button();
            this.lvwGrids = new System.Windows.Forms.ListView();
            this.colNr = new System.Windows.Forms.ColumnHeader();
            this.colPath = new System.Windows.Forms.ColumnHeader();
            this.tabSPrnGrids = new System.Windows.Forms.TabPage();
            this.btnGridEraseAll = new System.Windows.Forms.Button();
            this.btnGridErase = new System.Windows.Forms.Button();
            this.btnGridUploadAll = new System.Windows.Forms.Button();
            this.btnGridUpload = new System.Windows.Forms.Button();
            this.btnGridLst = new System.Windows.Forms.Button();
            this.lvwSPrnGrids = new System.Windows.Forms.ListView();
            this.colNumber = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.tabIcons = new System.Windows.Forms.TabPage();
            this.btnIconClear = new System.Windows.Forms.Button();
            this.btnIconFolder = new System.Windows.Forms.Button();
            this.btnLoadIcons = new System.Windows.Forms.Button();
            this.btnIconDel = new System.Windows.Forms.Button();
            this.btnIconAdd = new System.Windows.Forms.Button();
            this.lvwIcons = new System.Windows.Forms.ListView();
            this.colIconNr = new System.Windows.Forms.ColumnHeader();
            this.colIconPath = new System.Windows.Forms.ColumnHeader();
            this.tabSPrnIcons = new System.Windows.Forms.TabPage();
            this.btnIconEraseAll = new System.Windows.Forms.Button();
            this.btnIconUploadAll = new System.Windows.Forms.Button();
            this.btnIconUpload = new System.Windows.Forms.Button();
            this.btnIconLst = new System.Windows.Forms.Button();
            this.lvwSPrnIcons = new System.Windows.Forms.ListView();
            this.colIconNumber = new System.Windows.Forms.ColumnHeader();
            this.colIconName = new System.Windows.Forms.ColumnHeader();
            this.colIconSize = new System.Windows.Forms.ColumnHeader();
            this.tabUpdate = new System.Windows.Forms.TabPage();
            this.lblUpdateMsg = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.pbrUpdateProgress = new System.Windows.Forms.ProgressBar();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.valUpdatePath = new System.Windows.Forms.TextBox();
            this.lblUpdatePath = new System.Windows.Forms.Label();
            this.btnFindXPrn = new System.Windows.Forms.Button();
            this.ttMain = new System.Windows.Forms.ToolTip(this.components);
            this.cbxRtsCts = new System.Windows.Forms.CheckBox();
            this.tbcMain.SuspendLayout();
            this.tabOperations.SuspendLayout();
            this.tabSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.valInterline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valFirstLineOffs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valLeftOffs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankNrOffs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankLen)).BeginInit();
            this.tabRFID.SuspendLayout();
            this.tabGrids.SuspendLayout();
            this.tabSPrnGrids.SuspendLayout();
            this.tabIcons.SuspendLayout();
            this.tabSPrnIcons.SuspendLayout();
            this.tabUpdate.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblSprnCom
            // 
            this.lblSprnCom.Location = new System.Drawing.Point(10, 9);
            this.lblSprnCom.Name = "lblSprnCom";
            this.lblSprnCom.Size = new System.Drawing.Size(215, 17);
            this.lblSprnCom.TabIndex = 0;
            this.lblSprnCom.Text = "COM-порт, к которому подключено БПУ";
            this.lblSprnCom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbxSprnCom
            // 
            this.cbxSprnCom.FormattingEnabled = true;
            this.cbxSprnCom.Location = new System.Drawing.Point(231, 7);
            this.cbxSprnCom.Name = "cbxSprnCom";
            this.cbxSprnCom.Size = new System.Drawing.Size(111, 21);
            this.cbxSprnCom.TabIndex = 1;
            this.cbxSprnCom.DropDown += new System.EventHandler(this.cbxSprnCom_DropDown);
            this.cbxSprnCom.TextChanged += new System.EventHandler(this.cbxSprnCom_TextChanged);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(242, 246);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(100, 30);
            this.btnExit.TabIndex = 5;
            this.btnExit.Text = "Выход";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // tbcMain
            // 
            this.tbcMain.Controls.Add(this.tabOperations);
            this.tbcMain.Controls.Add(this.tabSettings);
            this.tbcMain.Controls.Add(this.tabRFID);
            this.tbcMain.Controls.Add(this.tabGrids);
            this.tbcMain.Controls.Add(this.tabSPrnGrids);
            this.tbcMain.Controls.Add(this.tabIcons);
            this.tbcMain.Controls.Add(this.tabSPrnIcons);
            this.tbcMain.Controls.Add(this.tabUpdate);
            this.tbcMain.Location = new System.Drawing.Point(13, 38);
            this.tbcMain.Name = "tbcMain";
            this.tbcMain.SelectedIndex = 0;
            this.tbcMain.Size = new System.Drawing.Size(559, 202);
            this.tbcMain.TabIndex = 4;
            // 
            // tabOperations
            // 
            this.tabOperations.BackColor = System.Drawing.Color.Transparent;
            this.tabOperations.Controls.Add(this.btnPrintCheque);
            this.tabOperations.Controls.Add(this.btnStatus);
            this.tabOperations.Controls.Add(this.btnSendFile);
            this.tabOperations.Controls.Add(this.btnPrintTicket);
            this.tabOperations.Controls.Add(this.btnReadNumber);
            this.tabOperations.Controls.Add(this.btnInit);
            this.tabOperations.Location = new System.Drawing.Point(4, 22);
            this.tabOperations.Name = "tabOperations";
            this.tabOperations.Padding = new System.Windows.Forms.Padding(3);
            this.tabOperations.Size = new System.Drawing.Size(551, 176);
            this.tabOperations.TabIndex = 0;
            this.tabOperations.Text = "Проверка БПУ";
            this.tabOperations.UseVisualStyleBackColor = true;
            // 
            // btnPrintCheque
            // 
            this.btnPrintCheque.Location = new System.Drawing.Point(278, 109);
            this.btnPrintCheque.Name = "btnPrintCheque";
            this.btnPrintCheque.Size = new System.Drawing.Size(180, 30);
            this.btnPrintCheque.TabIndex = 5;
            this.btnPrintCheque.Text = "Печать тестового чека ИПТ";
            this.btnPrintCheque.UseVisualStyleBackColor = true;
            this.btnPrintCheque.Click += new System.EventHandler(this.btnPrintCheque_Click);
            // 
            // btnStatus
            // 
            this.btnStatus.Location = new System.Drawing.Point(278, 37);
            this.btnStatus.Name = "btnStatus";
            this.btnStatus.Size = new System.Drawing.Size(180, 30);
            this.btnStatus.TabIndex = 1;
            this.btnStatus.Text = "Статус БПУ";
            this.btnStatus.UseVisualStyleBackColor = true;
            this.btnStatus.Click += new System.EventHandler(this.btnStatus_Click);
            // 
            // btnSendFile
            // 
            this.btnSendFile.Location = new System.Drawing.Point(278, 73);
            this.btnSendFile.Name = "btnSendFile";
            this.btnSendFile.Size = new System.Drawing.Size(180, 30);
            this.btnSendFile.TabIndex = 3;
            this.btnSendFile.Text = "Передать файл...";
            this.btnSendFile.UseVisualStyleBackColor = true;
            this.btnSendFile.Click += new System.EventHandler(this.btnSendFile_Click);
            // 
            // btnPrintTicket
            // 
            this.btnPrintTicket.Location = new System.Drawing.Point(92, 109);
            this.btnPrintTicket.Name = "btnPrintTicket";
            this.btnPrintTicket.Size = new System.Drawing.Size(180, 30);
            this.btnPrintTicket.TabIndex = 4;
            this.btnPrintTicket.Text = "Печать тестового билета";
            this.btnPrintTicket.UseVisualStyleBackColor = true;
            this.btnPrintTicket.Click += new System.EventHandler(this.btnPrintTicket_Click);
            // 
            // btnReadNumber
            // 
            this.btnReadNumber.Location = new System.Drawing.Point(92, 73);
            this.btnReadNumber.Name = "btnReadNumber";
            this.btnReadNumber.Size = new System.Drawing.Size(180, 30);
            this.btnReadNumber.TabIndex = 2;
            this.btnReadNumber.Text = "Чтение номера бланка";
            this.btnReadNumber.UseVisualStyleBackColor = true;
            this.btnReadNumber.Click += new System.EventHandler(this.btnReadNumber_Click);
            // 
            // btnInit
            // 
            this.btnInit.Location = new System.Drawing.Point(92, 37);
            this.btnInit.Name = "btnInit";
            this.btnInit.Size = new System.Drawing.Size(180, 30);
            this.btnInit.TabIndex = 0;
            this.btnInit.Text = "Инициализация БПУ";
            this.btnInit.UseVisualStyleBackColor = true;
            this.btnInit.Click += new System.EventHandler(this.btnInit_Click);
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.btnWriteSettings);
            this.tabSettings.Controls.Add(this.btnReadSettings);
            this.tabSettings.Controls.Add(this.lblInterline);
            this.tabSettings.Controls.Add(this.valInterline);
            this.tabSettings.Controls.Add(this.valFirstLineOffs);
            this.tabSettings.Controls.Add(this.lblFirstLineOffs);
            this.tabSettings.Controls.Add(this.valLeftOffs);
            this.tabSettings.Controls.Add(this.valBlankNrOffs);
            this.tabSettings.Controls.Add(this.lblLeftOffs);
            this.tabSettings.Controls.Add(this.lblBlankNrOffs);
            this.tabSettings.Controls.Add(this.valBlankWidth);
            this.tabSettings.Controls.Add(this.lblBlankWidth);
            this.tabSettings.Controls.Add(this.valBlankLen);
            this.tabSettings.Controls.Add(this.lblBlankLen);
            this.tabSettings.Location = new System.Drawing.Point(4, 22);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabSettings.Size = new System.Drawing.Size(551, 176);
            this.tabSettings.TabIndex = 3;
            this.tabSettings.Text = "Настройки БПУ";
            this.tabSettings.UseVisualStyleBackColor = true;
            // 
            // btnWriteSettings
            // 
            this.btnWriteSettings.Location = new System.Drawing.Point(278, 140);
            this.btnWriteSettings.Name = "btnWriteSettings";
            this.btnWriteSettings.Size = new System.Drawing.Size(120, 30);
            this.btnWriteSettings.TabIndex = 14;
            this.btnWriteSettings.Text = "Передать в БПУ";
            this.btnWriteSettings.UseVisualStyleBackColor = true;
            this.btnWriteSettings.Click += new System.EventHandler(this.btnWriteSettings_Click);
            // 
            // btnReadSettings
            // 
            this.btnReadSettings.Location = new System.Drawing.Point(152, 140);
            this.btnReadSettings.Name = "btnReadSettings";
            this.btnReadSettings.Size = new System.Drawing.Size(120, 30);
            this.btnReadSettings.TabIndex = 13;
            this.btnReadSettings.Text = "Прочитать из БПУ";
            this.btnReadSettings.UseVisualStyleBackColor = true;
            this.btnReadSettings.Click += new System.EventHandler(this.btnReadSettings_Click);
            // 
            // lblInterline
            // 
            this.lblInterline.Location = new System.Drawing.Point(3, 114);
            this.lblInterline.Name = "lblInterline";
            this.lblInterline.Size = new System.Drawing.Size(381, 18);
            this.lblInterline.TabIndex = 11;
            this.lblInterline.Text = "Межстрочный интервал, 1/8 мм";
            this.lblInterline.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // valInterline
            // 
            this.valInterline.Location = new System.Drawing.Point(390, 113);
            this.valInterline.Maximum = new decimal(new int[] { 240, 0, 0, 0 });
            this.valInterline.Minimum = new decimal(new int[] { 15, 0, 0, 0 });
            this.valInterline.Name = "valInterline";
            this.valInterline.Size = new System.Drawing.Size(72, 20);
            this.valInterline.TabIndex = 12;
            this.valInterline.Value = new decimal(new int[] { 30, 0, 0, 0 });
            // 
            // valFirstLineOffs
            // 
            this.valFirstLineOffs.Location = new System.Drawing.Point(390, 91);
            this.valFirstLineOffs.Maximum = new decimal(new int[] { 80, 0, 0, 0 });
            this.valFirstLineOffs.Minimum = new decimal(new int[] { 4, 0, 0, 0 });
            this.valFirstLineOffs.Name = "valFirstLineOffs";
            this.valFirstLineOffs.Size = new System.Drawing.Size(72, 20);
            this.valFirstLineOffs.TabIndex = 10;
            this.valFirstLineOffs.Value = new decimal(new int[] { 8, 0, 0, 0 });
            // 
            // lblFirstLineOffs
            // 
            this.lblFirstLineOffs.Location = new System.Drawing.Point(3, 92);
            this.lblFirstLineOffs.Name = "lblFirstLineOffs";
            this.lblFirstLineOffs.Size = new System.Drawing.Size(381, 18);
            this.lblFirstLineOffs.TabIndex = 9;
            this.lblFirstLineOffs.Text = "Расстояние от верхнего края бланка до первой строки текста, мм";
            this.lblFirstLineOffs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // valLeftOffs
            // 
            this.valLeftOffs.Location = new System.Drawing.Point(390, 69);
            this.valLeftOffs.Maximum = new decimal(new int[] { 194, 0, 0, 0 });
            this.valLeftOffs.Name = "valLeftOffs";
            this.valLeftOffs.Size = new System.Drawing.Size(72, 20);
            this.valLeftOffs.TabIndex = 8;
            this.valLeftOffs.Value = new decimal(new int[] { 35, 0, 0, 0 });
            // 
            // valBlankNrOffs
            // 
            this.valBlankNrOffs.Location = new System.Drawing.Point(390, 47);
            this.valBlankNrOffs.Maximum = new decimal(new int[] { 196, 0, 0, 0 });
            this.valBlankNrOffs.Minimum = new decimal(new int[] { 20, 0, 0, 0 });
            this.valBlankNrOffs.Name = "valBlankNrOffs";
            this.valBlankNrOffs.Size = new System.Drawing.Size(72, 20);
            this.valBlankNrOffs.TabIndex = 6;
            this.valBlankNrOffs.Value = new decimal(new int[] { 48, 0, 0, 0 });
            // 
            // lblLeftOffs
            // 
            this.lblLeftOffs.Location = new System.Drawing.Point(3, 70);
            this.lblLeftOffs.Name = "lblLeftOffs";
            this.lblLeftOffs.Size = new System.Drawing.Size(381, 18);
            this.lblLeftOffs.TabIndex = 7;
            this.lblLeftOffs.Text = "Расстояние от левого края бланка до начала текста, мм";
            this.lblLeftOffs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBlankNrOffs
            // 
            this.lblBlankNrOffs.Location = new System.Drawing.Point(3, 48);
            this.lblBlankNrOffs.Name = "lblBlankNrOffs";
            this.lblBlankNrOffs.Size = new System.Drawing.Size(381, 18);
            this.lblBlankNrOffs.TabIndex = 5;
            this.lblBlankNrOffs.Text = "Расстояние от левого края бланка до номера, мм";
            this.lblBlankNrOffs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // valBlankWidth
            // 
            this.valBlankWidth.Location = new System.Drawing.Point(390, 25);
            this.valBlankWidth.Maximum = new decimal(new int[] { 82, 0, 0, 0 });
            this.valBlankWidth.Minimum = new decimal(new int[] { 45, 0, 0, 0 });
            this.valBlankWidth.Name = "valBlankWidth";
            this.valBlankWidth.Size = new System.Drawing.Size(72, 20);
            this.valBlankWidth.TabIndex = 4;
            this.valBlankWidth.Value = new decimal(new int[] { 80, 0, 0, 0 });
            // 
            // lblBlankWidth
            // 
            this.lblBlankWidth.Location = new System.Drawing.Point(3, 26);
            this.lblBlankWidth.Name = "lblBlankWidth";
            this.lblBlankWidth.Size = new System.Drawing.Size(381, 18);
            this.lblBlankWidth.TabIndex = 3;
            this.lblBlankWidth.Text = "Ширина бланка, мм";
            this.lblBlankWidth.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // valBlankLen
            // 
            this.valBlankLen.Location = new System.Drawing.Point(390, 3);
            this.valBlankLen.Maximum = new decimal(new int[] { 204, 0, 0, 0 });
            this.valBlankLen.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
            this.valBlankLen.Name = "valBlankLen";
            this.valBlankLen.Size = new System.Drawing.Size(72, 20);
            this.valBlankLen.TabIndex = 2;
            this.valBlankLen.Value = new decimal(new int[] { 204, 0, 0, 0 });
            // 
            // lblBlankLen
            // 
            this.lblBlankLen.Location = new System.Drawing.Point(3, 4);
            this.lblBlankLen.Name = "lblBlankLen";
            this.lblBlankLen.Size = new System.Drawing.Size(381, 18);
            this.lblBlankLen.TabIndex = 1;
            this.lblBlankLen.Text = "Длина бланка, мм";
            this.lblBlankLen.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tabRFID
            // 
            this.tabRFID.Controls.Add(this.btnRfidReadData);
            this.tabRFID.Controls.Add(this.btnRfidLoadKey);
            this.tabRFID.Controls.Add(this.btnRfidReadMUL);
            this.tabRFID.Controls.Add(this.btnRfidReadM4K);
            this.tabRFID.Controls.Add(this.btnRfidReadM1K);
            this.tabRFID.Controls.Add(this.btnRfidSetKey);
            this.tabRFID.Controls.Add(this.btnRfidFind);
            this.tabRFID.Location = new System.Drawing.Point(4, 22);
            this.tabRFID.Name = "tabRFID";
            this.tabRFID.Size = new System.Drawing.Size(551, 176);
            this.tabRFID.TabIndex = 4;
            this.tabRFID.Text = "RFID";
            this.tabRFID.UseVisualStyleBackColor = true;
            // 
            // btnRfidReadData
            // 
            this.btnRfidReadData.Enabled = false;
            this.btnRfidReadData.Location = new System.Drawing.Point(195, 109);
            this.btnRfidReadData.Name = "btnRfidReadData";
            this.btnRfidReadData.Size = new System.Drawing.Size(160, 30);
            this.btnRfidReadData.TabIndex = 10;
            this.btnRfidReadData.Text = "Чтение ЭТТ";
            this.btnRfidReadData.UseVisualStyleBackColor = true;
            this.btnRfidReadData.Click += new System.EventHandler(this.btnRfidReadData_Click);
            // 
            // btnRfidLoadKey
            // 
            this.btnRfidLoadKey.Enabled = false;
            this.btnRfidLoadKey.Location = new System.Drawing.Point(361, 37);
            this.btnRfidLoadKey.Name = "btnRfidLoadKey";
            this.btnRfidLoadKey.Size = new System.Drawing.Size(160, 30);
            this.btnRfidLoadKey.TabIndex = 3;
            this.btnRfidLoadKey.Text = "Запись ключа";
            this.btnRfidLoadKey.UseVisualStyleBackColor = true;
            this.btnRfidLoadKey.Click += new System.EventHandler(this.btnRfidLoadKey_Click);
            // 
            // btnRfidReadMUL
            // 
            this.btnRfidReadMUL.Location = new System.Drawing.Point(361, 73);
            this.btnRfidReadMUL.Name = "btnRfidReadMUL";
            this.btnRfidReadMUL.Size = new System.Drawing.Size(160, 30);
            this.btnRfidReadMUL.TabIndex = 6;
            this.btnRfidReadMUL.Text = "Чтение MIFARE UltraLight";
            this.btnRfidReadMUL.UseVisualStyleBackColor = true;
            this.btnRfidReadMUL.Click += new System.EventHandler(this.btnRfidRead_Click);
            // 
            // btnRfidReadM4K
            // 
            this.btnRfidReadM4K.Location = new System.Drawing.Point(195, 73);
            this.btnRfidReadM4K.Name = "btnRfidReadM4K";
            this.btnRfidReadM4K.Size = new System.Drawing.Size(160, 30);
            this.btnRfidReadM4K.TabIndex = 5;
            this.btnRfidReadM4K.Text = "Чтение MIFARE 4K";
            this.btnRfidReadM4K.UseVisualStyleBackColor = true;
            this.btnRfidReadM4K.Click += new System.EventHandler(this.btnRfidRead_Click);
            // 
            // btnRfidReadM1K
            // 
            this.btnRfidReadM1K.Location = new System.Drawing.Point(29, 73);
            this.btnRfidReadM1K.Name = "btnRfidReadM1K";
            this.btnRfidReadM1K.Size = new System.Drawing.Size(160, 30);
            this.btnRfidReadM1K.TabIndex = 4;
            this.btnRfidReadM1K.Text = "Чтение MIFARE 1K";
            this.btnRfidReadM1K.UseVisualStyleBackColor = true;
            this.btnRfidReadM1K.Click += new System.EventHandler(this.btnRfidRead_Click);
            // 
            // btnRfidSetKey
            // 
            this.btnRfidSetKey.Location = new System.Drawing.Point(195, 37);
            this.btnRfidSetKey.Name = "btnRfidSetKey";
            this.btnRfidSetKey.Size = new System.Drawing.Size(160, 30);
            this.btnRfidSetKey.TabIndex = 2;
            this.btnRfidSetKey.Text = "Выбор ключа";
            this.btnRfidSetKey.UseVisualStyleBackColor = true;
            this.btnRfidSetKey.Click += new System.EventHandler(this.btnRfidSetKey_Click);
            // 
            // btnRfidFind
            // 
            this.btnRfidFind.Location = new System.Drawing.Point(29, 37);
            this.btnRfidFind.Name = "btnRfidFind";
            this.btnRfidFind.Size = new System.Drawing.Size(160, 30);
            this.btnRfidFind.TabIndex = 1;
            this.btnRfidFind.Text = "Поиск метки";
            this.btnRfidFind.UseVisualStyleBackColor = true;
            this.btnRfidFind.Click += new System.EventHandler(this.btnRfidFind_Click);
            // 
            // tabGrids
            // 
            this.tabGrids.Controls.Add(this.btnGridClear);
            this.tabGrids.Controls.Add(this.btnGridFolder);
            this.tabGrids.Controls.Add(this.btnLoadGrids);
            this.tabGrids.Controls.Add(this.btnGridDel);
            this.tabGrids.Controls.Add(this.btnGridAdd);
            this.tabGrids.Controls.Add(this.lvwGrids);
            this.tabGrids.Location = new System.Drawing.Point(4, 22);
            this.tabGrids.Name = "tabGrids";
            this.tabGrids.Padding = new System.Windows.Forms.Padding(3);
            this.tabGrids.Size = new System.Drawing.Size(551, 176);
            this.tabGrids.TabIndex = 2;
            this.tabGrids.Text = "Разметки бланков";
            this.tabGrids.UseVisualStyleBackColor = true;
            // 
            // btnGridClear
            // 
            this.btnGridClear.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridClear.Enabled = false;
            this.btnGridClear.Location = new System.Drawing.Point(445, 105);
            this.btnGridClear.Name = "btnGridClear";
            this.btnGridClear.Size = new System.Drawing.Size(100, 25);
            this.btnGridClear.TabIndex = 10;
            this.btnGridClear.Text = "Очистить";
            this.btnGridClear.UseVisualStyleBackColor = true;
            this.btnGridClear.Click += new System.EventHandler(this.btnGridClear_Click);
            // 
            // btnGridFolder
            // 
            this.btnGridFolder.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridFolder.Location = new System.Drawing.Point(445, 47);
            this.btnGridFolder.Name = "btnGridFolder";
            this.btnGridFolder.Size = new System.Drawing.Size(100, 25);
            this.btnGridFolder.TabIndex = 9;
            this.btnGridFolder.Text = "Каталог...";
            this.btnGridFolder.UseVisualStyleBackColor = true;
            this.btnGridFolder.Click += new System.EventHandler(this.btnGridFolder_Click);
            // 
            // btnLoadGrids
            // 
            this.btnLoadGrids.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnLoadGrids.Enabled = false;
            this.btnLoadGrids.Location = new System.Drawing.Point(445, 134);
            this.btnLoadGrids.Name = "btnLoadGrids";
            this.btnLoadGrids.Size = new System.Drawing.Size(100, 25);
            this.btnLoadGrids.TabIndex = 8;
            this.btnLoadGrids.Text = "Передать";
            this.btnLoadGrids.UseVisualStyleBackColor = true;
            this.btnLoadGrids.Click += new System.EventHandler(this.btnLoadGrids_Click);
            // 
            // btnGridDel
            // 
            this.btnGridDel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridDel.Enabled = false;
            this.btnGridDel.Location = new System.Drawing.Point(445, 76);
            this.btnGridDel.Name = "btnGridDel";
            this.btnGridDel.Size = new System.Drawing.Size(100, 25);
            this.btnGridDel.TabIndex = 6;
            this.btnGridDel.Text = "Удалить";
            this.btnGridDel.UseVisualStyleBackColor = true;
            this.btnGridDel.Click += new System.EventHandler(this.btnGridDel_Click);
            // 
            // btnGridAdd
            // 
            this.btnGridAdd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridAdd.Location = new System.Drawing.Point(445, 18);
            this.btnGridAdd.Name = "btnGridAdd";
            this.btnGridAdd.Size = new System.Drawing.Size(100, 25);
            this.btnGridAdd.TabIndex = 5;
            this.btnGridAdd.Text = "Добавить...";
            this.btnGridAdd.UseVisualStyleBackColor = true;
            this.btnGridAdd.Click += new System.EventHandler(this.btnGridAdd_Click);
            // 
            // lvwGrids
            // 
            this.lvwGrids.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNr,
            this.colPath});
            this.lvwGrids.Dock = System.Windows.Forms.DockStyle.Left;
            this.lvwGrids.FullRowSelect = true;
            this.lvwGrids.GridLines = true;
            this.lvwGrids.HideSelection = false;
            this.lvwGrids.Location = new System.Drawing.Point(3, 3);
            this.lvwGrids.MultiSelect = false;
            this.lvwGrids.Name = "lvwGrids";
            this.lvwGrids.ShowGroups = false;
            this.lvwGrids.Size = new System.Drawing.Size(436, 170);
            this.lvwGrids.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwGrids.TabIndex = 0;
            this.lvwGrids.UseCompatibleStateImageBehavior = false;
            this.lvwGrids.View = System.Windows.Forms.View.Details;
            this.lvwGrids.ItemActivate += new System.EventHandler(this.lvwGrids_ItemActivate);
            this.lvwGrids.SelectedIndexChanged += new System.EventHandler(this.lvwGrids_SelectedIndexChanged);
            // 
            // colNr
            // 
            this.colNr.Text = "№";
            this.colNr.Width = 30;
            // 
            // colPath
            // 
            this.colPath.Text = "Файл изображения";
            this.colPath.Width = 402;
            // 
            // tabSPrnGrids
            // 
            this.tabSPrnGrids.Controls.Add(this.btnGridEraseAll);
            this.tabSPrnGrids.Controls.Add(this.btnGridErase);
            this.tabSPrnGrids.Controls.Add(this.btnGridUploadAll);
            this.tabSPrnGrids.Controls.Add(this.btnGridUpload);
            this.tabSPrnGrids.Controls.Add(this.btnGridLst);
            this.tabSPrnGrids.Controls.Add(this.lvwSPrnGrids);
            this.tabSPrnGrids.Location = new System.Drawing.Point(4, 22);
            this.tabSPrnGrids.Name = "tabSPrnGrids";
            this.tabSPrnGrids.Size = new System.Drawing.Size(551, 176);
            this.tabSPrnGrids.TabIndex = 5;
            this.tabSPrnGrids.Text = "Разметки в БПУ";
            this.tabSPrnGrids.UseVisualStyleBackColor = true;
            // 
            // btnGridEraseAll
            // 
            this.btnGridEraseAll.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridEraseAll.Location = new System.Drawing.Point(445, 134);
            this.btnGridEraseAll.Name = "btnGridEraseAll";
            this.btnGridEraseAll.Size = new System.Drawing.Size(100, 25);
            this.btnGridEraseAll.TabIndex = 10;
            this.btnGridEraseAll.Text = "Удалить все";
            this.btnGridEraseAll.UseVisualStyleBackColor = true;
            this.btnGridEraseAll.Click += new System.EventHandler(this.btnGridEraseAll_Click);
            // 
            // btnGridErase
            // 
            this.btnGridErase.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridErase.Location = new System.Drawing.Point(445, 105);
            this.btnGridErase.Name = "btnGridErase";
            this.btnGridErase.Size = new System.Drawing.Size(100, 25);
            this.btnGridErase.TabIndex = 9;
            this.btnGridErase.Text = "Удалить";
            this.btnGridErase.UseVisualStyleBackColor = true;
            this.btnGridErase.Click += new System.EventHandler(this.btnGridErase_Click);
            // 
            // btnGridUploadAll
            // 
            this.btnGridUploadAll.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridUploadAll.Location = new System.Drawing.Point(445, 76);
            this.btnGridUploadAll.Name = "btnGridUploadAll";
            this.btnGridUploadAll.Size = new System.Drawing.Size(100, 25);
            this.btnGridUploadAll.TabIndex = 8;
            this.btnGridUploadAll.Text = "Сохранить все...";
            this.btnGridUploadAll.UseVisualStyleBackColor = true;
            this.btnGridUploadAll.Click += new System.EventHandler(this.btnGridUploadAll_Click);
            // 
            // btnGridUpload
            // 
            this.btnGridUpload.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridUpload.Location = new System.Drawing.Point(445, 47);
            this.btnGridUpload.Name = "btnGridUpload";
            this.btnGridUpload.Size = new System.Drawing.Size(100, 25);
            this.btnGridUpload.TabIndex = 7;
            this.btnGridUpload.Text = "Сохранить...";
            this.btnGridUpload.UseVisualStyleBackColor = true;
            this.btnGridUpload.Click += new System.EventHandler(this.btnGridUpload_Click);
            // 
            // btnGridLst
            // 
            this.btnGridLst.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnGridLst.Location = new System.Drawing.Point(445, 18);
            this.btnGridLst.Name = "btnGridLst";
            this.btnGridLst.Size = new System.Drawing.Size(100, 25);
            this.btnGridLst.TabIndex = 6;
            this.btnGridLst.Text = "Прочитать";
            this.btnGridLst.UseVisualStyleBackColor = true;
            this.btnGridLst.Click += new System.EventHandler(this.btnGridLst_Click);
            // 
            // lvwSPrnGrids
            // 
            this.lvwSPrnGrids.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNumber,
            this.colName,
            this.colSize});
            this.lvwSPrnGrids.FullRowSelect = true;
            this.lvwSPrnGrids.GridLines = true;
            this.lvwSPrnGrids.HideSelection = false;
            this.lvwSPrnGrids.Location = new System.Drawing.Point(3, 3);
            this.lvwSPrnGrids.MultiSelect = false;
            this.lvwSPrnGrids.Name = "lvwSPrnGrids";
            this.lvwSPrnGrids.ShowGroups = false;
            this.lvwSPrnGrids.Size = new System.Drawing.Size(436, 170);
            this.lvwSPrnGrids.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwSPrnGrids.TabIndex = 1;
            this.lvwSPrnGrids.UseCompatibleStateImageBehavior = false;
            this.lvwSPrnGrids.View = System.Windows.Forms.View.Details;
            this.lvwSPrnGrids.ItemActivate += new System.EventHandler(this.lvwSPrnGrids_ItemActivate);
            this.lvwSPrnGrids.SelectedIndexChanged += new System.EventHandler(this.lvwSPrnGrids_SelectedIndexChanged);
            // 
            // colNumber
            // 
            this.colNumber.Text = "№";
            this.colNumber.Width = 30;
            // 
            // colName
            // 
            this.colName.Text = "Имя";
            this.colName.Width = 242;
            // 
            // colSize
            // 
            this.colSize.Text = "Размер";
            this.colSize.Width = 160;
            // 
            // tabIcons
            // 
            this.tabIcons.Controls.Add(this.btnIconClear);
            this.tabIcons.Controls.Add(this.btnIconFolder);
            this.tabIcons.Controls.Add(this.btnLoadIcons);
            this.tabIcons.Controls.Add(this.btnIconDel);
            this.tabIcons.Controls.Add(this.btnIconAdd);
            this.tabIcons.Controls.Add(this.lvwIcons);
            this.tabIcons.Location = new System.Drawing.Point(4, 22);
            this.tabIcons.Name = "tabIcons";
            this.tabIcons.Padding = new System.Windows.Forms.Padding(3);
            this.tabIcons.Size = new System.Drawing.Size(551, 176);
            this.tabIcons.TabIndex = 6;
            this.tabIcons.Text = "Пиктограммы";
            this.tabIcons.UseVisualStyleBackColor = true;
            // 
            // btnIconClear
            // 
            this.btnIconClear.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconClear.Enabled = false;
            this.btnIconClear.Location = new System.Drawing.Point(445, 105);
            this.btnIconClear.Name = "btnIconClear";
            this.btnIconClear.Size = new System.Drawing.Size(100, 25);
            this.btnIconClear.TabIndex = 15;
            this.btnIconClear.Text = "Очистить";
            this.btnIconClear.UseVisualStyleBackColor = true;
            this.btnIconClear.Click += new System.EventHandler(this.btnIconClear_Click);
            // 
            // btnIconFolder
            // 
            this.btnIconFolder.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconFolder.Location = new System.Drawing.Point(445, 47);
            this.btnIconFolder.Name = "btnIconFolder";
            this.btnIconFolder.Size = new System.Drawing.Size(100, 25);
            this.btnIconFolder.TabIndex = 14;
            this.btnIconFolder.Text = "Каталог...";
            this.btnIconFolder.UseVisualStyleBackColor = true;
            this.btnIconFolder.Click += new System.EventHandler(this.btnIconFolder_Click);
            // 
            // btnLoadIcons
            // 
            this.btnLoadIcons.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnLoadIcons.Enabled = false;
            this.btnLoadIcons.Location = new System.Drawing.Point(445, 134);
            this.btnLoadIcons.Name = "btnLoadIcons";
            this.btnLoadIcons.Size = new System.Drawing.Size(100, 25);
            this.btnLoadIcons.TabIndex = 13;
            this.btnLoadIcons.Text = "Передать";
            this.btnLoadIcons.UseVisualStyleBackColor = true;
            this.btnLoadIcons.Click += new System.EventHandler(this.btnLoadIcons_Click);
            // 
            // btnIconDel
            // 
            this.btnIconDel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconDel.Enabled = false;
            this.btnIconDel.Location = new System.Drawing.Point(445, 76);
            this.btnIconDel.Name = "btnIconDel";
            this.btnIconDel.Size = new System.Drawing.Size(100, 25);
            this.btnIconDel.TabIndex = 12;
            this.btnIconDel.Text = "Удалить";
            this.btnIconDel.UseVisualStyleBackColor = true;
            this.btnIconDel.Click += new System.EventHandler(this.btnIconDel_Click);
            // 
            // btnIconAdd
            // 
            this.btnIconAdd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconAdd.Location = new System.Drawing.Point(445, 18);
            this.btnIconAdd.Name = "btnIconAdd";
            this.btnIconAdd.Size = new System.Drawing.Size(100, 25);
            this.btnIconAdd.TabIndex = 11;
            this.btnIconAdd.Text = "Добавить...";
            this.btnIconAdd.UseVisualStyleBackColor = true;
            this.btnIconAdd.Click += new System.EventHandler(this.btnIconAdd_Click);
            // 
            // lvwIcons
            // 
            this.lvwIcons.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colIconNr,
            this.colIconPath});
            this.lvwIcons.Dock = System.Windows.Forms.DockStyle.Left;
            this.lvwIcons.FullRowSelect = true;
            this.lvwIcons.GridLines = true;
            this.lvwIcons.HideSelection = false;
            this.lvwIcons.Location = new System.Drawing.Point(3, 3);
            this.lvwIcons.MultiSelect = false;
            this.lvwIcons.Name = "lvwIcons";
            this.lvwIcons.ShowGroups = false;
            this.lvwIcons.Size = new System.Drawing.Size(436, 170);
            this.lvwIcons.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwIcons.TabIndex = 1;
            this.lvwIcons.UseCompatibleStateImageBehavior = false;
            this.lvwIcons.View = System.Windows.Forms.View.Details;
            this.lvwIcons.ItemActivate += new System.EventHandler(this.lvwIcons_ItemActivate);
            this.lvwIcons.SelectedIndexChanged += new System.EventHandler(this.lvwIcons_SelectedIndexChanged);
            // 
            // colIconNr
            // 
            this.colIconNr.Text = "№";
            this.colIconNr.Width = 30;
            // 
            // colIconPath
            // 
            this.colIconPath.Text = "Файл пиктограммы";
            this.colIconPath.Width = 402;
            // 
            // tabSPrnIcons
            // 
            this.tabSPrnIcons.Controls.Add(this.btnIconEraseAll);
            this.tabSPrnIcons.Controls.Add(this.btnIconUploadAll);
            this.tabSPrnIcons.Controls.Add(this.btnIconUpload);
            this.tabSPrnIcons.Controls.Add(this.btnIconLst);
            this.tabSPrnIcons.Controls.Add(this.lvwSPrnIcons);
            this.tabSPrnIcons.Location = new System.Drawing.Point(4, 22);
            this.tabSPrnIcons.Name = "tabSPrnIcons";
            this.tabSPrnIcons.Size = new System.Drawing.Size(551, 176);
            this.tabSPrnIcons.TabIndex = 7;
            this.tabSPrnIcons.Text = "Пиктограммы в БПУ";
            this.tabSPrnIcons.UseVisualStyleBackColor = true;
            // 
            // btnIconEraseAll
            // 
            this.btnIconEraseAll.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconEraseAll.Location = new System.Drawing.Point(445, 119);
            this.btnIconEraseAll.Name = "btnIconEraseAll";
            this.btnIconEraseAll.Size = new System.Drawing.Size(100, 25);
            this.btnIconEraseAll.TabIndex = 5;
            this.btnIconEraseAll.Text = "Удалить все";
            this.btnIconEraseAll.UseVisualStyleBackColor = true;
            this.btnIconEraseAll.Click += new System.EventHandler(this.btnIconEraseAll_Click);
            // 
            // btnIconUploadAll
            // 
            this.btnIconUploadAll.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconUploadAll.Location = new System.Drawing.Point(445, 90);
            this.btnIconUploadAll.Name = "btnIconUploadAll";
            this.btnIconUploadAll.Size = new System.Drawing.Size(100, 25);
            this.btnIconUploadAll.TabIndex = 4;
            this.btnIconUploadAll.Text = "Сохранить все...";
            this.btnIconUploadAll.UseVisualStyleBackColor = true;
            this.btnIconUploadAll.Click += new System.EventHandler(this.btnIconUploadAll_Click);
            // 
            // btnIconUpload
            // 
            this.btnIconUpload.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconUpload.Location = new System.Drawing.Point(445, 61);
            this.btnIconUpload.Name = "btnIconUpload";
            this.btnIconUpload.Size = new System.Drawing.Size(100, 25);
            this.btnIconUpload.TabIndex = 3;
            this.btnIconUpload.Text = "Сохранить...";
            this.btnIconUpload.UseVisualStyleBackColor = true;
            this.btnIconUpload.Click += new System.EventHandler(this.btnIconUpload_Click);
            // 
            // btnIconLst
            // 
            this.btnIconLst.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIconLst.Location = new System.Drawing.Point(445, 32);
            this.btnIconLst.Name = "btnIconLst";
            this.btnIconLst.Size = new System.Drawing.Size(100, 25);
            this.btnIconLst.TabIndex = 2;
            this.btnIconLst.Text = "Прочитать";
            this.btnIconLst.UseVisualStyleBackColor = true;
            this.btnIconLst.Click += new System.EventHandler(this.btnIconLst_Click);
            // 
            // lvwSPrnIcons
            // 
            this.lvwSPrnIcons.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colIconNumber,
            this.colIconName,
            this.colIconSize});
            this.lvwSPrnIcons.FullRowSelect = true;
            this.lvwSPrnIcons.GridLines = true;
            this.lvwSPrnIcons.HideSelection = false;
            this.lvwSPrnIcons.Location = new System.Drawing.Point(3, 3);
            this.lvwSPrnIcons.MultiSelect = false;
            this.lvwSPrnIcons.Name = "lvwSPrnIcons";
            this.lvwSPrnIcons.ShowGroups = false;
            this.lvwSPrnIcons.Size = new System.Drawing.Size(436, 170);
            this.lvwSPrnIcons.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwSPrnIcons.TabIndex = 1;
            this.lvwSPrnIcons.UseCompatibleStateImageBehavior = false;
            this.lvwSPrnIcons.View = System.Windows.Forms.View.Details;
            this.lvwSPrnIcons.ItemActivate += new System.EventHandler(this.lvwSPrnIcons_ItemActivate);
            this.lvwSPrnIcons.SelectedIndexChanged += new System.EventHandler(this.lvwSPrnIcons_SelectedIndexChanged);
            // 
            // colIconNumber
            // 
            this.colIconNumber.Text = "№";
            this.colIconNumber.Width = 30;
            // 
            // colIconName
            // 
            this.colIconName.Text = "Имя";
            this.colIconName.Width = 242;
            // 
            // colIconSize
            // 
            this.colIconSize.Text = "Размер";
            this.colIconSize.Width = 160;
            // 
            // tabUpdate
            // 
            this.tabUpdate.BackColor = System.Drawing.Color.Transparent;
            this.tabUpdate.Controls.Add(this.lblUpdateMsg);
            this.tabUpdate.Controls.Add(this.btnUpdate);
            this.tabUpdate.Controls.Add(this.pbrUpdateProgress);
            this.tabUpdate.Controls.Add(this.btnBrowse);
            this.tabUpdate.Controls.Add(this.valUpdatePath);
            this.tabUpdate.Controls.Add(this.lblUpdatePath);
            this.tabUpdate.Location = new System.Drawing.Point(4, 22);
            this.tabUpdate.Name = "tabUpdate";
            this.tabUpdate.Padding = new System.Windows.Forms.Padding(3);
            this.tabUpdate.Size = new System.Drawing.Size(551, 176);
            this.tabUpdate.TabIndex = 1;
            this.tabUpdate.Text = "Обновление ПО БПУ";
            this.tabUpdate.UseVisualStyleBackColor = true;
            // 
            // lblUpdateMsg
            // 
            this.lblUpdateMsg.Enabled = false;
            this.lblUpdateMsg.Location = new System.Drawing.Point(7, 60);
            this.lblUpdateMsg.Name = "lblUpdateMsg";
            this.lblUpdateMsg.Size = new System.Drawing.Size(538, 15);
            this.lblUpdateMsg.TabIndex = 6;
            this.lblUpdateMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblUpdateMsg.Visible = false;
            // 
            // btnUpdate
            // 
            this.btnUpdate.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnUpdate.Location = new System.Drawing.Point(225, 101);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(100, 30);
            this.btnUpdate.TabIndex = 5;
            this.btnUpdate.Text = "Передать в БПУ";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // pbrUpdateProgress
            // 
            this.pbrUpdateProgress.Enabled = false;
            this.pbrUpdateProgress.Location = new System.Drawing.Point(7, 77);
            this.pbrUpdateProgress.Name = "pbrUpdateProgress";
            this.pbrUpdateProgress.Size = new System.Drawing.Size(538, 15);
            this.pbrUpdateProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbrUpdateProgress.TabIndex = 4;
            this.pbrUpdateProgress.Visible = false;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Enabled = false;
            this.btnBrowse.Location = new System.Drawing.Point(521, 20);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(25, 21);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // valUpdatePath
            // 
            this.valUpdatePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.valUpdatePath.Enabled = false;
            this.valUpdatePath.Location = new System.Drawing.Point(115, 20);
            this.valUpdatePath.Name = "valUpdatePath";
            this.valUpdatePath.Size = new System.Drawing.Size(400, 20);
            this.valUpdatePath.TabIndex = 1;
            this.valUpdatePath.TextChanged += new System.EventHandler(this.valUpdatePath_TextChanged);
            // 
            // lblUpdatePath
            // 
            this.lblUpdatePath.Location = new System.Drawing.Point(4, 21);
            this.lblUpdatePath.Name = "lblUpdatePath";
            this.lblUpdatePath.Size = new System.Drawing.Size(112, 18);
            this.lblUpdatePath.TabIndex = 0;
            this.lblUpdatePath.Text = "Файл обновления";
            this.lblUpdatePath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnFindXPrn
            // 
            this.btnFindXPrn.Image = global::sprntool.Properties.Resources.search;
            this.btnFindXPrn.Location = new System.Drawing.Point(345, 5);
            this.btnFindXPrn.Name = "btnFindXPrn";
            this.btnFindXPrn.Size = new System.Drawing.Size(25, 25);
            this.btnFindXPrn.TabIndex = 2;
            this.ttMain.SetToolTip(this.btnFindXPrn, "Поиск БПУ \"Спектр-ДС\"");
            this.btnFindXPrn.UseVisualStyleBackColor = true;
            this.btnFindXPrn.Click += new System.EventHandler(this.btnFindXPrn_Click);
            // 
            // cbxRtsCts
            // 
            this.cbxRtsCts.AutoSize = true;
            this.cbxRtsCts.Location = new System.Drawing.Point(378, 9);
            this.cbxRtsCts.Name = "cbxRtsCts";
            this.cbxRtsCts.Size = new System.Drawing.Size(74, 17);
            this.cbxRtsCts.TabIndex = 3;
            this.cbxRtsCts.Text = "RTS/CTS";
            this.cbxRtsCts.UseVisualStyleBackColor = true;
            this.cbxRtsCts.CheckedChanged += new System.EventHandler(this.cbxRtsCts_CheckedChanged);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 283);
            this.Controls.Add(this.cbxRtsCts);
            this.Controls.Add(this.btnFindXPrn);
            this.Controls.Add(this.tbcMain);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.cbxSprnCom);
            this.Controls.Add(this.lblSprnCom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "БПУ \"Спектр-ДС\"";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.tbcMain.ResumeLayout(false);
            this.tabOperations.ResumeLayout(false);
            this.tabSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.valInterline)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valFirstLineOffs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valLeftOffs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankNrOffs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valBlankLen)).EndInit();
            this.tabRFID.ResumeLayout(false);
            this.tabGrids.ResumeLayout(false);
            this.tabSPrnGrids.ResumeLayout(false);
            this.tabIcons.ResumeLayout(false);
            this.tabSPrnIcons.ResumeLayout(false);
            this.tabUpdate.ResumeLayout(false);
            this.tabUpdate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblSprnCom;
        private System.Windows.Forms.ComboBox cbxSprnCom;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.TabControl tbcMain;
        private System.Windows.Forms.TabPage tabOperations;
        private System.Windows.Forms.Button btnPrintCheque;
        private System.Windows.Forms.Button btnStatus;
        private System.Windows.Forms.Button btnSendFile;
        private System.Windows.Forms.Button btnPrintTicket;
        private System.Windows.Forms.Button btnReadNumber;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.TabPage tabUpdate;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ProgressBar pbrUpdateProgress;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox valUpdatePath;
        private System.Windows.Forms.Label lblUpdatePath;
        private System.Windows.Forms.TabPage tabGrids;
        private System.Windows.Forms.ListView lvwGrids;
        private System.Windows.Forms.ColumnHeader colNr;
        private System.Windows.Forms.ColumnHeader colPath;
        private System.Windows.Forms.Button btnLoadGrids;
        private System.Windows.Forms.Button btnGridDel;
        private System.Windows.Forms.Button btnGridAdd;
        private System.Windows.Forms.Button btnGridClear;
        private System.Windows.Forms.Button btnGridFolder;
        private System.Windows.Forms.TabPage tabSettings;
        private System.Windows.Forms.Button btnWriteSettings;
        private System.Windows.Forms.Button btnReadSettings;
        private System.Windows.Forms.Label lblInterline;
        private System.Windows.Forms.NumericUpDown valInterline;
        private System.Windows.Forms.NumericUpDown valFirstLineOffs;
        private System.Windows.Forms.Label lblFirstLineOffs;
        private System.Windows.Forms.NumericUpDown valLeftOffs;
        private System.Windows.Forms.NumericUpDown valBlankNrOffs;
        private System.Windows.Forms.Label lblLeftOffs;
        private System.Windows.Forms.Label lblBlankNrOffs;
        private System.Windows.Forms.NumericUpDown valBlankWidth;
        private System.Windows.Forms.Label lblBlankWidth;
        private System.Windows.Forms.NumericUpDown valBlankLen;
        private System.Windows.Forms.Label lblBlankLen;
        private System.Windows.Forms.TabPage tabRFID;
        private System.Windows.Forms.Button btnRfidFind;
        private System.Windows.Forms.Button btnRfidSetKey;
        private System.Windows.Forms.Button btnRfidReadData;
        private System.Windows.Forms.Button btnRfidLoadKey;
        private System.Windows.Forms.Button btnRfidReadMUL;
        private System.Windows.Forms.Button btnRfidReadM4K;
        private System.Windows.Forms.Button btnRfidReadM1K;
        private System.Windows.Forms.TabPage tabSPrnGrids;
        private System.Windows.Forms.Button btnGridEraseAll;
        private System.Windows.Forms.Button btnGridErase;
        private System.Windows.Forms.Button btnGridUploadAll;
        private System.Windows.Forms.Button btnGridUpload;
        private System.Windows.Forms.Button btnGridLst;
        private System.Windows.Forms.ListView lvwSPrnGrids;
        private System.Windows.Forms.ColumnHeader colNumber;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.Button btnFindXPrn;
        private System.Windows.Forms.ToolTip ttMain;
        private System.Windows.Forms.Label lblUpdateMsg;
        private System.Windows.Forms.CheckBox cbxRtsCts;
        private System.Windows.Forms.TabPage tabIcons;
        private System.Windows.Forms.Button btnIconClear;
        private System.Windows.Forms.Button btnIconFolder;
        private System.Windows.Forms.Button btnLoadIcons;
        private System.Windows.Forms.Button btnIconDel;
        private System.Windows.Forms.Button btnIconAdd;
        private System.Windows.Forms.ListView lvwIcons;
        private System.Windows.Forms.ColumnHeader colIconNr;
        private System.Windows.Forms.ColumnHeader colIconPath;
        private System.Windows.Forms.TabPage tabSPrnIcons;
        private System.Windows.Forms.Button btnIconEraseAll;
        private System.Windows.Forms.Button btnIconUploadAll;
        private System.Windows.Forms.Button btnIconUpload;
        private System.Windows.Forms.Button btnIconLst;
        private System.Windows.Forms.ListView lvwSPrnIcons;
        private System.Windows.Forms.ColumnHeader colIconNumber;
        private System.Windows.Forms.ColumnHeader colIconName;
        private System.Windows.Forms.ColumnHeader colIconSize;
    }
}
