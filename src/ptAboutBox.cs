/*
 * Shows a fixed-size About dialog whose OK button is also the accept button, so Enter closes it
 * with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ProfileTool
{
	/// <summary>
	/// Shows the program's name and version
	/// </summary>
	public class ptAboutBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Button okButton;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ptAboutBox()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates versionLabel; the text comes from the
			// running assembly's version.
			versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void InitializeComponent()
		{
			this.nameLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.nameLabel.Location = new System.Drawing.Point(8, 8);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(200, 16);
			this.nameLabel.Text = "ProfileTool";
			this.versionLabel.Location = new System.Drawing.Point(8, 28);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(200, 16);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(133, 52);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(216, 84);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ptAboutBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About ProfileTool";
			this.ResumeLayout(false);
		}
	}
}
