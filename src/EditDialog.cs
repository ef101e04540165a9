/*
 * Edits one Person in a fixed-layout modal form. The constructor places labels, text boxes, a date
 * picker and three buttons, then InitControls copies the Person's fields into the controls and
 * loads button images from the res resources. Each click of the sex button changes the Person's
 * sex field directly, while every other field reaches the Person only when the Person property is
 * read. A date picker custom format of "-" stands for no birthday, and any value change restores
 * the normal format.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace Adressbook
{
	public class EditDialog : Form
	{
		Label label1 = new Label();
		Label label2 = new Label();
		Label label3 = new Label();
		Label label4 = new Label();
		Label label5 = new Label();
		Label label6 = new Label();
		Label label7 = new Label();
		Label label8 = new Label();
		Label label9 = new Label();
		Label label10 = new Label();
		TextBox firstNameTB = new TextBox();
		TextBox nameTB = new TextBox();
		TextBox streetTB = new TextBox();
		TextBox zipTB = new TextBox();
		TextBox cityTB = new TextBox();
		TextBox phoneTB = new TextBox();
		TextBox mobileTB = new TextBox();
		TextBox emailTB = new TextBox();
		TextBox infoTB = new TextBox();
		DateTimePicker datePicker = new DateTimePicker();
		Button sexButton = new Button();
		Button okButton = new Button();
		Button cancelButton = new Button();

		/// <summary>
		/// The entry being edited. The Person property writes into and returns this same instance.
		/// </summary>
		private Person p;
		/// <summary>
		/// Kept as a field because InitControls and the sex button handler load images after the
		/// constructor has finished. It must be set before InitControls runs.
		/// </summary>
		private ResourceManager rm;

		public EditDialog(Person p)
		{
			this.p = p;
			this.Text = "Edit Entry";
			this.Size = new Size(417,275);
			rm = new ResourceManager("res", this.GetType().Assembly);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.CenterToScreen();

			// Add Labels

			label1.AutoSize = label2.AutoSize = label3.AutoSize = label4.AutoSize = label5.AutoSize = label6.AutoSize = label7.AutoSize = label8.AutoSize = label9.AutoSize = label10.AutoSize = true;
			label1.Text = "First Name"; label2.Text = "Last Name"; label3.Text = "Birthday"; label4.Text = "Additional Info"; label5.Text = "Street"; label6.Text = "Zip"; label7.Text = "City"; label8.Text = "Telephone"; label9.Text = "Mobile"; label10.Text = "Email";
			label1.Location = new Point(5, 3); label2.Location = new Point(140, 3); label3.Location = new Point(275, 3);
			label4.Location = new Point(5, 126);
			label5.Location = new Point(5, 44); label6.Location = new Point(140, 44); label7.Location = new Point(275, 44);
			label8.Location = new Point(5, 85); label9.Location = new Point(140, 85); label10.Location = new Point(275, 85);

			// Add Textboxes

			firstNameTB.Location = new Point(5, 20); firstNameTB.Size = new Size(130, 20);
			nameTB.Location = new Point(140, 20); nameTB.Size = new Size(130, 20);
			datePicker.Location = new Point(275, 20); datePicker.Size = new Size(130, 20);
			datePicker.Format = DateTimePickerFormat.Custom;
			datePicker.CustomFormat = "yyyy MMMM dd";
			// Set before the handler is attached, so this starting value does not trigger
			// DatePicker_ValueChanged.
			datePicker.Value = new DateTime(1950, 1, 1);
			datePicker.ValueChanged += new EventHandler(DatePicker_ValueChanged);
			streetTB.Location = new Point(5, 60); streetTB.Size = new Size(130, 20);
			zipTB.Location = new Point(140, 60); zipTB.Size = new Size(130, 20);
			cityTB.Location = new Point(275, 60); cityTB.Size = new Size(130, 20);
			phoneTB.Location = new Point(5, 100); phoneTB.Size = new Size(130, 20);
			mobileTB.Location = new Point(140, 100); mobileTB.Size = new Size(130, 20);
			emailTB.Location = new Point(275, 100); emailTB.Size = new Size(130, 20);
			infoTB.Location = new Point(5, 140); infoTB.Multiline = true; infoTB.Size = new Size(400, 60);
			
			// Add buttons

			sexButton.Location = new Point(5, 210); sexButton.Size = new Size(50,24);
			sexButton.ImageAlign = ContentAlignment.MiddleLeft; sexButton.FlatStyle = FlatStyle.Flat;
			sexButton.Click += new EventHandler(SexButton_Clicked);

			cancelButton.Size = new Size(100, 32);
			cancelButton.Text = "Cancel";
			cancelButton.ImageAlign = ContentAlignment.MiddleLeft;
			cancelButton.Location = new Point(190, 210);
			cancelButton.FlatStyle = FlatStyle.Flat;
			cancelButton.DialogResult = DialogResult.Cancel;
			// As the CancelButton, it lets Escape close the form with DialogResult.Cancel.
			this.CancelButton = cancelButton;

			okButton.Size = new Size(100, 32);
			okButton.Text = "OK";
			okButton.ImageAlign = ContentAlignment.MiddleLeft;
			okButton.Location = new Point(305, 210);
			okButton.FlatStyle = FlatStyle.Flat;
			okButton.DialogResult = DialogResult.OK;
			this.AcceptButton = okButton;

			// Add Controls To Form
			
			this.Controls.Add(label1);
			this.Controls.Add(label2);
			this.Controls.Add(label3);
			this.Controls.Add(label4);
			this.Controls.Add(label5);
			this.Controls.Add(label6);
			this.Controls.Add(label7);
			this.Controls.Add(label8);
			this.Controls.Add(label9);
			this.Controls.Add(label10);
			this.Controls.Add(firstNameTB);
			this.Controls.Add(nameTB);
			this.Controls.Add(zipTB);
			this.Controls.Add(streetTB);
			this.Controls.Add(cityTB);
			this.Controls.Add(phoneTB);
			this.Controls.Add(mobileTB);
			this.Controls.Add(emailTB);
			this.Controls.Add(infoTB);
			this.Controls.Add(datePicker);
			this.Controls.Add(sexButton);
			this.Controls.Add(cancelButton);
			this.Controls.Add(okButton);
			// Runs after every control exists and after the ValueChanged handler is attached.
			// Setting Value from a stored birthday therefore goes through the handler.
			InitControls();

			// Init TabOrder

			firstNameTB.TabIndex = 0;
			nameTB.TabIndex = 1;
			datePicker.TabIndex = 2;
			streetTB.TabIndex = 3;
			zipTB.TabIndex = 4;
			cityTB.TabIndex = 5;
			phoneTB.TabIndex = 6;
			mobileTB.TabIndex = 7;
			emailTB.TabIndex = 8;
			infoTB.TabIndex = 9;
			sexButton.TabIndex = 10;
			cancelButton.TabIndex = 11;
			okButton.TabIndex = 12;
		}

		private void InitControls()
		{
			nameTB.Text = p.name;
			firstNameTB.Text = p.firstName;
			streetTB.Text = p.street;
			zipTB.Text = p.zip;
			cityTB.Text = p.city;
			phoneTB.Text = p.phone;
			mobileTB.Text = p.mobile;
			emailTB.Text = p.email;
			infoTB.Text = p.info;
			okButton.Image = (Image)rm.GetObject("ok");
			cancelButton.Image = (Image)rm.GetObject("cancel");

			Image img = null;
			// Only "M" and "F" are recognized. Any other value, including null, shows "( Sex )"
			// centered with no image.
			if(p.sex=="M") { img = (Image)rm.GetObject("male"); sexButton.Text = "Mr."; sexButton.TextAlign = ContentAlignment.MiddleRight; }
			else if(p.sex=="F") { img = (Image)rm.GetObject("female"); sexButton.Text = "Mrs."; sexButton.TextAlign = ContentAlignment.MiddleRight; }
			else { sexButton.Text = "( Sex )"; sexButton.TextAlign = ContentAlignment.MiddleCenter; }

			// A "-" format marks no birthday. The picker shows only a dash, and the Person getter
			// turns it back into an empty string. A new entry has no birthday yet (null).
			if(String.IsNullOrEmpty(p.birthday)) datePicker.CustomFormat = "-";
			else datePicker.Value = DateTime.Parse(p.birthday);
			// Replaces the Edit Entry title when either name is empty.
			if(nameTB.Text.Length<1 || firstNameTB.Text.Length<1) this.Text = "New Entry";
			sexButton.Image = img;
		}

		private void SexButton_Clicked(object sender, EventArgs e)
		{
			// Any value other than "M", including null or empty, becomes "M", so the first click
			// on an unset entry gives Mr.
			if(p.sex=="M") p.sex="F"; else p.sex = "M";
			sexButton.TextAlign = ContentAlignment.MiddleRight;
			sexButton.Text = p.sex=="M"?"Mr.":"Mrs.";
			sexButton.Image = p.sex=="M"?(Image)rm.GetObject("male"):(Image)rm.GetObject("female");
		}

		private void DatePicker_ValueChanged(object sender, EventArgs e)
		{
			// Removes the "-" marker, so once a date is picked the getter stores it instead of an
			// empty birthday.
			datePicker.CustomFormat = "yyyy MMMM dd";
		}

		/// <summary>
		/// Each read copies every control back into p, overwriting all of its fields except sex,
		/// and then returns p.
		/// </summary>
		public Person Person
		{
			get 
			{
				p.name = nameTB.Text;
				p.firstName = firstNameTB.Text;
				// "-" means no date was picked, and it is stored as an empty string. Otherwise the
				// literal hyphens of the custom format give yyyy-MM-dd text, which InitControls
				// and BirthdayDialog parse back.
				if(datePicker.CustomFormat == "-") p.birthday = "";
				else p.birthday = datePicker.Value.ToString("yyyy-MM-dd");
				p.street = streetTB.Text;
				p.zip = zipTB.Text;
				p.city = cityTB.Text;
				p.phone = phoneTB.Text;
				p.mobile = mobileTB.Text;
				p.email = emailTB.Text;
				p.info = infoTB.Text;
				return p;
			}
		}
	}
}
