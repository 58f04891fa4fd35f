using System.Windows.Forms;

using sprncore;


namespace sprntool
{
	/// <summary>
	/// The grid number and picture file for the grid list (see frmAddPicture).
	/// </summary>
	public class frmAddGrid : frmAddPicture
	{
		public int grid_nr
		{
			get { return nr; }
		}

		public string grid_path
		{
			get { return path; }
		}

		public frmAddGrid(ListView list, bool edit)
			: base(list, edit, GridHeader.IsNrValid, GridHeader.NrFromName, "разметки", "Разметка")
		{
		}
	}
}
