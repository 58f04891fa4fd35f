using System.Windows.Forms;

using sprncore;


namespace sprntool
{
	/// <summary>
	/// The icon number and picture file for the icon list (see frmAddPicture).
	/// </summary>
	public class frmAddIcon : frmAddPicture
	{
		public int icon_nr
		{
			get { return nr; }
		}

		public string icon_path
		{
			get { return path; }
		}

		public frmAddIcon(ListView list, bool edit)
			: base(list, edit, IconHeader.IsNrValid, IconHeader.NrFromName, "пиктограммы", "Пиктограмма")
		{
		}
	}
}
