/*
 * Builds a small fixed-size about box entirely in code. It holds title, credit and version labels,
 * a web link, a picture taken from the assembly's resources, and an OK button that closes it.
 */
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Diagnostics;

namespace Adressbook
{
	public class AboutDialog : Form
	{
		Label label1 = new Label();
		Label label2 = new Label();
		Label label3 = new Label();
		Button okButton = new Button();
		LinkLabel linkLabel = new LinkLabel();

		public AboutDialog()
		{
			this.Text = "Info about...";
			this.Size = new Size(270,150);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.CenterToScreen();
			label1.AutoSize = label2.AutoSize = label3.AutoSize = linkLabel.AutoSize = true;
			label1.Font = new Font("System", 12, FontStyle.Bold);
			label1.ForeColor = Color.Firebrick;
			label1.Text = "XML Adressbook";
			label2.Text = "© 2003 by Jan Mertens";
			label3.Text = "v1.02";
			label3.ForeColor = Color.Gray;
			
			label1.Location = new Point(100, 10);
			label2.Location = new Point(97, 33);
			label3.Location = new Point(21, 50);

			string url = "www.mertens.example";
			linkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			linkLabel.Text = url;
			linkLabel.LinkColor = Color.Blue;
			// The link starts at index 0 and runs the full length of the text, so every character
			// of it is clickable.
			linkLabel.Links.Add(0, linkLabel.Text.Length, url);
			linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkClicked);
			linkLabel.Location = new Point(117, 50);
			this.Controls.Add(linkLabel);

			// Reads the resource set named res from this assembly. The casts below expect the ok
			// entry to be an Image and the icon entry to be an Icon.
			ResourceManager res = new ResourceManager("res", this.GetType().Assembly);
			okButton.Size = new Size(100, 32);
			okButton.Text = "OK";
			okButton.Image = (Image)res.GetObject("ok");
			okButton.ImageAlign = ContentAlignment.MiddleLeft;
			okButton.Location = new Point(120, 80);
			okButton.FlatStyle = FlatStyle.Flat;
			// Because DialogResult is set, a click closes the dialog when it is shown with
			// ShowDialog. As the AcceptButton, it also responds to Enter.
			okButton.DialogResult = DialogResult.OK;
			this.AcceptButton = okButton;

			Icon icon = (Icon)res.GetObject("icon");
			PictureBox ico = new PictureBox();
			ico.Image = icon.ToBitmap();
			ico.Location = new Point(20, 15);

			this.Controls.Add(label1);
			this.Controls.Add(label2);
			this.Controls.Add(label3);
			this.Controls.Add(okButton);
			this.Controls.Add(ico);
			// Focus starts on OK, and Tab then moves to the link.
			okButton.TabIndex = 0;
			linkLabel.TabIndex = 1;
		}

		private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the page in a separate browser process, and the dialog stays open.
			Process.Start("IExplore.exe", "http://www.mertens.example/");
		}
	}
}
