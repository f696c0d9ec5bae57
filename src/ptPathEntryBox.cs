/*
 * Asks for a directory path: the caller sets Path, shows the dialog, and on DialogResult.OK reads
 * Path back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProfileTool
{
	/// <summary>
	/// Asks for the path of a profile directory
	/// </summary>
	public class ptPathEntryBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ptPathEntryBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The path in the text box
		/// </summary>
		public string Path
		{
			// Reads the text box directly, so the value is whatever was last typed, even after
			// Cancel.
			get { return pathTextBox.Text; }
			set { pathTextBox.Text = value; }
		}

		private void InitializeComponent()
		{
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.pathTextBox.Location = new System.Drawing.Point(8, 8);
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.Size = new System.Drawing.Size(376, 20);
			this.pathTextBox.TabIndex = 0;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(228, 36);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(309, 36);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(392, 68);
			this.Controls.Add(this.pathTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ptPathEntryBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Profile directory";
			this.ResumeLayout(false);
		}
	}
}
