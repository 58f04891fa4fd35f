/*
 * Checks the grid and icon add dialogs by writing into their private controls through reflection
 * and then reading whether OK is enabled. It also calls the number dialog's private OK handler
 * directly. Each test instance writes its own 4x4 bitmap in the temp folder in the constructor and
 * deletes it in Dispose, and xUnit builds a new instance for every test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using sprntool;
using Xunit;


namespace sprn.Tests
{
	/// <summary>
	/// The number rules of frmAddGrid and frmAddIcon, read from btnOK.Enabled. Needs a display
	/// (xvfb-run under Mono).
	/// </summary>
	public class AddDialogTests : IDisposable
	{
		private readonly string _pic;

		public AddDialogTests()
		{
			_pic = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
			using (Bitmap bmp = new Bitmap(4, 4)) bmp.Save(_pic);
		}

		public void Dispose()
		{
			File.Delete(_pic);
		}

		/// <summary>
		/// Private fields of a base class are not found through a derived type, so the lookup
		/// defaults to frmAddPicture unless another declaring type is given. A wrong name yields a
		/// null FieldInfo and a NullReferenceException.
		/// </summary>
		private static T Field<T>(Form f, string name, Type type = null)
		{
			return (T) (type ?? typeof(frmAddPicture)).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
		}

		/// <summary>
		/// OK state after setting the number, with the temp picture as the file.
		/// </summary>
		private bool AcceptsNr(Form f, int nr)
		{
			// The file is set on every call, so only the number changes between the checks of one
			// dialog.
			Field<TextBox>(f, "valPath").Text = _pic;
			Field<NumericUpDown>(f, "valNr").Value = nr;
			return Field<Button>(f, "btnOK").Enabled;
		}

		private ListView ListWith(string nr)
		{
			ListView list = new ListView();
			list.Items.Add(new ListViewItem(new string[] { nr, _pic }));
			// Mono reports no selected items until the handle exists.
			IntPtr handle = list.Handle;
			return list;
		}

		[Fact]
		public void GridRefusesReservedNumber9()
		{
			// With an empty list only the number 9 is refused; 10 passes.
			using (frmAddGrid f = new frmAddGrid(new ListView(), false))
			{
				Assert.True(AcceptsNr(f, 10));
				Assert.False(AcceptsNr(f, 9));
			}
		}

		[Fact]
		public void GridRefusesListedNumberWhenAddingButNotWhenEditingIt()
		{
			ListView list = ListWith("5");
			using (frmAddGrid f = new frmAddGrid(list, false))
			{
				Assert.True(AcceptsNr(f, 6));
				Assert.False(AcceptsNr(f, 5));
			}

			// Passing true with the row selected opens the dialog on that row. The number 5 comes
			// from the row, and OK stays enabled although 5 is listed.
			list.Items[0].Selected = true;
			using (frmAddGrid f = new frmAddGrid(list, true))
			{
				Assert.Equal(5, f.grid_nr);
				Assert.True(Field<Button>(f, "btnOK").Enabled);
			}
		}

		[Fact]
		public void IconAcceptsNumber9ButRefusesListedNumber()
		{
			using (frmAddIcon f = new frmAddIcon(ListWith("5"), false))
			{
				Assert.True(AcceptsNr(f, 9));
				Assert.False(AcceptsNr(f, 5));
			}
		}

		[Fact]
		public void SPrnNumberDialogGivesTheNumberOnOK()
		{
			using (var f = new sprncore.frmSPrnNumber(1))
			{
				Assert.Equal(0u, f.number);
				Field<NumericUpDown>(f, "valNumber", typeof(sprncore.frmSPrnNumber)).Value = 1234;
				// The form is never shown, so the private click handler is invoked with the button
				// as sender instead of a real click.
				typeof(sprncore.frmSPrnNumber).GetMethod("btnOK_Click", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(f, new object[] { Field<Button>(f, "btnOK", typeof(sprncore.frmSPrnNumber)), EventArgs.Empty });
				Assert.Equal(1234u, f.number);
				Assert.Equal(DialogResult.OK, f.DialogResult);
			}
		}
	}
}
