/*
 * Drives an SPrn device through the serial port chosen in the combo box. Each button handler calls
 * BeginBlockingOp to lock the UI and set _sprn.dev_name, then starts an SPrn Begin* call with an
 * OnEnd* callback; that callback returns to the UI thread, calls EndBlockingOp, reports the status
 * and clears dev_name. Local grid and icon lists are read from picture files into 1-bpp buffers,
 * and grids are also run-length encoded by CompressGrid and loaded only after the device grids are
 * erased, with OnEndEraseGrids chaining into the load. Device lists are read back, decoded by
 * DecompressGrid or ExtractIcon and saved one item at a time, each callback starting the next,
 * while batches block in the modal progress dialog held in _glp until a callback closes it. A
 * constructor argument holding a valid code update switches the form into auto-update, which
 * searches for the device, updates it and closes the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using sprncore;
using sprntool.Properties;

namespace sprntool
{
    public partial class frmMain : Form
    {
        #region Properties
        /// <summary>
        /// Read-only view of _auto_update. It is true only when the constructor received a path
        /// that STM32Bootloader.IsValidCodeUpdate accepted, and nothing in the form changes it
        /// afterwards.
        /// </summary>
        public bool auto_update
        {
            get { return _auto_update; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Folder last picked in AddIconsFromFolder. It seeds the next folder dialog and is the
        /// directory where btnLoadIcons_Click writes icons.bin; it stays null until a folder has
        /// been chosen.
        /// </summary>
        private string _icon_folder;
        /// <summary>
        /// Packing buffer of 128 KB for all icons of one transfer. ReadIconBmp writes each icon at
        /// the running offset and rejects any icon whose header and pixels would run past the end.
        /// </summary>
        private byte[] _icons_bmp;
        /// <summary>
        /// One SPrn instance serves every device command for the life of the form. Its dev_name is
        /// set by BeginBlockingOp or CheckUpdateVersion and cleared when each operation ends, and
        /// its busy flag is what frmMain_FormClosing checks.
        /// </summary>
        private SPrn _sprn;
        /// <summary>
        /// Control that had focus when BeginBlockingOp ran; EndBlockingOp gives focus back to it
        /// after re-enabling the controls. Each new blocking operation overwrites it.
        /// </summary>
        private Control _active_ctl;
        /// <summary>
        /// Extensions tried in this order by both folder imports. Only the first extension that
        /// matches any file in the folder is used, so this order decides which format wins when
        /// several are present.
        /// </summary>
        private string[] _picture_wildcards;
        /// <summary>
        /// Single-grid working buffer of 256 KB. ReadGridBmp rewrites it from offset 0 on each
        /// call, so btnLoadGrids_Click must compress its contents before reading the next file.
        /// </summary>
        private byte[] _grid_bmp;
        /// <summary>
        /// Folder last picked in AddGridsFromFolder, used only to open the next folder dialog in
        /// the same place.
        /// </summary>
        private string _grid_folder;
        /// <summary>
        /// Compressed grids keyed by grid id, filled by btnLoadGrids_Click and handed to
        /// BeginLoadGrids from OnEndEraseGrids. The keys keep the set in id order, and adding the
        /// same id twice throws, which btnLoadGrids_Click reports as a read error.
        /// </summary>
        private SortedList<byte, byte[]> _grids;
        /// <summary>
        /// FileInfo of each queued grid, added in list order alongside _grids. OnEndEraseGrids and
        /// OnGridLoadProgress use it only to show the current file name in the progress dialog.
        /// </summary>
        private List<FileInfo> _grid_files;
        /// <summary>
        /// Progress dialog of the batch currently running (grid load, grid save-all or icon
        /// save-all), or null. Callbacks test it to decide whether to close the dialog with End,
        /// which lets the waiting ShowDialog return, or to end the blocking state themselves.
        /// </summary>
        private frmGridLoadProgress _glp;
        /// <summary>
        /// Text of the RFID dump being built. btnRfidRead_Click empties it, AddRfidSectorData
        /// appends one block per sector or page, and OnEndRfidRead shows the result once reading
        /// has finished.
        /// </summary>
        private StringBuilder _rfid_hex_dump;
        /// <summary>
        /// Settings object shared by read and write. BeginReadSettings fills it before
        /// OnEndReadSettings copies it into the value boxes, and btnWriteSettings_Click fills it
        /// from the boxes before sending.
        /// </summary>
        private SPrnSettings _sprn_settings;
        /// <summary>
        /// Key type, location and bytes last accepted in frmRfidKey. They are kept between clicks
        /// so the next key dialog, for setting or for loading, opens with the same values.
        /// </summary>
        private RfidKeyType _rfid_key_type;
        private RfidKeyLocation _rfid_key_location;
        /// <summary>
        /// Key bytes from the last confirmed key dialog; null until a key dialog has been confirmed
        /// once.
        /// </summary>
        private byte[] _rfid_key;
        /// <summary>
        /// Card type of the current read, chosen by GetRfidType from the pressed button and used by
        /// OnEndRfidRead to look up sector sizes.
        /// </summary>
        private byte _rfid_type;
        /// <summary>
        /// True when each sector is requested on its own and OnEndRfidRead chains the next request;
        /// false when one request covers the whole range. It is kept between reads as the default
        /// offered by the sector dialog.
        /// </summary>
        private bool _rfid_dump_mode;
        /// <summary>
        /// First and last sector of the requested range. btnRfidRead_Click clamps and orders them
        /// before offering them in frmRfidSectors, then stores the range the dialog returns.
        /// </summary>
        private int _rfid_first_sector;
        private int _rfid_last_sector;
        /// <summary>
        /// Sector being read in dump mode; it starts at _rfid_first_sector and is advanced by
        /// OnEndRfidRead until it reaches _rfid_last_sector.
        /// </summary>
        private int _rfid_nr_sector;
        /// <summary>
        /// Target folder of the last grid save-all. The next folder dialog opens there, and
        /// OnEndGridUpload combines it with each item's name to build the file paths.
        /// </summary>
        private string _grid_upload_dir;
        /// <summary>
        /// Destination of the grid being read right now. BeginGridUpload stores it before starting
        /// the request so OnEndGridUpload knows where to save and which image format the extension
        /// selects.
        /// </summary>
        private string _grid_upload_path;
        /// <summary>
        /// Number of grids in the current read: 1 for a single save, the list count for save-all.
        /// This value decides who owns the blocking state: BeginGridUpload and OnEndGridUpload when
        /// it is 1, GridUploadAll otherwise.
        /// </summary>
        private int _nr_grids_to_read;
        /// <summary>
        /// Grids saved so far. OnEndGridUpload increments it after each saved file and uses it both
        /// as the progress value and as the index of the next list item to request.
        /// </summary>
        private int _nr_grids_read;
        /// <summary>
        /// Icon counterparts of the four grid read fields above, used the same way by
        /// BeginIconUpload, OnEndIconUpload and IconUploadAll.
        /// </summary>
        private string _icon_upload_dir;
        private string _icon_upload_path;
        private int _nr_icons_to_read;
        private int _nr_icons_read;
        /// <summary>
        /// Set once in the constructor. When true, a found device starts the update at once, and
        /// the end of the update, a refused version or a failed start each close the form.
        /// </summary>
        private bool _auto_update;
        /// <summary>
        /// Code version reported by STM32Bootloader.IsValidCodeUpdate and compared with the device
        /// version in CheckUpdateVersion. The constructor fills it in auto-update mode; otherwise
        /// btnUpdate_Click reads it again from the chosen file.
        /// </summary>
        private uint _update_version;
        #endregion

        #region Constants
        private const int VF_WIDTH = 1632;
        private const int VF_WIDTH_CB = 204;
        private const int VF_HEIGHT = 640;

        /// <summary>
        /// Escape byte of the compressed grid format, the ASCII ESC code. A data byte with this
        /// value is written twice, so the decoder can tell data from the start of an escape
        /// sequence.
        /// </summary>
        private const byte CGR_ESC = 27;
        /// <summary>
        /// After ESC, this code means the next byte is a count of extra copies of the previous byte
        /// in the same row.
        /// </summary>
        private const byte CGR_REP_CHAR = (byte)'C';
        /// <summary>
        /// After ESC at a row start, this code means the next byte is a count of extra copies of
        /// the previous row.
        /// </summary>
        private const byte CGR_REP_LINE = (byte)'L';

        /// <summary>
        /// Upper bound in bytes on files sent with btnSendFile_Click; larger files are refused
        /// before anything is read.
        /// </summary>
        private const int MAX_DATA_FILE_SIZE = 4096;
        #endregion

        #region Ctor & DTor
        /// <summary>
        /// With a valid code update path, the form switches to auto-update: it opens the update tab
        /// and starts searching for the device immediately.
        /// </summary>
        public frmMain(String update_path = null)
        {
            // The buffers are allocated once and reused by every transfer, so their sizes cap the
            // packed icon set and a single uncompressed grid.
            _icons_bmp = new byte[128 * 1024];
            _sprn = new SPrn(null);
            _picture_wildcards = new string[] { "*.bmp", "*.gif", "*.jpg", "*.png" };
            _grid_bmp = new byte[256 * 1024];
            // Capacity is GridHeader.MAX_GRIDS, the most grids the local list can hold.
            _grids = new SortedList<byte, byte[]>(GridHeader.MAX_GRIDS);
            _grid_files = new List<FileInfo>();
            _rfid_hex_dump = new StringBuilder();
            _sprn_settings = new SPrnSettings();

            // Controls exist only after InitializeComponent, so the sorters and the enable logic
            // below must run after it.
            InitializeComponent();

            // Item texts are numbers. With Sorting set to Ascending the list views use these
            // comparers whenever items are added or Sort is called, so 10 comes after 9 instead of
            // before 2.
            lvwGrids.ListViewItemSorter = new NumberSorter();
            lvwSPrnGrids.ListViewItemSorter = new NumberSorter();

            lvwIcons.ListViewItemSorter = new NumberSorter();
            lvwSPrnIcons.ListViewItemSorter = new NumberSorter();

            // Sets the first enabled state. The port combo is still empty here, so every device
            // command starts disabled until a port is typed, picked or found.
            ChangeSPrnControls();
            // Only a path accepted as a code update turns on auto mode, and the same call stores
            // its version in _update_version. A null or rejected path leaves the form in normal
            // mode without any message.
            if ((update_path != null) && STM32Bootloader.IsValidCodeUpdate
                (update_path, out _update_version))
            {
                _auto_update = true;
                Text += " [автоматическое обновление]";
                // TabPages looks tabs up by their Name, so this selects the update tab.
                tbcMain.SelectedTab = tbcMain.TabPages["tabUpdate"];
                // Assigning the text raises valUpdatePath_TextChanged, which recalculates whether
                // the update button is enabled.
                valUpdatePath.Text = update_path;
                // Starts the device search; OnEndFindXPrn continues into btnUpdate_Click when a
                // device is found, or offers a retry.
                btnFindXPrn_Click(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Settings
        private void btnExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so exiting through this button is refused in the same way
            // while an operation runs.
            Close();
        }

        /// <summary>
        /// Closing is refused while an SPrn operation is running, because its completion callback
        /// would then reach a disposed form.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_sprn.busy)
            {
                MessageBox.Show(this, "Невозможно завершить работу приложения, т.к. " +
                    "выполняется операция с БПУ.", "ОШИБКА",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Cancelling keeps the form open; the user can exit once the callback has ended
                // the operation.
                e.Cancel = true;
            }
        }

        private void cbxRtsCts_CheckedChanged(object sender, EventArgs e)
        {
            // Takes effect for the next operation. BeginBlockingOp disables this check box, so
            // flow control cannot change while a transfer runs.
            _sprn.rts_cts = cbxRtsCts.Checked;
        }
        #endregion

        #region Icons
        #region Tab icons
        /// <summary>
        /// Icon list limit is 36 entries, and the add buttons are disabled when it is full.
        /// </summary>
        private void AdjustIconControls()
        {
            bool list_empty = lvwIcons.Items.Count == 0;
            // Full means the list has reached IconHeader.MAX_ICONS; adding one by one and
            // importing a folder are both turned off then.
            bool list_full = !list_empty && (lvwIcons.Items.Count >= IconHeader.MAX_ICONS);

            btnIconAdd.Enabled = !list_full;
            btnIconFolder.Enabled = !list_full;
            // Deleting needs exactly one selected item; the list allows only single selection.
            btnIconDel.Enabled = (lvwIcons.SelectedItems.Count == 1);
            btnIconClear.Enabled = !list_empty;
            // A port counts as chosen when the combo text is not blank. The same test appears in
            // each Adjust method and in SetUpdateBtn, and it does not check that the port exists.
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            // Sending needs both something to send and a port to send it to.
            btnLoadIcons.Enabled = !list_empty && sprn_sel;

            // A width of -2 makes the list view size the last column to fill the remaining width,
            // so the path column follows the list width.
            lvwIcons.Columns[lvwIcons.Columns.Count - 1].Width = -2;
        }

        private bool AddIcon()
        {
            bool list_changed = false;
            // The dialog is given the list view; ChangeSelectedIcon opens the same dialog with
            // true instead of false.
            using (frmAddIcon f = new frmAddIcon(lvwIcons, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // The new row holds the number and the path, and the list's sorter places it
                    // by number. The method returns true only after an item was added.
                    lvwIcons.Items.Add(new ListViewItem(new string[] { f.icon_nr.ToString(), f.icon_path }));
                    AdjustIconControls();
                    list_changed = true;
                }
            }
            return list_changed;
        }

        /// <summary>
        /// Same as AddGridsFromFolder for icons, with a limit of 36.
        /// </summary>
        private bool AddIconsFromFolder()
        {
            bool list_changed = false;
            // The dialog opens at the last icon folder picked and offers no new-folder button.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Каталог с файлами пиктограмм";
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.SelectedPath = _icon_folder;
            dlg.ShowNewFolderButton = false;
            using (dlg)
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    string folder = dlg.SelectedPath;
                    // The folder is remembered as soon as it is picked, even if it holds no
                    // pictures.
                    _icon_folder = folder;
                    // The current list is dropped before scanning, so a folder without matching
                    // pictures leaves the list empty while the method still returns false.
                    lvwIcons.Items.Clear();
                    foreach (string wildcard in _picture_wildcards)
                    {
                        string[] paths = Directory.GetFiles(folder, wildcard,
                            SearchOption.TopDirectoryOnly);
                        int n_files = paths.Length;
                        if (n_files > 0)
                        {
                            // Sorting by number before truncating keeps the lowest-numbered files;
                            // with more files than IconHeader.MAX_ICONS, those with the smallest
                            // numbers survive the resize.
                            Array.Sort(paths, new IconNameComparer());
                            if (n_files > IconHeader.MAX_ICONS)
                                Array.Resize(ref paths, IconHeader.MAX_ICONS);
                            foreach (string path in paths)
                            {
                                // Files whose names give no valid number are skipped after
                                // truncation, so the list can end up shorter than the kept array.
                                int nr = IconHeader.NrFromName(path);
                                if (IconHeader.IsNrValid(nr))
                                    lvwIcons.Items.Add(new ListViewItem(new string[] { nr.ToString(), path }));
                            }
                            AdjustIconControls();
                            list_changed = true;
                            // Only the first extension with files is imported; a folder holding
                            // both .bmp and .png files contributes just the .bmp ones.
                            break;
                        }
                    }
                }
            }
            return list_changed;
        }

        /// <summary>
        /// When the new number is already used by another item, that item is replaced only if the
        /// user confirms. Otherwise the edit is discarded.
        /// </summary>
        private bool ChangeSelectedIcon()
        {
            bool changed = false;
            if (lvwIcons.SelectedItems.Count == 1)
            {
                using (frmAddIcon f = new frmAddIcon(lvwIcons, true))
                {
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        // The number is compared as text, matching how the first column stores it.
                        string nr = f.icon_nr.ToString();
                        ListViewItem item2 = null;
                        foreach (ListViewItem item in lvwIcons.Items)
                        {
                            // The selected item itself is skipped, so keeping its own number is
                            // never treated as a clash.
                            if (!Object.ReferenceEquals(item, lvwIcons.SelectedItems[0]) && (item.Text == nr))
                            {
                                item2 = item;
                                break;
                            }
                        }
                        // The question defaults to No, so pressing Enter keeps the existing item
                        // and discards the edit.
                        if ((item2 != null) && (MessageBox.Show(this, "В списке пиктограмм уже есть элемент " +
                            String.Format("с номером {0}. Заменить его?", nr), "ВНИМАНИЕ",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2) == DialogResult.Yes))
                        {
                            // The clashing item is removed and item2 reset, which lets the block
                            // below apply the edit to the selected item.
                            lvwIcons.Items.Remove(item2);
                            item2 = null;
                        }
                        // item2 is still set only when the user declined the replacement, and then
                        // nothing changes.
                        if (item2 == null)
                        {
                            item2 = lvwIcons.SelectedItems[0];
                            item2.Text = nr;
                            item2.SubItems[1].Text = f.icon_path;
                            // The number may have changed, so the list is re-sorted to move the
                            // item to its new place.
                            lvwIcons.Sort();
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }

        private bool DelSelectedIcon()
        {
            bool changed = false;
            // Returns false without asking when the list is empty or not exactly one item is
            // selected.
            if ((lvwIcons.Items.Count > 0) && (lvwIcons.SelectedItems.Count == 1))
            {
                ListViewItem item = lvwIcons.SelectedItems[0];
                if (MessageBox.Show(this, String.Format("Вы действительно хотите удалить " +
                    "пиктограмму №{0}?", item.Text), "ВНИМАНИЕ", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    lvwIcons.Items.Remove(item);
                    AdjustIconControls();
                    changed = true;
                }
            }
            return changed;
        }

        private bool ClearIcons()
        {
            bool changed = false;
            // An empty list returns false at once; otherwise the list is emptied only after a Yes.
            if ((lvwIcons.Items.Count > 0) && (MessageBox.Show(this, "Вы действительно хотите " +
                "очистить список пиктограмм ?", "ВНИМАНИЕ", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes))
            {
                lvwIcons.Items.Clear();
                AdjustIconControls();
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Packs one 1-bpp picture into _icons_bmp at offset start as a 24-byte header followed by
        /// the pixel rows. Returns the number of bytes written, or -1 on a null path or any error;
        /// errors are shown to the user. Width and height must be 8 to 128 pixels, and the width
        /// must fill the stride exactly (a multiple of 32 for 1bpp GDI+ rows). For example, 32x16
        /// gives 4*16+24 = 88 bytes.
        /// </summary>
        private int ReadIconBmp(string path, Byte id, int start)
        {
            if (path == null)
                return -1;
            int len = -1;
            try
            {
                FileInfo info = new FileInfo(path);
                // A zero-length file is rejected here with its own message rather than by the
                // Bitmap constructor.
                if (info.Length == 0)
                    throw new Exception(String.Format("Файл {0} имеет нулевой размер.", path));
                using (Bitmap bmp = new Bitmap(path))
                {
                    // Locking in Format1bppIndexed has GDI+ hand back the pixels at one bit per
                    // pixel, whatever the source format.
                    BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
                    // A negative stride would mean rows are stored bottom-up; the copy below
                    // assumes top-down rows.
                    if (bd.Stride < 0)
                        throw new Exception("Неверный формат изображения (stride < 0).");
                    int w = bd.Width;
                    int h = bd.Height;
                    // Example: a 100-pixel-wide picture has a 16-byte stride, 16*8 = 128 differs
                    // from 100, and the picture is rejected; a 96-pixel width gives a 12-byte
                    // stride and passes.
                    if (w != (bd.Stride * 8))
                        throw new Exception("Неверный размер изображения.");
                    if (w < 8)
                        throw new Exception("Ширина изображения меньше допустимой.");
                    if (w > 128)
                        throw new Exception("Ширина изображения больше допустимой.");
                    if (h < 8)
                        throw new Exception("Высота изображения меньше допустимой.");
                    if (h > 128)
                        throw new Exception("Высота изображения больше допустимой.");
                    int data_len = h * bd.Stride;
                    // The offset start counts toward the limit, so icons packed earlier in the
                    // same transfer reduce the room left for this one.
                    if ((start + data_len + IconHeader.ICON_HEADER_LEN) > _icons_bmp.Length)
                        throw new Exception("Изображение не помещается в буфере.");
                    // The header goes at start and the pixel rows directly after it, so the next
                    // icon begins at start plus the returned length.
                    SPrn.WriteIconHeader(_icons_bmp, start, w, h, id, Path.GetFileName(path));
                    Marshal.Copy(bd.Scan0, _icons_bmp, start + IconHeader.ICON_HEADER_LEN, data_len);
                    // When palette entry 0 is black, all pixel bytes are inverted so the device
                    // always receives the same bit polarity, whatever palette the file uses.
                    if (bmp.Palette.Entries[0].ToArgb() == Color.Black.ToArgb())
                        for (int i = 0; i < data_len; i++)
                            _icons_bmp[start + IconHeader.ICON_HEADER_LEN + i] ^= 0xFF;
                    len = data_len + IconHeader.ICON_HEADER_LEN;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the size checks above, is reported here and leaves len at
                // -1.
                MessageBox.Show(this, String.Format("Ошибка чтения пиктограммы из файла {0}: {1}",
                    path, e.Message), "ОШИБКА", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return len;
        }

        private void lvwIcons_SelectedIndexChanged(object sender, EventArgs e)
        {
            AdjustIconControls();
        }

        private void lvwIcons_ItemActivate(object sender, EventArgs e)
        {
            // Activating an item opens the edit dialog for it.
            ChangeSelectedIcon();
        }

        private void btnIconAdd_Click(object sender, EventArgs e)
        {
            AddIcon();
        }

        private void btnIconFolder_Click(object sender, EventArgs e)
        {
            AddIconsFromFolder();
        }

        private void btnIconDel_Click(object sender, EventArgs e)
        {
            DelSelectedIcon();
        }

        private void btnIconClear_Click(object sender, EventArgs e)
        {
            ClearIcons();
        }

        /// <summary>
        /// Completion callbacks may arrive on a worker thread, so each re-posts itself to the UI
        /// thread before touching controls. The same pattern is used by every OnEnd* handler.
        /// </summary>
        private void OnEndIconLoad(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndIconLoad(status, param);
                }));
                return;
            }
            // Controls are unlocked first, whatever the status turned out to be.
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Загрузка пиктограмм в БПУ",
                    "Пиктограммы успешно загружены в БПУ");
            }
            else
            {
                ShowSPrnError("Загрузка пиктограмм в БПУ");
            }
            // Clearing dev_name after each operation releases the port selection taken in
            // BeginBlockingOp.
            _sprn.dev_name = null;
        }

        /// <summary>
        /// Packs every listed icon back to back into _icons_bmp and sends the whole buffer. The
        /// first icon that fails to read clears all_read and stops the loop.
        /// </summary>
        private void btnLoadIcons_Click(object sender, EventArgs e)
        {
            // An empty list sends nothing and never touches the blocking state.
            if (lvwIcons.Items.Count == 0)
                return;
            bool all_read = true;
            int total_len = 0;
            // The UI is locked before the files are read, so every exit below has to unlock it
            // again.
            BeginBlockingOp(cbxSprnCom.Text);
            foreach (ListViewItem item in lvwIcons.Items)
            {
                // The number in the first column is mapped to the device id; rows only come from
                // the dialogs or the folder import, which supply numeric text.
                byte icon_id = IconHeader.NrToId(int.Parse(item.Text));
                string path = item.SubItems[1].Text;
                // Each icon is written right after the previous one: for two 32x16 icons the first
                // takes bytes 0..87, the second starts at 88, and total_len ends at 176.
                int len = ReadIconBmp(path, icon_id, total_len);
                if (len > 0)
                {
                    total_len += len;
                    continue;
                }
                all_read = false;
                break;
            }
            if (all_read)
            {
                // A copy of the packed buffer is written to icons.bin in the icon folder. Failures
                // are ignored so that they never block the transfer. _icon_folder is set only when
                // icons were added from a folder; without it no copy is written.
                try
                {
                    string bin_path = Path.Combine(_icon_folder, "icons.bin");
                    using (BinaryWriter bw_ico = new BinaryWriter(
                        new FileStream(bin_path, FileMode.Create, FileAccess.Write,
                        FileShare.Read)))
                    {
                        bw_ico.Write(_icons_bmp, 0, total_len);
                    }
                }
                catch
                {
                }
                try
                {
                    // Only the filled part of the buffer, total_len bytes, is sent.
                    _sprn.BeginLoadIcons(_icons_bmp, (uint)total_len,
                        new SPrn.EndOpNotify(OnEndIconLoad));
                }
                catch (Exception ee)
                {
                    // When the transfer cannot start, no callback will come, so the lock and the
                    // port selection are undone here.
                    EndBlockingOp();
                    _sprn.dev_name = null;
                    MessageBox.Show(this, String.Format("Невозможно начать передачу пиктограмм в БПУ: {0}",
                        ee.Message), "Загрузка пиктограмм в БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // A file failed to read and ReadIconBmp already showed why, so only the lock and
                // the port are released.
                EndBlockingOp();
                _sprn.dev_name = null;
            }
        }
        #endregion
        #endregion

        #region Current SPrn
        /// <summary>
        /// Refreshes the port list sorted by name, keeping the current text selected if it still
        /// exists, or keeping it as free text if it does not.
        /// </summary>
        private void FindVComs()
        {
            // The text is saved before the items are cleared so it can be reselected or restored
            // below.
            string cur_com_name = cbxSprnCom.Text;
            cbxSprnCom.Items.Clear();
            // A null result from the port enumeration is treated as no ports at all.
            string[] coms = SerialPort2.serial_get_com_names();
            int index = -1;
            int i = 0;
            if (coms != null)
            {
                Array.Sort(coms);
                foreach (string com in coms)
                {
                    // Blank names are skipped and i counts only added items, so index matches the
                    // combo position of the current port.
                    string com_name = com.Trim();
                    if (com_name.Length > 0)
                    {
                        if (com_name == cur_com_name)
                            index = i;
                        cbxSprnCom.Items.Add(com_name);
                        i++;
                    }
                }
            }
            if (index == -1)
                cbxSprnCom.Text = cur_com_name;
            else
                cbxSprnCom.SelectedIndex = index;
        }

        private void ChangeSPrnControls()
        {
            // The enable state follows the combo text alone; whether the port exists is only found
            // out when an operation runs.
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            SetSPrnOpControls(sprn_sel);
            SetSPrnSettingsControls(sprn_sel);
            SetSPrnRfidControls(sprn_sel);
            SetSPrnUpdateControls(sprn_sel);
            // The list tabs recompute their own state, since their buttons also depend on list
            // contents and selection.
            AdjustGridControls();
            AdjustSPrnGridControls();
            AdjustIconControls();
            AdjustSPrnIconControls();
        }

        /// <summary>
        /// Disables all device-related controls and stores the focused control and port name for
        /// the operation. Every path must end with EndBlockingOp, or the controls stay disabled.
        /// </summary>
        private void BeginBlockingOp(string dev_name)
        {
            // Captured before anything is disabled, because disabling the focused control moves
            // focus elsewhere.
            _active_ctl = ActiveControl;
            DisableSPrnOpControls();
            DisableSPrnSettingsControls();
            DisableSPrnRfidControls();
            DisableSPrnGridControls();
            DisableSPrnIconControls();
            DisableSPrnUpdateControls();
            // Port choice, device search and flow control are locked too, so the port cannot
            // change under a running operation.
            cbxSprnCom.Enabled = false;
            btnFindXPrn.Enabled = false;
            cbxRtsCts.Enabled = false;
            Cursor = Cursors.WaitCursor;
            // The device search passes null here, since it is not bound to one port.
            _sprn.dev_name = dev_name;
        }

        private void EndBlockingOp()
        {
            // Operation, settings, RFID and update groups are enabled without checking the port
            // text, while the grid and icon device tabs recompute their buttons from the list
            // state.
            EnableSPrnOpControls();
            EnableSPrnSettingsControls();
            EnableSPrnRfidControls();
            EnableSPrnGridControls();
            EnableSPrnIconControls();
            EnableSPrnUpdateControls();
            cbxSprnCom.Enabled = true;
            btnFindXPrn.Enabled = true;
            cbxRtsCts.Enabled = true;
            Cursor = Cursors.Default;
            // Null when no control had focus when the operation began.
            if (_active_ctl != null)
                _active_ctl.Focus();
        }

        private void ShowSPrnInfo(String title, String info)
        {
            MessageBox.Show(this, info, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowSPrnError(String title)
        {
            // The code comes from _sprn.status, not from the callback argument, and is printed as
            // two hex digits: status 31 appears as 1F.
            MessageBox.Show(this, String.Format("Ошибка {0:X2}: {1}",
                _sprn.status, SPrnCmd.StatusToString(_sprn.status)),
                title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion

        #region Tab grids
        /// <summary>
        /// Grid list limit is 35 entries, matching the SortedList capacity and the folder import
        /// cap.
        /// </summary>
        private void AdjustGridControls()
        {
            bool list_empty = lvwGrids.Items.Count == 0;
            // Same rules as AdjustIconControls, with GridHeader.MAX_GRIDS as the limit and the
            // grid list and buttons.
            bool list_full = !list_empty && (lvwGrids.Items.Count >= GridHeader.MAX_GRIDS);

            btnGridAdd.Enabled = !list_full;
            btnGridFolder.Enabled = !list_full;
            btnGridDel.Enabled = (lvwGrids.SelectedItems.Count == 1);
            btnGridClear.Enabled = !list_empty;
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            btnLoadGrids.Enabled = !list_empty && sprn_sel;

            lvwGrids.Columns[lvwGrids.Columns.Count - 1].Width = -2;
        }

        private bool AddGrid()
        {
            bool list_changed = false;
            // Opened with false here and with true by ChangeSelectedGrid; on OK the row is
            // appended and placed by the list's sorter.
            using (frmAddGrid f = new frmAddGrid(lvwGrids, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    lvwGrids.Items.Add(new ListViewItem(new string[] { f.grid_nr.ToString(), f.grid_path }));
                    AdjustGridControls();
                    list_changed = true;
                }
            }
            return list_changed;
        }

        /// <summary>
        /// Takes the first picture extension, in _picture_wildcards order, that has any files in
        /// the folder, and imports up to 35 of them sorted by the number in the name. Files without
        /// a valid number are skipped, and the previous list is always replaced.
        /// </summary>
        private bool AddGridsFromFolder()
        {
            bool list_changed = false;
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Каталог с файлами разметок";
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.SelectedPath = _grid_folder;
            dlg.ShowNewFolderButton = false;
            using (dlg)
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    string folder = dlg.SelectedPath;
                    _grid_folder = folder;
                    // The old list is cleared before the scan even when the folder turns out to
                    // hold no pictures.
                    lvwGrids.Items.Clear();
                    foreach (string wildcard in _picture_wildcards)
                    {
                        string[] paths = Directory.GetFiles(folder, wildcard,
                            SearchOption.TopDirectoryOnly);
                        int n_files = paths.Length;
                        if (n_files > 0)
                        {
                            // Sorting before truncation keeps the lowest grid numbers when the
                            // folder holds more files than GridHeader.MAX_GRIDS.
                            Array.Sort(paths, new GridNameComparer());
                            if (n_files > GridHeader.MAX_GRIDS)
                                Array.Resize(ref paths, GridHeader.MAX_GRIDS);
                            foreach (string path in paths)
                            {
                                int nr = GridHeader.NrFromName(path);
                                if (GridHeader.IsNrValid(nr))
                                    lvwGrids.Items.Add(new ListViewItem(new string[] { nr.ToString(), path }));
                            }
                            AdjustGridControls();
                            list_changed = true;
                            break;
                        }
                    }
                }
            }
            return list_changed;
        }

        /// <summary>
        /// Edits the single selected grid. A number already used by another row replaces that row
        /// only after confirmation, and declining discards the whole edit; returns true when the
        /// list changed.
        /// </summary>
        private bool ChangeSelectedGrid()
        {
            bool changed = false;
            if (lvwGrids.SelectedItems.Count == 1)
            {
                using (frmAddGrid f = new frmAddGrid(lvwGrids, true))
                {
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        string nr = f.grid_nr.ToString();
                        ListViewItem item2 = null;
                        foreach (ListViewItem item in lvwGrids.Items)
                        {
                            // The edited item is excluded from the clash search, so keeping its
                            // own number is allowed.
                            if (!Object.ReferenceEquals(item, lvwGrids.SelectedItems[0]) && (item.Text == nr))
                            {
                                item2 = item;
                                break;
                            }
                        }
                        if ((item2 != null) && (MessageBox.Show(this, "В списке разметок уже есть элемент " +
                            String.Format("с номером {0}. Заменить его ?", nr), "ВНИМАНИЕ",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2) == DialogResult.Yes))
                        {
                            // Removing the clashing row and resetting item2 lets the block below
                            // apply the edit.
                            lvwGrids.Items.Remove(item2);
                            item2 = null;
                        }
                        if (item2 == null)
                        {
                            item2 = lvwGrids.SelectedItems[0];
                            item2.Text = nr;
                            item2.SubItems[1].Text = f.grid_path;
                            // Re-sorting moves the item to the place of its new number.
                            lvwGrids.Sort();
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }

        private bool DelSelectedGrid()
        {
            bool changed = false;
            // Nothing happens without exactly one selected row, and the row is removed only after
            // Yes.
            if ((lvwGrids.Items.Count > 0) && (lvwGrids.SelectedItems.Count == 1))
            {
                ListViewItem item = lvwGrids.SelectedItems[0];
                if (MessageBox.Show(this, String.Format("Вы действительно хотите удалить " +
                    "разметку №{0}?", item.Text), "ВНИМАНИЕ", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    lvwGrids.Items.Remove(item);
                    AdjustGridControls();
                    changed = true;
                }
            }
            return changed;
        }

        private bool ClearGrids()
        {
            bool changed = false;
            // Asks only when there is something to clear.
            if ((lvwGrids.Items.Count > 0) && (MessageBox.Show(this, "Вы действительно хотите " +
                "очистить список разметок ?", "ВНИМАНИЕ", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes))
            {
                lvwGrids.Items.Clear();
                AdjustGridControls();
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Same packing as ReadIconBmp, but into _grid_bmp at offset 0, with no width or height
        /// limits other than fitting in the 256 KB buffer. Returns false on any error, which is
        /// shown to the user.
        /// </summary>
        private bool ReadGridBmp(string path, Byte id)
        {
            bool ret = false;
            if (path == null)
                return ret;
            try
            {
                FileInfo info = new FileInfo(path);
                // Zero-length files get their own message before GDI+ is involved.
                if (info.Length == 0)
                    throw new Exception(String.Format("Файл {0} имеет нулевой размер.", path));
                using (Bitmap bmp = new Bitmap(path))
                {
                    BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
                    // Bottom-up rows are rejected because the copy below expects top-down order.
                    if (bd.Stride < 0)
                        throw new Exception("Неверный формат изображения (stride < 0).");
                    int w = bd.Width;
                    int h = bd.Height;
                    // The width must fill the stride exactly, as in ReadIconBmp.
                    if (w != (bd.Stride * 8))
                        throw new Exception("Неверный размер изображения.");
                    int data_len = h * bd.Stride;
                    // Example: an 800x600 picture has a 100-byte stride and 60000 data bytes,
                    // which together with the header fit the 256 KB buffer.
                    if (data_len + GridHeader.GRID_HEADER_LEN > _grid_bmp.Length)
                        throw new Exception("Размер изображения превышает максимально допустимый.");
                    // Header at offset 0 and pixels right after it, so CompressGrid can read the
                    // header from the first bytes of _grid_bmp.
                    SPrn.WriteGridHeader(_grid_bmp,0, w, h, id, Path.GetFileName(path));
                    Marshal.Copy(bd.Scan0, _grid_bmp, GridHeader.GRID_HEADER_LEN, data_len);
                    // Same polarity rule as for icons; DecompressGrid inverts every byte again
                    // when a grid is read back.
                    if (bmp.Palette.Entries[0].ToArgb() == Color.Black.ToArgb())
                        for (int i = 0; i < data_len; i++)
                            _grid_bmp[i + GridHeader.GRID_HEADER_LEN] ^= 0xFF;
                }
                ret = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(this, String.Format("Ошибка чтения образа разметки из файла {0}: {1}",
                    path, e.Message), "ОШИБКА", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Two rows are equal only when both are non-null with the same length and bytes.
        /// </summary>
        private bool CompareLines(List<Byte> ln1, List<Byte> ln2)
        {
            if ((ln1 == null) || (ln2 == null))
                return false;
            if (ln1.Count != ln2.Count)
                return false;
            bool equal = true;
            // Stops at the first differing byte.
            for (int i = 0; i < ln1.Count; i++)
            {
                if (ln1[i] != ln2[i])
                {
                    equal = false;
                    break;
                }
            }
            return equal;
        }

        /// <summary>
        /// Run-length encodes a grid image whose 24-byte header is followed by rows of src[1]
        /// bytes, src[2]*8 rows in all; returns null if the first byte is not 24. Output is the
        /// header copied unchanged, then each row's bytes, with runs and repeated rows replaced by
        /// escape sequences.
        /// </summary>
        private Byte[] CompressGrid(Byte[] src)
        {
            // The first header byte must equal GRID_HEADER_LEN; any other value returns null
            // before anything is encoded.
            if (src[0] != GridHeader.GRID_HEADER_LEN)
                return null;
            // src[1] is the row length in bytes and src[2] the height in units of 8 rows: src[1] =
            // 10 and src[2] = 5 give 40 rows and 400 payload bytes.
            int w = src[1];
            int h = src[2] * 8;
            int len = w * h;
            List<Byte> dst = new List<byte>();
            // ln builds the encoded form of the current row and last_ln keeps the encoded form of
            // the last row stored; the encoding is deterministic, so equal encodings mean equal
            // rows.
            List<Byte> ln = new List<byte>(w);
            List<Byte> last_ln = new List<byte>(w);
            int i;
            // The header is copied unchanged; btnLoadGrids_Click later overwrites bytes 20..23 of
            // the result with the payload length.
            for (i = 0; i < GridHeader.GRID_HEADER_LEN; i++)
                dst.Add(src[i]);
            // current is the byte of the open run, n its length so far, and n_ln how many
            // identical rows are pending, the stored one included.
            Byte current = 0;
            int i_curr = 0;
            int n = 0;
            int n_ln = 0;
            for (; i_curr < len; i_curr++)
            {
                // i_curr indexes the payload, so the header length is added to reach the source
                // byte.
                Byte c = src[i_curr + GridHeader.GRID_HEADER_LEN];
                // True on the last byte of each row: with w = 10 that is i_curr 9, 19, 29 and so
                // on.
                bool end_line = ((i_curr + 1) % w) == 0;
                if (n == 0)
                {
                    // The first byte of a run is written at once; later bytes are only counted
                    // until the run closes.
                    ln.Add(c);
                    if (c == CGR_ESC)
                        ln.Add(c);
                    current = c;
                    n++;
                }
                else
                {
                    // A run is closed when the byte changes, when it reaches 254 bytes, or at the
                    // end of a row, so a run never crosses a row boundary and its count fits in
                    // one byte.
                    if ((c != current) || (n == 254) || end_line)
                    {
                        // When the run closes on length or row end with the same byte, that byte
                        // still belongs to the run and is counted here.
                        if (c == current)
                            n++;
                        // A run becomes ESC 'C' count only when that is shorter than writing it
                        // out: more than 4 plain bytes, or more than 2 ESC bytes, which are
                        // written doubled. For example, 6 bytes of 0x00 become 00 1B 43 05, the
                        // first byte being written when the run began.
                        if (((current == CGR_ESC) && (n > 2)) ||
                            ((current != CGR_ESC) && (n > 4)))
                        {
                            ln.Add(CGR_ESC);
                            ln.Add(CGR_REP_CHAR);
                            // The count is n-1 because the first byte of the run was already added
                            // to the row when the run started.
                            ln.Add((byte)(n - 1));
                        }
                        else
                        {
                            // Short runs are written out literally; n-1 more copies follow the one
                            // already added, and each ESC is doubled so the decoder reads it as
                            // data.
                            while ((n = n - 1) > 0)
                            {
                                ln.Add(current);
                                if (current == CGR_ESC)
                                    ln.Add(current);
                            }
                        }
                        // The run is closed; the next byte processed starts a new one.
                        n = 0;
                        // The byte that broke the run is not consumed here; stepping i_curr back
                        // makes the next pass start a new run with it, and end the row if it is the
                        // row's last byte.
                        if (c != current)
                        {
                            i_curr--;
                            end_line = false;
                        }
                    }
                    else
                        n++;
                }
                if (end_line)
                {
                    // The first row of the image is always stored in full and becomes the
                    // reference row.
                    if (n_ln == 0)
                    {
                        dst.AddRange(ln);
                        last_ln.Clear();
                        last_ln.AddRange(ln);
                        n_ln++;
                    }
                    else
                    {
                        // Example: rows A, A, A, B give A, then ESC 'L' 2 when B arrives, then B;
                        // if two equal rows end the image, the last row forces the flush and ESC
                        // 'L' 1 is written.
                        bool cmp_ln = CompareLines(ln, last_ln);
                        // Identical rows are counted instead of stored. The count is flushed when
                        // a different row arrives, when it reaches 255, or at the last row of the
                        // image.
                        if (!cmp_ln || (n_ln == 255) || (i_curr == (len - 1)))
                        {
                            if (cmp_ln)
                                n_ln++;
                            if (n_ln > 1)
                            {
                                dst.Add(CGR_ESC);
                                dst.Add(CGR_REP_LINE);
                                // ESC 'L' count tells the decoder to repeat the last stored row
                                // count more times; the row itself was written once before, so
                                // n_ln-1 extra copies are encoded.
                                dst.Add((byte)(n_ln - 1));
                            }
                            if (!cmp_ln)
                            {
                                dst.AddRange(ln);
                                last_ln.Clear();
                                last_ln.AddRange(ln);
                            }
                            // One stored row is pending again: the new row when it differed, or
                            // the unchanged reference row after a repeat block was flushed.
                            n_ln = 1;
                        }
                        else
                            n_ln++;
                    }
                    // Both the row buffer and the run state are reset so nothing carries over into
                    // the next row.
                    ln.Clear();
                    n = 0;
                }
            }
            // The result holds the unchanged header followed by the encoded rows.
            return dst.ToArray();
        }

        private void lvwGrids_SelectedIndexChanged(object sender, EventArgs e)
        {
            AdjustGridControls();
        }

        private void lvwGrids_ItemActivate(object sender, EventArgs e)
        {
            ChangeSelectedGrid();
        }

        private void btnGridAdd_Click(object sender, EventArgs e)
        {
            AddGrid();
        }

        private void btnGridFolder_Click(object sender, EventArgs e)
        {
            AddGridsFromFolder();
        }

        private void btnGridDel_Click(object sender, EventArgs e)
        {
            DelSelectedGrid();
        }

        private void btnGridClear_Click(object sender, EventArgs e)
        {
            ClearGrids();
        }

        /// <summary>
        /// Runs after the device erase. On success it starts the upload of _grids. On failure it
        /// closes the progress dialog with Cancel, or ends the blocking state when no dialog is
        /// shown.
        /// </summary>
        private void OnEndEraseGrids(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndEraseGrids(status, param);
                }));
                return;
            }
            bool ok = SPrnCmd.StatusOK(status);
            if (ok)
            {
                // The dialog label switches to the first file before the load begins;
                // OnGridLoadProgress shows the following ones.
                if (_glp != null)
                {
                    if (_grid_files.Count > 0)
                        _glp.SetMessageFromFileInfo(_grid_files[0]);
                }
                try
                {
                    // Loads the compressed set that btnLoadGrids_Click queued in _grids, keeping
                    // the dev_name set for the erase.
                    _sprn.BeginLoadGrids(_grids, new SPrn.GridLoadNotify(OnGridLoadProgress),
                        new SPrn.EndOpNotify(OnEndGridLoad));
                }
                catch (Exception)
                {
                    // A load that cannot start is handled like a failed erase.
                    ok = false;
                }
            }
            if (!ok)
            {
                ShowSPrnError("Удаление всех разметок из БПУ");
                _sprn.dev_name = null;
                // Without a dialog the lock is released here; with one, closing it with Cancel
                // lets ShowDialog return in btnLoadGrids_Click, which releases the lock.
                if (_glp == null)
                    EndBlockingOp();
                else
                    _glp.End(DialogResult.Cancel);
            }
        }

        /// <summary>
        /// When the callback arrives on another thread, grid_nr is bumped by one before re-entering
        /// on the UI thread. A direct call on the UI thread does not get that increment.
        /// </summary>
        private void OnGridLoadProgress(int grid_nr, int grids_total)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnGridLoadProgress(grid_nr + 1, grids_total);
                })); 
                return;
            }
            if (_glp != null)
            {
                // The label shows the file after grid_nr, when there is one.
                if ((grid_nr + 1) < _grid_files.Count)
                    _glp.SetMessageFromFileInfo(_grid_files[grid_nr + 1]);
                // The progress value is grid_nr itself.
                _glp.UpdateProgress(grid_nr);
            }
        }

        private void OnEndGridLoad(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndGridLoad(status, param);
                }));
                return;
            }
            // The dialog closes with OK whatever the status, so ShowDialog returns in
            // btnLoadGrids_Click; the message below reports the outcome.
            if (_glp == null)
                EndBlockingOp();
            else
                _glp.End(DialogResult.OK);
            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Загрузка разметок бланков в БПУ",
                    "Разметки бланков успешно загружены в БПУ");
            }
            else
            {
                ShowSPrnError("Загрузка разметок бланков в БПУ");
            }
            _sprn.dev_name = null;
        }

        /// <summary>
        /// Reads, compresses and queues every grid in the list, then erases all grids on the device
        /// and loads the new set. The load starts from OnEndEraseGrids. Any read or size error
        /// stops the loop before anything is sent.
        /// </summary>
        private void btnLoadGrids_Click(object sender, EventArgs e)
        {
            bool error = false;
            if (lvwGrids.Items.Count == 0)
                return;
            // Lock first, then rebuild both queues from scratch so no entries from an earlier run
            // remain.
            BeginBlockingOp(cbxSprnCom.Text);
            _grid_files.Clear();
            _grids.Clear();
            foreach (ListViewItem item in lvwGrids.Items)
            {
                // Each item starts as failed and only the successful end of the add clears the
                // flag, so every early exit counts as an error.
                error = true;
                Byte grid_id = GridHeader.NrToId(int.Parse(item.Text));
                string path = item.SubItems[1].Text;
                if (ReadGridBmp(path, grid_id))
                {
                    // Compressed right away, because the next ReadGridBmp overwrites _grid_bmp.
                    Byte[] grid_data = CompressGrid(_grid_bmp);
                    // The compressed size, header included, may not exceed 65536 bytes.
                    if (grid_data.Length > 65536)
                    {
                        MessageBox.Show(this, String.Format("Размер данных файла {0} " +
                            "превышает допустимый.", path), "Загрузка разметок бланков в БПУ",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        try
                        {
                            // Bytes 20..23 of the header are overwritten with the compressed
                            // payload length, excluding the 24-byte header.
                            BitConverter.GetBytes(grid_data.Length - GridHeader.GRID_HEADER_LEN).CopyTo(grid_data, 20);
                            // SortedList.Add throws on a duplicate id, and that exception is
                            // reported here as a read error.
                            _grids.Add(grid_id, grid_data);
                            _grid_files.Add(new FileInfo(path));
                            error = false;
                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show(this, String.Format("Ошибка чтения данных из {0}: {1}",
                                path, ee.Message), "Загрузка разметок бланков в БПУ",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                // The first failure stops the loop, and nothing is sent to the device.
                if (error)
                    break;
            }
            if (!error)
            {
                // The dialog counts up to the number of queued grids and is disposed when the
                // using block ends.
                using (_glp = new frmGridLoadProgress("Передача разметок бланков в БПУ",
                    "Удаление разметок в БПУ", _grids.Count))
                {
                    try
                    {
                        _sprn.BeginGridEraseAll(new SPrn.EndOpNotify(OnEndEraseGrids));
                        // ShowDialog blocks until a completion callback calls _glp.End. The erase
                        // callback chains into the load, and the load's end closes the dialog.
                        _glp.ShowDialog(this);
                    }
                    catch (Exception ee)
                    {
                        EndBlockingOp();
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать передачу разметок в БПУ: {0}",
                            ee.Message), "Загрузка разметок бланков в БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // _glp is cleared so that later callbacks take the EndBlockingOp path instead of
                // using a disposed dialog.
                _glp = null;
            }
            // Releases the lock after the dialog has closed, or after the loop stopped on an
            // error.
            EndBlockingOp();
            if (error)
                ShowSPrnError("Загрузка разметок бланков в БПУ");
        }
        #endregion

        #region Tab operations
        /// <summary>
        /// All six operation buttons share one enabled state.
        /// </summary>
        private void SetSPrnOpControls(bool enabled)
        {
            btnInit.Enabled = enabled;
            btnStatus.Enabled = enabled;
            btnReadNumber.Enabled = enabled;
            btnPrintTicket.Enabled = enabled;
            btnPrintCheque.Enabled = enabled;
            btnSendFile.Enabled = enabled;
        }

        private void EnableSPrnOpControls()
        {
            SetSPrnOpControls(true);
        }

        private void DisableSPrnOpControls()
        {
            SetSPrnOpControls(false);
        }

        private void cbxSprnCom_DropDown(object sender, EventArgs e)
        {
            // The port list is rebuilt each time the drop-down opens, so ports attached since the
            // last look appear.
            FindVComs();
        }

        private void cbxSprnCom_TextChanged(object sender, EventArgs e)
        {
            // Every change, typed or picked, re-evaluates which commands are available.
            ChangeSPrnControls();
        }

        /// <summary>
        /// When the search ends, the combo shows the port found, or it is cleared when nothing was
        /// found. In auto-update mode a found device goes straight into the update, while no device
        /// offers a retry or closes the form.
        /// </summary>
        private void OnEndFindXPrn(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndFindXPrn(status, param);
                }));
                return;
            }
            string vcom_name = null;
            if (SPrnCmd.StatusOK(status))
            {
                // On success param carries the DeviceInfo of the device found.
                if (param != null)
                    vcom_name = (param as DeviceInfo).vcom_name;
            }
            // Assigning the text also raises cbxSprnCom_TextChanged; an empty result clears the
            // combo and so disables the device commands.
            cbxSprnCom.Text = vcom_name;
            ChangeSPrnControls();
            // The lock is undone by hand instead of through EndBlockingOp, so the device controls
            // keep the state ChangeSPrnControls just set from the port found, rather than all
            // being enabled.
            cbxSprnCom.Enabled = true;
            btnFindXPrn.Enabled = true;
            cbxRtsCts.Enabled = true;
            Cursor = Cursors.Default;
            if (_auto_update)
            {
                if (vcom_name == null)
                {
                    if (MessageBox.Show(this, "БПУ \"СПЕКТР-ДС\" не найдено. " +
                        "Повторить поиск ?", "Обновление БПУ", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) ==
                        DialogResult.Yes)
                    {
                        // Yes starts another search, and return leaves the form open for its
                        // result.
                        btnFindXPrn_Click(this, EventArgs.Empty);
                        return;
                    }
                    Close();
                    return;
                }
                // A device was found in auto mode, so the update starts with the path the
                // constructor set.
                btnUpdate_Click(this, EventArgs.Empty);
            }
        }

        private void btnFindXPrn_Click(object sender, EventArgs e)
        {
            // No port is selected for the search, and the combo stays locked until OnEndFindXPrn.
            BeginBlockingOp(null);
            try
            {
                _sprn.BeginFindSPrn(null, new SPrn.EndOpNotify(OnEndFindXPrn));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать поиск БПУ: {0}",
                    ex.Message), "Поиск БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnEndInit(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndInit(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                // The factory number is read from _sprn after the operation has filled it.
                ShowSPrnInfo("Инициализация БПУ", String.Format("Инициализация выполнена; " +
                    "заводской номер БПУ {0}", _sprn.sprn_number));
            }
            else
            {
                ShowSPrnError("Инициализация БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnInit_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginInit(new SPrn.EndOpNotify(OnEndInit));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать инициализацию БПУ: {0}",
                    ex.Message), "Инициализация БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnEndStatus(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndStatus(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                // Shows the code from _sprn.status together with its text.
                ShowSPrnInfo("Статус БПУ", String.Format("Статус БПУ: {0:X2} ({1})", 
                    _sprn.status, SPrnCmd.StatusToString(_sprn.status)));
            }
            else
            {
                ShowSPrnError("Статус БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnStatus_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginGetStatus(new SPrn.EndOpNotify(OnEndStatus));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать запрос статуса БПУ: {0}",
                    ex.Message), "Статус БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnEndBlankNumber(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndBlankNumber(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                // The number is taken from _sprn after the read.
                ShowSPrnInfo("Номер бланка", String.Format("Номер бланка: {0}", _sprn.blank_number));
            }
            else
            {
                ShowSPrnError("Номер бланка");
            }
            _sprn.dev_name = null;
        }

        private void btnReadNumber_Click(object sender, EventArgs e)
        {
            // The dialog supplies nr_reps, passed on as the repetition count; Cancel starts
            // nothing.
            using (frmNrReps f = new frmNrReps("Номер бланка", 1))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    BeginBlockingOp(cbxSprnCom.Text);
                    try
                    {
                        _sprn.BeginBlankNumber(f.nr_reps, new SPrn.EndOpNotify(OnEndBlankNumber));
                    }
                    catch (Exception ex)
                    {
                        EndBlockingOp();
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать чтение номера бланка: {0}",
                            ex.Message));
                    }
                }
            }
        }

        private void OnEndPrintTicket(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndPrintTicket(status, param);
                }));
                return;
            }
            EndBlockingOp();
            // Success is silent; only a failed status is reported.
            if (!SPrnCmd.StatusOK(status))
                ShowSPrnError("Печать на БСО");
            _sprn.dev_name = null;
        }

        /// <summary>
        /// Shared start for the ticket test, the cheque test and file sending: locks the UI, starts
        /// the print, and undoes the lock itself if the start throws.
        /// </summary>
        private void BeginPrintTicket(string title, Byte[] data, int nr_reps, SPrn.EndOpNotify end_notify)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginPrintTicket(data, nr_reps, end_notify);
            }
            catch (Exception e)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать печать билета: {0}",
                    e.Message), "Печать билета", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnPrintTicket_Click(object sender, EventArgs e)
        {
            using (frmNrReps f = new frmNrReps("Печать билета", 1))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // The embedded ticket resource is sent unchanged.
                    BeginPrintTicket("Печать билета", Resources.ticket, f.nr_reps,
                        new SPrn.EndOpNotify(OnEndPrintTicket));
                }
            }
        }

        private void btnPrintCheque_Click(object sender, EventArgs e)
        {
            using (frmNrReps f = new frmNrReps("Печать чека ИПТ", 1))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // Same path as the ticket test, with the ticket_ipt resource.
                    BeginPrintTicket("Печать чека ИПТ", Resources.ticket_ipt, f.nr_reps,
                        new SPrn.EndOpNotify(OnEndPrintTicket));
                }
            }
        }

        private void OnEndPrintLog(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndPrintLog(status, param);
                }));
                return;
            }
            EndBlockingOp();
            // As for tickets, only failures are reported.
            if (!SPrnCmd.StatusOK(status))
                ShowSPrnError("Печать на контрольной ленте");
            _sprn.dev_name = null;
        }

        /// <summary>
        /// Log-tape counterpart of BeginPrintTicket, used only by btnSendFile_Click for data that
        /// IsLogData recognises.
        /// </summary>
        private void BeginPrintLog(string title, Byte[] data, int nr_reps, SPrn.EndOpNotify end_notify)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginPrintLog(data, nr_reps, end_notify);
            }
            catch (Exception e)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать печать контрольной ленты: {0}",
                    e.Message), "Печать контрольной ленты", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns true when the data, after any leading zero bytes, starts with ESC followed by
        /// 'l' or '`'. Such files are sent as log-tape printing, and all others as ticket printing.
        /// An empty array returns false.
        /// </summary>
        private bool IsLogData(Byte[] data)
        {
            bool is_log = false;
            bool after_esc = false;
            // Zero bytes are skipped, the first ESC arms after_esc, and the byte after it decides:
            // 00 00 ESC SPRN_LOG gives true, while a leading byte that is neither zero nor ESC, or
            // ESC followed by any other byte, gives false.
            foreach (Byte b in data)
            {
                if (after_esc)
                {
                    if ((b == SPrnCmd.SPRN_LOG) || (b == SPrnCmd.SPRN_LOG1))
                    {
                        is_log = true;
                        break;
                    }
                    else
                        break;
                }
                else if (b == SPrnCmd.SPRN_ESC)
                {
                    after_esc = true;
                    continue;
                }
                else if (b != 0)
                    break;
            }
            return is_log;
        }

        private void btnSendFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.AddExtension = true;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = "bin";
            dlg.Filter = "Файлы данных (*.bin)|*.bin|Все файлы (*.*)|*.*";
            dlg.InitialDirectory = null;
            dlg.Multiselect = false;
            dlg.RestoreDirectory = false;
            dlg.ShowHelp = false;
            dlg.SupportMultiDottedExtensions = true;
            dlg.Title = "Файл данных для БПУ";
            dlg.ValidateNames = true;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                string path = dlg.FileName;
                string err_msg = null;
                FileInfo info = new FileInfo(path);
                // Size is checked from the file system first, so an oversized or empty file is
                // never read.
                if (info.Length > MAX_DATA_FILE_SIZE)
                    err_msg = String.Format("Файл {0} слишком большой", path);
                else if (info.Length == 0)
                    err_msg = String.Format("Файл {0} не содержит данных", path);
                else try
                {
                    // The whole file goes out as one block; nothing is parsed beyond the IsLogData
                    // test.
                    Byte[] data = File.ReadAllBytes(path);
                    using (frmNrReps f = new frmNrReps("Передача файла", 1))
                    {
                        if (f.ShowDialog(this) == DialogResult.OK)
                        {
                            // Files starting with the log prefix go to the log tape, all others to
                            // ticket printing.
                            if (IsLogData(data))
                                BeginPrintLog("Передача файла", data, f.nr_reps, new SPrn.EndOpNotify(OnEndPrintLog));
                            else
                                BeginPrintTicket("Передача файла", data, f.nr_reps, new SPrn.EndOpNotify(OnEndPrintTicket));
                        }
                    }
                }
                catch (Exception ee)
                {
                    err_msg = String.Format("Ошибка чтения из файла {0}: {1}", path, ee.Message);
                }
                if (err_msg != null)
                    MessageBox.Show(this, err_msg, "Передача файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Tab RFID
        /// <summary>
        /// Every RFID button shares one enabled state, whatever the form layout set initially.
        /// </summary>
        private void SetSPrnRfidControls(bool enabled)
        {
            btnRfidFind.Enabled = enabled;
            btnRfidSetKey.Enabled = enabled;
            btnRfidLoadKey.Enabled = enabled;
            btnRfidReadM1K.Enabled = enabled;
            btnRfidReadM4K.Enabled = enabled;
            btnRfidReadMUL.Enabled = enabled;
            btnRfidReadData.Enabled = enabled;
        }

        private void EnableSPrnRfidControls()
        {
            SetSPrnRfidControls(true);
        }

        private void DisableSPrnRfidControls()
        {
            SetSPrnRfidControls(false);
        }

        private void OnEndFindRfid(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndFindRfid(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                // Type and UID are read from _sprn after the search; RfidType.GetString turns the
                // type code into text.
                ShowSPrnInfo("Поиск метки RFID", "Найдена метка RFID. " +
                    String.Format("Тип: {0}; UID {1}", RfidType.GetString(_sprn.rfid_type), 
                    _sprn.rfid_uid));
            }
            else
            {
                ShowSPrnError("Поиск метки RFID");
            }
            _sprn.dev_name = null;
        }

        private void btnRfidFind_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginFindRfid(new SPrn.EndOpNotify(OnEndFindRfid));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать поиск метки RFID: {0}",
                    ex.Message), "Поиск метки RFID", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnEndSetRfidKey(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndSetRfidKey(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Установка ключа аутентификации", "Ключ аутентификации RFID успешно установлен");
            }
            else
            {
                ShowSPrnError("Установка ключа аутентификации");
            }
            _sprn.dev_name = null;
        }

        private void btnRfidSetKey_Click(object sender, EventArgs e)
        {
            // Opens with the last values; the last argument is what distinguishes this dialog from
            // the one in btnRfidLoadKey_Click.
            using (frmRfidKey f = new frmRfidKey(_rfid_key_type, _rfid_key_location, _rfid_key, true))
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // The values are saved as soon as the dialog is confirmed, so they are kept
                    // even if the operation then fails.
                    _rfid_key_type = f.key_type;
                    _rfid_key_location = f.key_location;
                    _rfid_key = f.key;
                    BeginBlockingOp(cbxSprnCom.Text);
                    try
                    {
                        _sprn.BeginSetRfidKey(_rfid_key_type, _rfid_key_location, _rfid_key,
                            new SPrn.EndOpNotify(OnEndSetRfidKey));
                    }
                    catch (Exception ex)
                    {
                        EndBlockingOp();
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать установку ключа " +
                            "аутентификации RFID: {0}", ex.Message), "Установка ключа аутентификации",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void OnEndLoadRfidKey(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndLoadRfidKey(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Запись ключа аутентификации", "Ключ аутентификации RFID успешно записан в считыватель");
            }
            else
            {
                ShowSPrnError("Запись ключа аутентификации");
            }
            _sprn.dev_name = null;
        }

        private void btnRfidLoadKey_Click(object sender, EventArgs e)
        {
            // Same dialog and saving as btnRfidSetKey_Click, with false as the last argument; the
            // key then goes to BeginLoadRfidKey.
            using (frmRfidKey f = new frmRfidKey(_rfid_key_type, _rfid_key_location, _rfid_key, false))
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    _rfid_key_type = f.key_type;
                    _rfid_key_location = f.key_location;
                    _rfid_key = f.key;
                    BeginBlockingOp(cbxSprnCom.Text);
                    try
                    {
                        _sprn.BeginLoadRfidKey(_rfid_key_type, _rfid_key_location, _rfid_key,
                            new SPrn.EndOpNotify(OnEndLoadRfidKey));
                    }
                    catch (Exception ex)
                    {
                        EndBlockingOp();
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать запись ключа " +
                            "аутентификации RFID: {0}", ex.Message), "Запись ключа аутентификации",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a hex dump of len bytes to sb, 16 per row with a "--" gap after 8, followed by a
        /// text column where bytes outside 32..127 show as '.'. A length of 4 is labelled as a page
        /// and any other length as a sector. A failed status adds only the error code.
        /// </summary>
        private void AddRfidSectorData(StringBuilder sb, int sector, Byte status, Byte[] data,
            int start, int len)
        {
            // A blank line separates this block from the previous one.
            if (sb.Length > 0)
                sb.AppendLine();
            // Sectors are printed with two digits, so sector 3 shows as 03.
            sb.AppendFormat("{0} {1:d2}", len == MifareMetrics.RFID_PAGE_SIZE_MUL ? "СТРАНИЦА" : "СЕКТОР", sector);
            if (SPrnCmd.StatusOK(status))
            {
                sb.AppendLine();
                StringBuilder line = new StringBuilder(80);
                // ch collects the text column of the current row, at most 16 characters.
                byte[] ch = new byte[16];
                int i_ch = 0;
                // Rounds up to a whole row of 16 so that the last, partial row is still terminated
                // and printed. For example, len 4 gives end 16.
                int end = ((len + 15) / 16) * 16;
                for (int i = 0; i < end; i++)
                {
                    if (i % 16 == 0)
                    {
                        line.Remove(0, line.Length);
                        i_ch = 0;
                        // Each row starts with its offset in four hex digits, so the second row
                        // begins with 0010:.
                        line.AppendFormat("{0:X4}:", i);
                    }
                    else if ((i > 0) && (i % 8 == 0))
                    {
                        line.Append(" --");
                    }
                    // Positions past len only keep the row counter going so the last row still
                    // gets closed and printed.
                    if (i < len)
                    {
                        byte b = data[start + i];
                        line.AppendFormat(" {0:X2}", b);
                        // Printable bytes are passed through SPrn.RecodeByte for display; every
                        // other byte shows as 46, the '.' character.
                        if ((b >= 32) && (b <= 127))
                            b = SPrn.RecodeByte(b);
                        else
                            b = 46;
                        ch[i_ch++] = b;
                    }
                    if ((i + 1) % 16 == 0)
                    {
                        // Example for a 4-byte page: one row 0000: followed by the four hex bytes,
                        // then the four text characters.
                        line.AppendFormat("    {0}", Encoding.Default.GetString(ch, 0, i_ch));
                        sb.AppendLine(line.ToString());
                    }
                }
            }
            else
            {
                sb.AppendFormat("  ОШИБКА {0:X2}", status).AppendLine();
            }
        }

        /// <summary>
        /// Returns the card type code for the pressed read button, or 0 for any other button, which
        /// makes btnRfidRead_Click do nothing.
        /// </summary>
        private Byte GetRfidType(Button btn)
        {
            Byte ret = RfidType.UNKNOWN;
            if (Object.ReferenceEquals(btn, btnRfidReadM1K))
                ret = RfidType.MIFARE_1K;
            else if (Object.ReferenceEquals(btn, btnRfidReadM4K))
                ret = RfidType.MIFARE_4K;
            else if (Object.ReferenceEquals(btn, btnRfidReadMUL))
                ret = RfidType.MIFARE_ULTRALIGHT;
            return ret;
        }

        /// <summary>
        /// Handles the RFID read completion. In dump mode each sector is requested separately, and
        /// this callback requests the next one until _rfid_last_sector, so one bad sector is logged
        /// as an error line without stopping the dump. Otherwise one request covered the whole
        /// range, and the returned buffer is split into sectors by their sizes.
        /// </summary>
        private void OnEndRfidRead(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndRfidRead(status, param);
                }));
                return;
            }
            bool done = false;
            bool show_error = false;
            string err_msg = null;
            // param is the sector data when the read returned a byte array, otherwise null.
            Byte[] data = param as Byte[];
            if (_rfid_dump_mode)
            {
                // In dump mode each reply holds one sector starting at offset 0; its status is
                // passed on so a failed sector becomes an error line in the dump.
                AddRfidSectorData(_rfid_hex_dump, _rfid_nr_sector, status, data, 0,
                    MifareMetrics.GetSectorSize(_rfid_type, _rfid_nr_sector));
                // More sectors are left: request the next one and keep the lock until the chain
                // ends.
                if (_rfid_nr_sector < _rfid_last_sector)
                {
                    try
                    {
                        // Advanced before the request so the message below names the sector that
                        // could not be started.
                        _rfid_nr_sector++;
                        _sprn.BeginRfidRead(_rfid_type, _rfid_nr_sector, _rfid_nr_sector,
                            new SPrn.EndOpNotify(OnEndRfidRead));
                    }
                    catch (Exception e)
                    {
                        err_msg = String.Format("Невозможно начать чтение сектора {0}: {1}.",
                            _rfid_nr_sector, e.Message);
                        show_error = true;
                        done = true;
                    }
                }
                else
                {
                    done = true;
                }
            }
            else
            {
                // A whole-range read finishes with this single reply.
                done = true;
                if (SPrnCmd.StatusOK(status))
                {
                    // Sectors are cut from the reply by their own sizes; three sectors of 64 bytes
                    // would start at offsets 0, 64 and 128.
                    int start = 0;
                    for (int i_sect = _rfid_first_sector; i_sect <= _rfid_last_sector; i_sect++)
                    {
                        int len = MifareMetrics.GetSectorSize(_rfid_type, i_sect);
                        AddRfidSectorData(_rfid_hex_dump, i_sect, status, data, start, len);
                        start += len;
                    }
                }
                else
                {
                    show_error = true;
                }
            }
            if (done)
            {
                // Unlocks only once nothing more is pending.
                EndBlockingOp();
                if (show_error)
                {
                    if (err_msg == null)
                        ShowSPrnError("Чтение данных RFID");
                    else
                        MessageBox.Show(this, err_msg, "Чтение данных RFID", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // The dump is shown even when some sectors failed in dump mode, since those
                    // appear as error lines.
                    using (frmRfidRawData f = new frmRfidRawData(_rfid_hex_dump.ToString()))
                    {
                        f.ShowDialog(this);
                    }
                }
                _sprn.dev_name = null;
            }
        }

        /// <summary>
        /// Shared by the three card-type buttons; the sender decides the card type. The saved
        /// sector range is clamped to the card's sector count and swapped if it is reversed before
        /// the dialog shows it.
        /// </summary>
        private void btnRfidRead_Click(object sender, EventArgs e)
        {
            // Any sender that is not one of the three read buttons yields UNKNOWN and nothing
            // happens.
            _rfid_type = GetRfidType(sender as Button);
            if (_rfid_type != RfidType.UNKNOWN)
            {
                int nr_sectors = MifareMetrics.GetNrSectors(_rfid_type);
                // Example: a saved range 20..39 with a card type of 16 sectors becomes 15..15.
                if (_rfid_first_sector >= nr_sectors)
                    _rfid_first_sector = nr_sectors - 1;
                if (_rfid_last_sector >= nr_sectors)
                    _rfid_last_sector = nr_sectors - 1;
                if (_rfid_first_sector > _rfid_last_sector)
                {
                    int l = _rfid_first_sector;
                    _rfid_first_sector = _rfid_last_sector;
                    _rfid_last_sector = l;
                }
                using (frmRfidSectors f = new frmRfidSectors(_rfid_type, _rfid_dump_mode,
                    _rfid_first_sector, _rfid_last_sector))
                {
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        _rfid_dump_mode = f.dump;
                        _rfid_first_sector = f.first_sector;
                        _rfid_last_sector = f.last_sector;
                        // Dump mode starts from the first sector of the range.
                        _rfid_nr_sector = _rfid_first_sector;
                        // The previous dump is cleared before the new read starts.
                        _rfid_hex_dump.Remove(0, _rfid_hex_dump.Length);
                        BeginBlockingOp(cbxSprnCom.Text);
                        try
                        {
                            // In dump mode only the first sector is requested and OnEndRfidRead
                            // asks for the rest; otherwise the whole range is requested at once.
                            _sprn.BeginRfidRead(_rfid_type, _rfid_first_sector,
                                _rfid_dump_mode ? _rfid_first_sector : _rfid_last_sector,
                                new SPrn.EndOpNotify(OnEndRfidRead));
                        }
                        catch (Exception ex)
                        {
                            EndBlockingOp();
                            _sprn.dev_name = null;
                            MessageBox.Show(this, String.Format("Невозможно начать чтение данных RFID: {0}",
                                ex.Message), "Чтение данных RFID", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        private void OnEndRfidReadData(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndRfidReadData(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                // param is the text description; a null or non-string param shows the no-data
                // message.
                string desc = param as string;
                if (desc == null)
                {
                    ShowSPrnInfo("Чтение транспортного требования RFID", "Данные отсутствуют");
                }
                else
                {
                    ShowSPrnInfo("Чтение транспортного требования RFID", desc);
                }
            }
            else
            {
                ShowSPrnError("Чтение транспортного требования RFID");
            }
            _sprn.dev_name = null;
        }

        private void btnRfidReadData_Click(object sender, EventArgs e)
        {
            // Takes no input; the result arrives in OnEndRfidReadData.
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                _sprn.BeginRfidReadData(new SPrn.EndOpNotify(OnEndRfidReadData));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать чтение данных RFID: {0}",
                    ex.Message), "Чтение данных RFID", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Tab settings
        /// <summary>
        /// Labels and value boxes are switched together with the two buttons.
        /// </summary>
        private void SetSPrnSettingsControls(bool enabled)
        {
            lblBlankLen.Enabled = enabled;
            valBlankLen.Enabled = enabled;
            lblBlankWidth.Enabled = enabled;
            valBlankWidth.Enabled = enabled;
            lblBlankNrOffs.Enabled = enabled;
            valBlankNrOffs.Enabled = enabled;
            lblLeftOffs.Enabled = enabled;
            valLeftOffs.Enabled = enabled;
            lblFirstLineOffs.Enabled = enabled;
            valFirstLineOffs.Enabled = enabled;
            lblInterline.Enabled = enabled;
            valInterline.Enabled = enabled;
            btnReadSettings.Enabled = enabled;
            btnWriteSettings.Enabled = enabled;
        }

        private void EnableSPrnSettingsControls()
        {
            SetSPrnSettingsControls(true);
        }

        private void DisableSPrnSettingsControls()
        {
            SetSPrnSettingsControls(false);
        }

        private void GetSettingsValues(SPrnSettings settings)
        {
            // The boxes hold whole numbers, so the decimal to int cast loses nothing.
            settings.blank_len = (int)valBlankLen.Value;
            settings.blank_width = (int)valBlankWidth.Value;
            settings.blank_nr_offs = (int)valBlankNrOffs.Value;
            settings.left_offs = (int)valLeftOffs.Value;
            settings.first_line_offs = (int)valFirstLineOffs.Value;
            settings.interline = (int)valInterline.Value;
        }

        private void SetSettingsValues(SPrnSettings settings)
        {
            // Each value must lie within the box's Minimum and Maximum from the layout, since
            // NumericUpDown throws on values outside that range.
            valBlankLen.Value = settings.blank_len;
            valBlankWidth.Value = settings.blank_width;
            valBlankNrOffs.Value = settings.blank_nr_offs;
            valLeftOffs.Value = settings.left_offs;
            valFirstLineOffs.Value = settings.first_line_offs;
            valInterline.Value = settings.interline;
        }

        private void OnEndReadSettings(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndReadSettings(status, param);
                }));
                return;
            }
            EndBlockingOp();

            if (SPrnCmd.StatusOK(status))
            {
                // _sprn_settings was filled by the read; on failure the boxes keep their previous
                // values.
                SetSettingsValues(_sprn_settings);
            }
            else
            {
                ShowSPrnError("Чтение настроек БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnReadSettings_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                // The read writes into the shared _sprn_settings object.
                _sprn.BeginReadSettings(_sprn_settings,
                    new SPrn.EndOpNotify(OnEndReadSettings));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать чтение настроек БПУ: {0}",
                    ex.Message), "Чтение настроек БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnEndWriteSettings(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndWriteSettings(status, param);
                }));
                return;
            }
            EndBlockingOp();

            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Запись настроек в БПУ", "Настройки успешно переданы в БПУ");
            }
            else
            {
                ShowSPrnError("Запись настроек в БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnWriteSettings_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            // Values are copied after the lock, while the boxes are disabled and cannot change.
            GetSettingsValues(_sprn_settings);
            try
            {
                _sprn.BeginWriteSettings(_sprn_settings, new SPrn.EndOpNotify(OnEndWriteSettings));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать запись настроек в БПУ: {0}",
                    ex.Message), "Запись настроек в БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Tab SPRN grids
        private void AdjustSPrnGridControls()
        {
            bool list_empty = lvwSPrnGrids.Items.Count == 0;
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            bool item_sel = lvwSPrnGrids.SelectedItems.Count == 1;

            // Listing needs a port; saving or erasing one grid needs a selection; the
            // all-operations need a non-empty list.
            btnGridLst.Enabled = sprn_sel;
            btnGridUpload.Enabled = item_sel;
            btnGridUploadAll.Enabled = !list_empty;
            btnGridErase.Enabled = item_sel;
            btnGridEraseAll.Enabled = !list_empty;

            lvwSPrnGrids.Columns[lvwSPrnGrids.Columns.Count - 1].Width = -2;
        }

        /// <summary>
        /// Used only to switch everything off when an operation starts; EnableSPrnGridControls does
        /// the reverse.
        /// </summary>
        private void SetSPrnGridControls(bool enabled)
        {
            lvwSPrnGrids.Enabled = enabled;
            btnGridLst.Enabled = enabled;
            btnGridUpload.Enabled = enabled;
            btnGridUploadAll.Enabled = enabled;
            btnGridErase.Enabled = enabled;
            btnGridEraseAll.Enabled = enabled;
        }

        /// <summary>
        /// Re-enabling goes through AdjustSPrnGridControls instead of simply enabling every
        /// control, so the buttons again follow the list and selection state.
        /// </summary>
        private void EnableSPrnGridControls()
        {
            lvwSPrnGrids.Enabled = true;
            AdjustSPrnGridControls();
        }

        private void DisableSPrnGridControls()
        {
            SetSPrnGridControls(false);
        }

        private void FillGridLst(SortedList<Byte, GridHeader> lst)
        {
            lvwSPrnGrids.Items.Clear();
            // Rows are rebuilt from the device list: number from the id via IdToNr, the stored
            // name, and the header's w and h as WxH, for example 10x5.
            foreach (KeyValuePair<Byte, GridHeader> gh in lst)
                lvwSPrnGrids.Items.Add(new ListViewItem(new string[] {GridHeader.IdToNr(gh.Value.id).ToString(),
                    gh.Value.name, String.Format("{0}x{1}",gh.Value.w,gh.Value.h)}));
            AdjustSPrnGridControls();
        }

        private void lvwSPrnGrids_SelectedIndexChanged(object sender, EventArgs e)
        {
            AdjustSPrnGridControls();
        }

        private void OnEndGridLst(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndGridLst(status, param);
                }));
                return;
            }
            // Also reached after a single or full erase, which re-read the list; in those chains
            // this is where the lock is released.
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                FillGridLst(param as SortedList<byte, GridHeader>);
            }
            else
            {
                ShowSPrnError("Получение списка разметок из БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnGridLst_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                // The device list arrives in OnEndGridLst as a SortedList of headers keyed by id.
                _sprn.BeginGridLst(new SPrn.EndOpNotify(OnEndGridLst));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать получение списка разметок из БПУ: {0}",
                    ex.Message), "Получение списка разметок из БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reverses CompressGrid: reads the 24-byte header, expands the rows from offset 24 onward,
        /// and inverts every byte back to the bitmap's polarity. Returns null if the data is
        /// shorter than 25 bytes or if decoding ends in any state other than Regular, for example
        /// after an unknown escape code or a count that runs past the row or the image.
        /// </summary>
        private Bitmap DecompressGrid(Byte[] grid_data)
        {
            if ((grid_data == null) || (grid_data.Length <= GridHeader.GRID_HEADER_LEN))
                return null;
            // Header fields give the row length in bytes (w) and the height in 8-row units (h).
            GridHeader hdr = new GridHeader(grid_data, 0);
            // Example: w = 10 and h = 5 give an 80x40 pixel bitmap and a 10-byte row buffer.
            int w = hdr.w * 8;
            int h = hdr.h * 8;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly,
                PixelFormat.Format1bppIndexed);
            IntPtr bmp_ptr = bd.Scan0;
            // ln collects one decoded row before it is copied into the bitmap.
            Byte[] ln = new byte[hdr.w];
            // i_line is the fill level of ln, n_lines the rows written so far, and i_rep how many
            // times the next full row is written.
            int i_line = 0;
            int n_lines = 0;
            int i_rep = 1;
            DecompressState state = DecompressState.Regular;
            // Decoding starts right after the header.
            for (int i = GridHeader.GRID_HEADER_LEN; i < grid_data.Length; i++)
            {
                Byte b = grid_data[i];
                switch (state)
                {
                    case DecompressState.Regular:
                        // Plain bytes are flipped as they are stored, restoring the polarity the
                        // picture file had.
                        if (b == CGR_ESC)
                            state = DecompressState.Esc;
                        else
                            ln[i_line++] = (byte)(b ^ 0xFF);
                        break;

                    case DecompressState.Esc:
                        switch (b)
                        {
                            case CGR_ESC:
                                // ESC ESC stands for one literal ESC data byte.
                                ln[i_line++] = (byte)(b ^ 0xFF);
                                state = DecompressState.Regular;
                                break;

                            case CGR_REP_CHAR:
                                // A character repeat needs a previous byte in the current row to
                                // copy, so it cannot open a row.
                                if (i_line > 0)
                                    state = DecompressState.RepCh;
                                else
                                    state = DecompressState.Error;
                                break;

                            case CGR_REP_LINE:
                                // A row repeat is valid only at a row boundary and only after at
                                // least one row has been written.
                                if ((n_lines > 0) && (i_line == 0))
                                    state = DecompressState.RepLn;
                                else
                                    state = DecompressState.Error;
                                break;

                            default:
                                state = DecompressState.Error;
                                break;
                        }
                        break;

                    case DecompressState.RepCh:
                        // The repeat count must not run past the end of the row buffer hdr.w;
                        // otherwise decoding stops with an error.
                        if ((i_line + b) > ln.Length)
                        {
                            state = DecompressState.Error;
                        }
                        else
                        {
                            // The copied byte is already flipped, so the repeats need no further
                            // change.
                            Byte b_rep = ln[i_line - 1];
                            for (int j = 0; j < b; j++)
                                ln[i_line + j] = b_rep;
                            i_line += b;
                            state = DecompressState.Regular;
                        }
                        break;

                    case DecompressState.RepLn:
                        // The row repeat must not produce more rows than the header height h.
                        if ((n_lines + b) > h)
                        {
                            state = DecompressState.Error;
                        }
                        else
                        {
                            // Example: ESC 'L' 2 writes the previous row two more times.
                            i_rep = b;
                            // Marks the buffer as a full row so the block below writes the
                            // previous row i_rep times.
                            i_line = ln.Length;
                            state = DecompressState.Regular;
                        }
                        break;
                }
                if (state == DecompressState.Error)
                    break;
                // A full row, or a row repeat, is now flushed to the bitmap.
                if ((state == DecompressState.Regular) && (i_line == ln.Length))
                {
                    int j = 0;
                    // Writes the row i_rep times; ln still holds the last row, which is how ESC
                    // 'L' repeats it.
                    while (j < i_rep)
                    {
                        Marshal.Copy(ln, 0, bmp_ptr, ln.Length);
                        // Moves the bitmap pointer by ln.Length per row, which assumes the bitmap
                        // stride equals hdr.w bytes. ToInt64 keeps 64-bit addresses whole.
                        bmp_ptr = (IntPtr)(bmp_ptr.ToInt64() + ln.Length);
                        j++;
                        n_lines++;
                    }
                    // Decoding stops once h rows are written, and any trailing bytes are ignored.
                    if (n_lines >= h)
                        break;
                    // Back to writing each row once, with an empty buffer.
                    i_rep = 1;
                    i_line = 0;
                }
            }
            // Unlocked before the state check, on every path out of the loop.
            bmp.UnlockBits(bd);
            // Data ending right after an ESC or before a count byte leaves a non-Regular state and
            // also returns null.
            if (state != DecompressState.Regular)
            {
                bmp = null;
            }
            return bmp;
        }

        /// <summary>
        /// Saves one grid read from the device. The format is chosen by extension, and anything
        /// other than png, gif or tiff is saved as BMP. In "save all" mode it then requests the
        /// next list item. Only a single-grid read ends the blocking state here; the multi-grid
        /// path ends it in GridUploadAll after the dialog closes.
        /// </summary>
        private void OnEndGridUpload(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndGridUpload(status, param);
                }));
                return;
            }
            if (SPrnCmd.StatusOK(status))
            {
                ImageFormat ifmt = ImageFormat.Bmp;
                switch (Path.GetExtension(_grid_upload_path).ToLower())
                {
                    case ".png":
                        ifmt = ImageFormat.Png;
                        break;
                    case ".gif":
                        ifmt = ImageFormat.Gif;
                        break;
                    case ".tiff":
                        ifmt = ImageFormat.Tiff;
                        break;
                }
                try
                {
                    // A null result from DecompressGrid is turned into an exception so it takes
                    // the same error path as a failed save.
                    using (Bitmap bmp = DecompressGrid(param as Byte[]))
                    {
                        if (bmp == null)
                            throw new Exception("Неверный формат данных разметки.");
                        bmp.Save(_grid_upload_path, ifmt);
                    }
                    // Counted only after the file was saved.
                    _nr_grids_read++;
                    if (_glp != null)
                        _glp.UpdateProgress(_nr_grids_read);
                    if (_nr_grids_read < _nr_grids_to_read)
                    {
                        // The next item is the one at index _nr_grids_read, so grids are saved in
                        // list order and named from the list's name column.
                        ListViewItem item = lvwSPrnGrids.Items[_nr_grids_read];
                        Byte grid_id = GridHeader.NrToId(int.Parse(item.Text));
                        string path = Path.Combine(_grid_upload_dir, item.SubItems[1].Text);
                        // If the next read cannot start, BeginGridUpload has already shown why and
                        // the batch ends with Cancel.
                        if (!BeginGridUpload(grid_id, path) && (_glp != null))
                            _glp.End(DialogResult.Cancel);
                    }
                    else
                    {
                        // A batch reports the folder; a single read reports the file.
                        if (_nr_grids_to_read > 1)
                        {
                            MessageBox.Show(this, "Разметки бланков были сохранены " +
                                String.Format("в каталоге {0}", _grid_upload_dir),
                                "Чтение разметок из БПУ", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(this, String.Format("Разметка была сохранена в файл {0}",
                                _grid_upload_path), "Чтение разметки из БПУ", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        if (_glp != null)
                            _glp.End(DialogResult.OK);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(this, String.Format("Ошибка записи разметки в файл {0}: {1}",
                        _grid_upload_path, e.Message), "Чтение разметки из БПУ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A save error ends the batch, and the remaining grids are not read.
                    if (_glp != null)
                        _glp.End(DialogResult.Cancel);
                }
            }
            else
            {
                ShowSPrnError("Чтение разметки из БПУ");
                if (_glp != null)
                    _glp.End(DialogResult.Cancel);
            }
            // For a batch read, GridUploadAll ends the blocking state after the dialog returns.
            if (_nr_grids_to_read == 1)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
            }
        }

        /// <summary>
        /// Starts reading one grid into path. The blocking state is entered and undone here only
        /// for a single read (_nr_grids_to_read == 1), because GridUploadAll manages it for
        /// batches. Returns false if the request could not be started.
        /// </summary>
        private bool BeginGridUpload(Byte id, string path)
        {
            bool ret = false;
            // do_end is fixed at entry, so the lock is taken and released here only for single
            // reads.
            bool do_end = _nr_grids_to_read == 1;
            if (do_end)
                BeginBlockingOp(cbxSprnCom.Text);
            // Stored before the request so OnEndGridUpload saves to this path.
            _grid_upload_path = path;
            try
            {
                _sprn.BeginGridUpload(id, new SPrn.EndOpNotify(OnEndGridUpload));
                ret = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(this, String.Format("Невозможно начать чтение разметки из БПУ: {0}",
                    e.Message), "Чтение разметки из БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (do_end)
                {
                    EndBlockingOp();
                    _sprn.dev_name = null;
                }
            }
            return ret;
        }

        private void btnGridUpload_Click(object sender, EventArgs e)
        {
            if (lvwSPrnGrids.SelectedItems.Count != 1)
                return;
            ListViewItem item = lvwSPrnGrids.SelectedItems[0];
            int nr;
            // NumberStyles.None accepts digits only, so a text with a sign, spaces or letters goes
            // to the error message.
            if (int.TryParse(item.Text, NumberStyles.None, null, out nr))
            {
                Byte grid_id = GridHeader.NrToId(nr);
                // The device name is offered as the file name.
                string path = item.SubItems[1].Text;
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.AddExtension = true;
                    dlg.CheckFileExists = false;
                    dlg.CheckPathExists = true;
                    dlg.CreatePrompt = false;
                    dlg.DefaultExt = ".bmp";
                    dlg.FileName = path;
                    dlg.Filter = "Файлы BMP (*.bmp)|*.bmp|Файлы PNG (*.png)|*.png|" +
                        "Файлы GIF (*.gif)|*.gif|Файлы TIFF (*.tiff)|*.tiff|Все файлы (*.*)|*.*";
                    dlg.FilterIndex = 0;
                    dlg.InitialDirectory = null;
                    dlg.OverwritePrompt = true;
                    dlg.RestoreDirectory = false;
                    dlg.ShowHelp = false;
                    dlg.SupportMultiDottedExtensions = true;
                    dlg.Title = String.Format("Чтение разметки №{0} из БПУ", nr);
                    // Cancel starts nothing and leaves the counters as they were.
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // Marks a single read so BeginGridUpload and OnEndGridUpload handle the
                        // lock themselves.
                        _nr_grids_to_read = 1;
                        _nr_grids_read = 0;
                        BeginGridUpload(grid_id, dlg.FileName);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, String.Format("Невозможно начать загрузку разметки " +
                    "№{0} из БПУ", item.Text), "ОШИБКА", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        private void lvwSPrnGrids_ItemActivate(object sender, EventArgs e)
        {
            // Activating a device item saves it, the same as the button.
            btnGridUpload_Click(sender, e);
        }

        /// <summary>
        /// Reads every device grid into dir, one after another, each named by its list name. The
        /// chain is driven by OnEndGridUpload, and this method blocks in the progress dialog until
        /// the chain ends.
        /// </summary>
        private void GridUploadAll(string dir)
        {
            _nr_grids_to_read = lvwSPrnGrids.Items.Count;
            if (_nr_grids_to_read == 0)
                return;
            _nr_grids_read = 0;
            _grid_upload_dir = dir;
            BeginBlockingOp(cbxSprnCom.Text);
            using (_glp = new frmGridLoadProgress("Чтение разметок из БПУ", null, _nr_grids_to_read))
            {
                ListViewItem item = lvwSPrnGrids.Items[0];
                int nr;
                // If the first item's number does not parse, nothing starts and the dialog is
                // never shown.
                if (int.TryParse(item.Text, NumberStyles.None, null, out nr))
                {
                    Byte grid_id = GridHeader.NrToId(nr);
                    string path = Path.Combine(dir, item.SubItems[1].Text);
                    // The dialog is shown only after the first read started; ShowDialog returns
                    // when a callback calls End.
                    if (BeginGridUpload(grid_id, path))
                        _glp.ShowDialog(this);
                }
            }
            // Releases the lock taken above, whether or not the chain ran.
            EndBlockingOp();
        }

        private void btnGridUploadAll_Click(object sender, EventArgs e)
        {
            if (lvwSPrnGrids.Items.Count == 0)
                return;
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Чтение разметок из БПУ";
                dlg.RootFolder = Environment.SpecialFolder.Desktop;
                // Opens at the last save-all folder, and new folders may be created.
                dlg.SelectedPath = _grid_upload_dir;
                dlg.ShowNewFolderButton = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    GridUploadAll(dlg.SelectedPath);
                }
            }
        }

        /// <summary>
        /// After a successful erase the device list is re-read, and OnEndGridLst ends the blocking
        /// state.
        /// </summary>
        private void OnEndGridErase(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndGridErase(status, param);
                }));
                return;
            }
            if (SPrnCmd.StatusOK(status))
            {
                // dev_name is kept, so the list refresh runs on the same port.
                _sprn.BeginGridLst(new SPrn.EndOpNotify(OnEndGridLst));
            }
            else
            {
                EndBlockingOp();
                ShowSPrnError("Удаление разметки бланка из БПУ");
                _sprn.dev_name = null;
            }
        }

        private void btnGridErase_Click(object sender, EventArgs e)
        {
            if (lvwSPrnGrids.SelectedItems.Count != 1)
                return;
            ListViewItem item = lvwSPrnGrids.SelectedItems[0];
            int nr;
            if (int.TryParse(item.Text, NumberStyles.None, null, out nr))
            {
                Byte grid_id = GridHeader.NrToId(nr);
                // The confirmation names the grid and defaults to No.
                string name = item.SubItems[1].Text;
                if (MessageBox.Show(this, String.Format("Вы действительно хотите удалить " +
                    "из БПУ разметку {0}?", name), "Удаление разметки бланка",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    BeginBlockingOp(cbxSprnCom.Text);
                    try
                    {
                        // The result goes to OnEndGridErase, which refreshes the list on success.
                        _sprn.BeginGridErase(grid_id, new SPrn.EndOpNotify(OnEndGridErase));
                    }
                    catch (Exception ex)
                    {
                        EndBlockingOp();
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать " +
                            "удаление разметки: {0}", ex.Message), "Удаление разметки бланка",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void OnEndGridEraseAll(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndGridEraseAll(status, param);
                }));
                return;
            }
            if (SPrnCmd.StatusOK(status))
            {
                // Refreshes the device list on the same port; OnEndGridLst then releases the lock.
                _sprn.BeginGridLst(new SPrn.EndOpNotify(OnEndGridLst));
            }
            else
            {
                EndBlockingOp();
                ShowSPrnError("Удаление всех разметок из БПУ");
                _sprn.dev_name = null;
            }
        }

        private void btnGridEraseAll_Click(object sender, EventArgs e)
        {
            // Offered only for a non-empty device list; the confirmation defaults to No.
            if (lvwSPrnGrids.Items.Count == 0)
                return;
            if (MessageBox.Show(this, "Вы действительно хотите удалить все разметки из БПУ?", 
                "Удаление разметок бланков", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                BeginBlockingOp(cbxSprnCom.Text);
                try
                {
                    _sprn.BeginGridEraseAll(new SPrn.EndOpNotify(OnEndGridEraseAll));
                }
                catch (Exception ex)
                {
                    EndBlockingOp();
                    _sprn.dev_name = null;
                    MessageBox.Show(this, String.Format("Невозможно начать " +
                        "удаление разметок: {0}", ex.Message), "Удаление разметок бланков",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        #region Tab SPRN icons
        private void AdjustSPrnIconControls()
        {
            bool list_empty = lvwSPrnIcons.Items.Count == 0;
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            bool item_sel = lvwSPrnIcons.SelectedItems.Count == 1;

            // Same rules as AdjustSPrnGridControls; icons have no single-item erase button.
            btnIconLst.Enabled = sprn_sel;
            btnIconUpload.Enabled = item_sel;
            btnIconUploadAll.Enabled = !list_empty;
            btnIconEraseAll.Enabled = !list_empty;

            lvwSPrnIcons.Columns[lvwSPrnIcons.Columns.Count - 1].Width = -2;
        }

        private void SetSPrnIconControls(bool enabled)
        {
            lvwSPrnIcons.Enabled = enabled;
            btnIconLst.Enabled = enabled;
            btnIconUpload.Enabled = enabled;
            btnIconUploadAll.Enabled = enabled;
            btnIconEraseAll.Enabled = enabled;
        }

        /// <summary>
        /// Re-enabling recomputes the buttons from list and selection, as EnableSPrnGridControls
        /// does.
        /// </summary>
        private void EnableSPrnIconControls()
        {
            lvwSPrnIcons.Enabled = true;
            AdjustSPrnIconControls();
        }

        private void DisableSPrnIconControls()
        {
            SetSPrnIconControls(false);
        }

        private void FillIconLst(SortedList<Byte, IconHeader> lst)
        {
            lvwSPrnIcons.Items.Clear();
            // Same row layout as FillGridLst: number from the id, the name, and WxH from the
            // header.
            foreach (KeyValuePair<Byte, IconHeader> ih in lst)
                lvwSPrnIcons.Items.Add(new ListViewItem(new string[] {
                    IconHeader.IdToNr(ih.Value.id).ToString(),
                    ih.Value.name, String.Format("{0}x{1}",ih.Value.w,ih.Value.h)}));
            AdjustSPrnIconControls();
        }

        private void lvwSPrnIcons_SelectedIndexChanged(object sender, EventArgs e)
        {
            AdjustSPrnIconControls();
        }

        private void OnEndIconLst(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() => 
                {
                    OnEndIconLst(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                FillIconLst(param as SortedList<byte, IconHeader>);
            }
            else
            {
                ShowSPrnError("Получение списка пиктограмм из БПУ");
            }
            _sprn.dev_name = null;
        }

        private void btnIconLst_Click(object sender, EventArgs e)
        {
            BeginBlockingOp(cbxSprnCom.Text);
            try
            {
                // The list arrives in OnEndIconLst, which also ends the erase-all chain.
                _sprn.BeginIconLst(new SPrn.EndOpNotify(OnEndIconLst));
            }
            catch (Exception ex)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
                MessageBox.Show(this, String.Format("Невозможно начать получение списка " +
                    "пиктограмм из БПУ: {0}", ex.Message), "Получение списка пиктограмм из " +
                    "БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns raw icon data into a 1-bpp bitmap. The payload bytes are inverted in place, so the
        /// caller's array is modified. It copies all bytes after the 24-byte header without
        /// checking them against w*h.
        /// </summary>
        private Bitmap ExtractIcon(Byte[] icon_data)
        {
            if ((icon_data == null) || (icon_data.Length <= IconHeader.ICON_HEADER_LEN))
                return null;
            // Flipping starts after the header, so the header fields parsed next are unaffected.
            for (int j = IconHeader.ICON_HEADER_LEN; j < icon_data.Length; j++)
                icon_data[j] ^= 0xFF;
            IconHeader hdr = new IconHeader(icon_data, 0);
            // Header w is in bytes and h in 8-row units: w = 4 and h = 2 give a 32x16 bitmap.
            int w = hdr.w * 8;
            int h = hdr.h * 8;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            Marshal.Copy(icon_data, IconHeader.ICON_HEADER_LEN, bd.Scan0, icon_data.Length - IconHeader.ICON_HEADER_LEN);
            bmp.UnlockBits(bd);
            return bmp;
        }

        /// <summary>
        /// Icon counterpart of OnEndGridUpload, with the same chaining and the same single-read
        /// rule for ending the blocking state.
        /// </summary>
        private void OnEndIconUpload(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndIconUpload(status, param);
                }));
                return;
            }
            if (SPrnCmd.StatusOK(status))
            {
                ImageFormat ifmt = ImageFormat.Bmp;
                switch (Path.GetExtension(_icon_upload_path).ToLower())
                {
                    case ".png":
                        ifmt = ImageFormat.Png;
                        break;
                    case ".gif":
                        ifmt = ImageFormat.Gif;
                        break;
                    case ".tiff":
                        ifmt = ImageFormat.Tiff;
                        break;
                }
                try
                {
                    using (Bitmap bmp = ExtractIcon(param as Byte[]))
                    {
                        // A null icon is skipped without a message but still counted as read.
                        if (bmp != null)
                            bmp.Save(_icon_upload_path, ifmt);
                    }
                    _nr_icons_read++;
                    if (_glp != null)
                        _glp.UpdateProgress(_nr_icons_read);
                    if (_nr_icons_read < _nr_icons_to_read)
                    {
                        ListViewItem item = lvwSPrnIcons.Items[_nr_icons_read];
                        // The next item by index, saved into the batch folder under its list name.
                        Byte icon_id = IconHeader.NrToId(int.Parse(item.Text));
                        string path = Path.Combine(_icon_upload_dir, item.SubItems[1].Text);
                        // A failed start ends the batch with Cancel after BeginIconUpload has
                        // shown the reason.
                        if (!BeginIconUpload(icon_id, path) && (_glp != null))
                            _glp.End(DialogResult.Cancel);
                    }
                    else
                    {
                        if (_nr_icons_to_read > 1)
                        {
                            MessageBox.Show(this, String.Format("Пиктограммы были " +
                                "сохранены в каталоге {0}", _icon_upload_dir),
                                "Чтение пиктограмм из БПУ", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(this, String.Format("Пиктограмма была " +
                                "сохранена в файл {0}", _icon_upload_path),
                                "Чтение пиктограммы из БПУ", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        if (_glp != null)
                            _glp.End(DialogResult.OK);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(this, String.Format("Ошибка записи пиктограммы " +
                        "в файл {0}: {1}", _icon_upload_path, e.Message), "Чтение пиктограммы " +
                        "из БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (_glp != null)
                        _glp.End(DialogResult.Cancel);
                }
            }
            else
            {
                ShowSPrnError("Чтение пиктограммы из БПУ");
                if (_glp != null)
                    _glp.End(DialogResult.Cancel);
            }
            if (_nr_icons_to_read == 1)
            {
                EndBlockingOp();
                _sprn.dev_name = null;
            }
        }

        /// <summary>
        /// Icon counterpart of BeginGridUpload: it handles the blocking state only when exactly one
        /// icon is requested.
        /// </summary>
        private bool BeginIconUpload(Byte id, string path)
        {
            bool ret = false;
            bool do_end = _nr_icons_to_read == 1;
            if (do_end)
                BeginBlockingOp(cbxSprnCom.Text);
            // Stored before the request so OnEndIconUpload saves to this path.
            _icon_upload_path = path;
            try
            {
                _sprn.BeginIconUpload(id, new SPrn.EndOpNotify(OnEndIconUpload));
                ret = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(this, String.Format("Невозможно начать чтение " +
                    "пиктограммы из БПУ: {0}", e.Message), "Чтение пиктограммы из БПУ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (do_end)
                {
                    EndBlockingOp();
                    _sprn.dev_name = null;
                }
            }
            return ret;
        }

        private void btnIconUpload_Click(object sender, EventArgs e)
        {
            if (lvwSPrnIcons.SelectedItems.Count != 1)
                return;
            ListViewItem item = lvwSPrnIcons.SelectedItems[0];
            int nr;
            // Digits only, as in btnGridUpload_Click.
            if (int.TryParse(item.Text, NumberStyles.None, null, out nr))
            {
                Byte icon_id = IconHeader.NrToId(nr);
                string path = item.SubItems[1].Text;
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.AddExtension = true;
                    dlg.CheckFileExists = false;
                    dlg.CheckPathExists = true;
                    dlg.CreatePrompt = false;
                    dlg.DefaultExt = ".bmp";
                    dlg.FileName = path;
                    dlg.Filter = "Файлы BMP (*.bmp)|*.bmp|Файлы PNG (*.png)|*.png|" +
                        "Файлы GIF (*.gif)|*.gif|Файлы TIFF (*.tiff)|*.tiff|Все файлы (*.*)|*.*";
                    dlg.FilterIndex = 0;
                    dlg.InitialDirectory = null;
                    dlg.OverwritePrompt = true;
                    dlg.RestoreDirectory = false;
                    dlg.ShowHelp = false;
                    dlg.SupportMultiDottedExtensions = true;
                    dlg.Title = String.Format("Чтение пиктограммы №{0} из БПУ", nr);
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // A single read, so the lock is handled by BeginIconUpload and
                        // OnEndIconUpload.
                        _nr_icons_to_read = 1;
                        _nr_icons_read = 0;
                        BeginIconUpload(icon_id, dlg.FileName);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, String.Format("Невозможно начать загрузку пиктограммы " +
                    "№{0} из БПУ", item.Text), "ОШИБКА", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        private void lvwSPrnIcons_ItemActivate(object sender, EventArgs e)
        {
            btnIconUpload_Click(sender, e);
        }

        /// <summary>
        /// Icon counterpart of GridUploadAll.
        /// </summary>
        private void IconUploadAll(string dir)
        {
            _nr_icons_to_read = lvwSPrnIcons.Items.Count;
            if (_nr_icons_to_read == 0)
                return;
            _nr_icons_read = 0;
            _icon_upload_dir = dir;
            BeginBlockingOp(cbxSprnCom.Text);
            using (_glp = new frmGridLoadProgress("Чтение пиктограмм из БПУ", null, _nr_icons_to_read))
            {
                ListViewItem item = lvwSPrnIcons.Items[0];
                int nr;
                if (int.TryParse(item.Text, NumberStyles.None, null, out nr))
                {
                    Byte icon_id = IconHeader.NrToId(nr);
                    string path = Path.Combine(dir, item.SubItems[1].Text);
                    // The dialog appears only once the first read has started.
                    if (BeginIconUpload(icon_id, path))
                        _glp.ShowDialog(this);
                }
            }
            // Unlocks after the dialog returns, or when nothing could be started.
            EndBlockingOp();
        }

        private void btnIconUploadAll_Click(object sender, EventArgs e)
        {
            if (lvwSPrnIcons.Items.Count == 0)
                return;
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Чтение пиктограмм из БПУ";
                dlg.RootFolder = Environment.SpecialFolder.Desktop;
                // Opens at the last icon save-all folder, and new folders may be created.
                dlg.SelectedPath = _icon_upload_dir;
                dlg.ShowNewFolderButton = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    IconUploadAll(dlg.SelectedPath);
                }
            }
        }

        private void OnEndIconEraseAll(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndIconEraseAll(status, param);
                }));
                return;
            }
            if (SPrnCmd.StatusOK(status))
            {
                // On success the device list is re-read on the same port, and OnEndIconLst
                // releases the lock.
                _sprn.BeginIconLst(new SPrn.EndOpNotify(OnEndIconLst));
            }
            else
            {
                EndBlockingOp();
                ShowSPrnError("Удаление всех пиктограмм из БПУ");
                _sprn.dev_name = null;
            }
        }

        private void btnIconEraseAll_Click(object sender, EventArgs e)
        {
            if (lvwSPrnIcons.Items.Count == 0)
                return;
            // The confirmation defaults to No.
            if (MessageBox.Show(this, "Вы действительно хотите удалить все пиктограммы из БПУ?",
                "Удаление пиктограмм", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                BeginBlockingOp(cbxSprnCom.Text);
                try
                {
                    _sprn.BeginIconEraseAll(new SPrn.EndOpNotify(OnEndIconEraseAll));
                }
                catch (Exception ex)
                {
                    EndBlockingOp();
                    _sprn.dev_name = null;
                    MessageBox.Show(this, String.Format("Невозможно начать " +
                        "удаление пиктограмм: {0}", ex.Message), "Удаление пиктограмм",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion

        #region Tab update
        private void SetUpdateBtn()
        {
            bool sprn_sel = (cbxSprnCom.Text != null) && (cbxSprnCom.Text.Trim().Length > 0);
            // The button needs a port, a non-empty path and an existing file; the file's contents
            // are checked only when the button is pressed.
            btnUpdate.Enabled = sprn_sel && (valUpdatePath.Text != null) && (valUpdatePath.Text.Length > 0) &&
                File.Exists(valUpdatePath.Text);
        }

        private void SetSPrnUpdateControls(bool enabled)
        {
            lblUpdatePath.Enabled = enabled;
            valUpdatePath.Enabled = enabled;
            btnBrowse.Enabled = enabled;
            // When enabling, the button is recalculated instead of simply switched on.
            if (enabled)
            {
                SetUpdateBtn();
            }
            else
            {
                btnUpdate.Enabled = enabled;
            }
        }

        private void EnableSPrnUpdateControls()
        {
            SetSPrnUpdateControls(true);
        }

        private void DisableSPrnUpdateControls()
        {
            SetSPrnUpdateControls(false);
        }

        /// <summary>
        /// Asks for confirmation when the device firmware version is known (nonzero) and is newer
        /// than the update. Comparing the BCD values directly orders the versions as long as both
        /// use the same digit layout. It also restores dev_name when the update proceeds.
        /// </summary>
        private bool CheckUpdateVersion(uint new_version)
        {
            bool do_update = true;
            // Example: a device at 0x0210 and an update at 0x0200 compare 0x200 < 0x210, so the
            // user is asked; a device version of 0 skips the question.
            if ((_sprn.sprn_version_bcd != 0) && (new_version < _sprn.sprn_version_bcd))
            {
                if (MessageBox.Show(this, String.Format("Версия ПО БПУ ({0}) ",
                    DeviceInfo.BcdToVersion(_sprn.sprn_version_bcd))
                    + String.Format("выше, чем версия обновления ({0}). ",
                    DeviceInfo.BcdToVersion(new_version)) +
                    "Продолжить обновление ?", "Обновление ПО БПУ", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) ==
                    DialogResult.No)
                {
                    // No, the default button, cancels the update.
                    do_update = false;
                }
            }
            if (do_update)
                _sprn.dev_name = cbxSprnCom.Text;
            return do_update;
        }

        private void valUpdatePath_TextChanged(object sender, EventArgs e)
        {
            SetUpdateBtn();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.AddExtension = false;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.InitialDirectory = null;
            dlg.Filter = "Обновление БПУ (*.bin)|*.bin|Все файлы (*.*)|*.*";
            // Filter indexes start at 1, so the .bin filter is preselected.
            dlg.FilterIndex = 1;
            dlg.Multiselect = false;
            dlg.RestoreDirectory = false;
            dlg.Title = "Обновление ПО БПУ";
            dlg.ValidateNames = true;
            try
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Setting the text raises valUpdatePath_TextChanged, which updates the button.
                    valUpdatePath.Text = dlg.FileName;
                }
            }
            finally
            {
                // Disposed in finally, so the dialog is released even if showing it throws.
                if (dlg != null)
                    dlg.Dispose();
            }
        }

        /// <summary>
        /// On block 0 the progress bar is sized as 0..blocks_total-1 and made visible. A null
        /// message leaves the label text unchanged.
        /// </summary>
        private void OnUpdateProgress(int block_nr, int blocks_total, String message)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnUpdateProgress(block_nr, blocks_total, message);
                }));
                return;
            }
            if (blocks_total > 0)
            {
                if (block_nr == 0)
                {
                    // Example: 100 blocks give Maximum 99, so block_nr runs 0..99 and the bar is
                    // full on the last block.
                    pbrUpdateProgress.Maximum = blocks_total - 1;
                    pbrUpdateProgress.Enabled =
                        pbrUpdateProgress.Visible = true;
                }
                // block_nr must stay within 0..Maximum, since ProgressBar throws on a value
                // outside its range.
                pbrUpdateProgress.Value = block_nr;
            }
            if (message != null)
            {
                // The label is revealed on the first message and stays shown until OnEndUpdate
                // hides it.
                if (!lblUpdateMsg.Enabled)
                {
                    lblUpdateMsg.Enabled =
                        lblUpdateMsg.Visible = true;
                }
                lblUpdateMsg.Text = message;
            }
        }

        private void OnEndUpdate(Byte status, Object param)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() =>
                {
                    OnEndUpdate(status, param);
                }));
                return;
            }
            EndBlockingOp();
            if (SPrnCmd.StatusOK(status))
            {
                ShowSPrnInfo("Обновление ПО БПУ", "ПО БПУ успешно обновлено");
            }
            else
            {
                ShowSPrnError("Обновление ПО БПУ");
            }
            // Bar and label are hidden again so the next update starts clean.
            lblUpdateMsg.Enabled =
                lblUpdateMsg.Visible = false;
            pbrUpdateProgress.Enabled =
                pbrUpdateProgress.Visible = false;
            _sprn.dev_name = null;
            // Auto mode closes the form after the result has been shown.
            if (_auto_update)
                Close();
        }

        /// <summary>
        /// Font updates skip the version check. In auto-update mode the version was already
        /// validated in the constructor, so the file is not checked again. Auto-update closes the
        /// form on every terminal path.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Always 0 in this form and passed through to BeginFlashUpdate unchanged.
            uint xprn_type = 0;
            string path = valUpdatePath.Text;
            // The font check comes first; a font file skips both the code check and the version
            // question.
            bool is_font = STM32Bootloader.IsValidFontUpdate(path);
            // Short-circuit: in auto mode the code check is not run, so _update_version keeps the
            // value from the constructor.
            if (_auto_update || is_font || STM32Bootloader.IsValidCodeUpdate(path, out _update_version))
            {
                // CheckUpdateVersion sets dev_name on the way through, and BeginBlockingOp then
                // sets it again to the same port.
                if (is_font || CheckUpdateVersion(_update_version))
                {
                    BeginBlockingOp(cbxSprnCom.Text);
                    try
                    {
                        // !is_font tells BeginFlashUpdate whether the file is code rather than a
                        // font.
                        _sprn.BeginFlashUpdate(path, !is_font, xprn_type,
                            new SPrn.UpdateNotify(OnUpdateProgress), new SPrn.EndOpNotify(OnEndUpdate));
                    }
                    catch (Exception ex)
                    {
                        EndBlockingOp();
                        // The progress bar is hidden as OnEndUpdate would do, since no end
                        // callback follows a failed start.
                        pbrUpdateProgress.Enabled =
                            pbrUpdateProgress.Visible = false;
                        _sprn.dev_name = null;
                        MessageBox.Show(this, String.Format("Невозможно начать обновление ПО БПУ: {0}",
                            ex.Message), "Обновление ПО БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        if (_auto_update)
                            Close();
                    }
                }
                else if (_auto_update)
                {
                    Close();
                }
            }
            else
            {
                // Reached only outside auto mode, when the file is neither a font nor a valid code
                // update.
                MessageBox.Show(this, String.Format("Файл {0} имеет неверный формат.", path),
                    "Обновление ПО БПУ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Private classes
        /// <summary>
        /// Orders by the number taken from the file name, falling back to plain string comparison
        /// when either name has no number (-1).
        /// </summary>
        private class IconNameComparer : IComparer<String>
        {
            public int Compare(string x, string y)
            {
                // Example: names with numbers 3 and 12 give 3 - 12 < 0, so 3 sorts first; a name
                // without a number makes the pair compare as strings.
                int ix = IconHeader.NrFromName(x);
                int iy = IconHeader.NrFromName(y);
                if ((ix == -1) || (iy == -1))
                    return x.CompareTo(y);
                return ix - iy;
            }
        }

        /// <summary>
        /// Sorts items numerically when both texts parse as non-negative integers, and as ordinal
        /// strings otherwise. This keeps, for example, 10 after 9.
        /// </summary>
        private class NumberSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                int n = 0;
                ListViewItem lix = x as ListViewItem;
                ListViewItem liy = y as ListViewItem;
                int nx = 0;
                int ny = 0;
                // NumberStyles.None accepts digits only, so texts such as -1 or a number with
                // spaces fall back to string comparison; 9 and 10 give -1, placing 9 first.
                if (int.TryParse(lix.Text, NumberStyles.None, null, out nx) &&
                    int.TryParse(liy.Text, NumberStyles.None, null, out ny))
                    n = nx - ny;
                else
                    n = lix.Text.CompareTo(liy.Text);
                return n;
            }
        }

        /// <summary>
        /// Grid counterpart of IconNameComparer: orders by GridHeader.NrFromName, or by plain
        /// string comparison when either name has no number.
        /// </summary>
        private class GridNameComparer : IComparer<String>
        {
            public int Compare(string x, string y)
            {
                int ix = GridHeader.NrFromName(x);
                int iy = GridHeader.NrFromName(y);
                if ((ix == -1) || (iy == -1))
                    return x.CompareTo(y);
                return ix - iy;
            }
        }

        /// <summary>
        /// States of the DecompressGrid decoder.
        /// </summary>
        private enum DecompressState
        {
            /// <summary>
            /// Copying data bytes until an ESC arrives.
            /// </summary>
            Regular,
            /// <summary>
            /// ESC seen; the next byte selects a literal ESC, a character repeat or a row repeat.
            /// </summary>
            Esc,
            /// <summary>
            /// Waiting for the count of a character repeat.
            /// </summary>
            RepCh,
            /// <summary>
            /// Waiting for the count of a row repeat.
            /// </summary>
            RepLn,
            /// <summary>
            /// Terminal state: decoding stops and DecompressGrid returns null.
            /// </summary>
            Error
        }
        #endregion
    }
}
