// Stand-in for CubicOrange.Net.DsObjectPickerWrapper, the wrapper of Windows' directory object
// picker, which can't be had here. It shows a small dialog in which the user types the
// account's path (WinNT://DOMAIN/MACHINE/name, LDAP://server/DN or GC://server/DN).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CubicOrange.Net.DsObjectPickerWrapper
{
	public class ADObject
	{
		private string upn;

		public ADObject(string upn)
		{
			this.upn = upn;
		}

		public string UPN
		{
			get { return upn; }
		}
	}

	public class ObjectPickerWrapper
	{
		/// <summary>
		/// Ask for one account; returns null on Cancel
		/// </summary>
		public ADObject[] ShowObjectPicker(IntPtr owner)
		{
			Form picker = new Form();
			TextBox pathBox = new TextBox();
			Button okButton = new Button();
			Button cancelButton = new Button();

			pathBox.Location = new Point(8, 8);
			pathBox.Size = new Size(376, 20);
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(228, 36);
			okButton.Text = "OK";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(309, 36);
			cancelButton.Text = "Cancel";
			picker.AcceptButton = okButton;
			picker.CancelButton = cancelButton;
			picker.ClientSize = new Size(392, 68);
			picker.Controls.AddRange(new Control[] { pathBox, okButton, cancelButton });
			picker.FormBorderStyle = FormBorderStyle.FixedDialog;
			picker.StartPosition = FormStartPosition.CenterParent;
			picker.Text = "Select User";

			using (picker)
			{
				if (picker.ShowDialog(Control.FromHandle(owner)) != DialogResult.OK)
					return null;
				return new ADObject[] { new ADObject(pathBox.Text) };
			}
		}
	}
}
