/*
 * Lists the people whose next birthday is 0 to 30 days away, nearest first. The constructor builds
 * the form and a four-column list view. It hands the list view to ListViewSortManager with one
 * sort type per column, then calls InitControls, whose returned count picks the title text.
 * InitControls parses each Person's birthday and finds its next occurrence from today's date. It
 * keeps those in range as birthdayCandidate values, orders them by days left and adds one row per
 * candidate.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace Adressbook
{
	/// <summary>
	/// One upcoming birthday: the person, whole days until it (0 to 30), and age stored negated as
	/// birth year minus the year of that birthday.
	/// </summary>
	struct birthdayCandidate
	{
		public Person p;
		public int daysToGo, age;

		public birthdayCandidate(Person p, int daysToGo, int age)
		{
			this.p = p;
			this.daysToGo = daysToGo;
			this.age = age;
		}
	}

	public class BirthdayDialog : Form
	{
		ListViewSortManager sortManager;
		Button okButton = new Button();
		ListView listView = new ListView();
		ColumnHeader nameHeader = new ColumnHeader();
		ColumnHeader birthHeader = new ColumnHeader();
		ColumnHeader daysHeader = new ColumnHeader();
		ColumnHeader ageHeader = new ColumnHeader();
		/// <summary>
		/// Header texts in column order. They must line up with the sort types and with the
		/// subitems InitControls adds.
		/// </summary>
		string[] rowNames = new string[]{ "Name", "Birthday", "Days left", "Years old" };
		/// <summary>
		/// Every element must be a Person, because the foreach cast sits outside the try and any
		/// other type throws.
		/// </summary>
		ArrayList entries;

		public BirthdayDialog(ArrayList entries)
		{
			this.entries = entries;
			this.Size = new Size(343,230);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.CenterToScreen();

			ResourceManager res = new ResourceManager("res", this.GetType().Assembly);
			Image img = (Image)res.GetObject("ok");
			okButton.Size = new Size(100, 32);
			okButton.Location = new Point(120, 163);
			okButton.FlatStyle = FlatStyle.Flat;
			okButton.Text = "OK";
			okButton.Image = img;
			okButton.ImageAlign = ContentAlignment.MiddleLeft;
			this.Controls.Add(okButton);
			okButton.DialogResult = DialogResult.OK;
			this.AcceptButton = okButton;

			listView.GridLines = true;
			listView.Dock = DockStyle.Top;
			listView.Height = 150;
			listView.MultiSelect = false;
			listView.View = System.Windows.Forms.View.Details;
			listView.FullRowSelect = true;

			nameHeader.Text = rowNames[0];
			birthHeader.Text = rowNames[1];
			daysHeader.Text = rowNames[2];
			ageHeader.Text = rowNames[3];
			nameHeader.Width = 120;
			birthHeader.Width = 80;
			daysHeader.Width = 60;
			ageHeader.Width = 60;
			this.Controls.Add(listView);
			listView.Columns.Add(nameHeader);
			listView.Columns.Add(birthHeader);
			listView.Columns.Add(daysHeader);
			listView.Columns.Add(ageHeader);
			sortManager = new ListViewSortManager(listView,
				new Type[] { typeof(ListViewTextCaseInsensitiveSort), typeof(ListViewDateSort), typeof(ListViewInt32Sort), typeof(ListViewInt32Sort) });

			int count = InitControls();
			if(count==0) this.Text = "Birthdays within the next 30 days:";
			else if(count==1) this.Text = "1 birthday within the next 30 days:";
			else this.Text = count + " birthdays within the next 30 days:";
		}

		private int InitControls()
		{
			// Date drops the time of day, so now is midnight and every delta is a whole number of
			// days.
			DateTime now = DateTime.Now.Date, birthday, next;
			ArrayList candidates = new ArrayList(), sorted = new ArrayList();
			int year = 0;
			foreach(Person p in entries)
			{
				try
				{
					// An empty or unparsable birthday throws here; the empty catch skips such
					// entries. AddYears moves 29 February to the 28th in a non-leap target year.
					birthday = DateTime.Parse(p.birthday);
					year = now.Year;
					next = birthday.AddYears(year - birthday.Year);
					// A birthday that has already passed this year moves to next year. A birthday
					// falling today stays in this year and gives a delta of 0.
					if(next < now)
					{
						year = now.Year+1;
						next = birthday.AddYears(year - birthday.Year);
					}
					TimeSpan delta = next - now;
					// Negative by design: born 1980, next birthday in 2024 gives -44, which is
					// shown as 44 after negation below.
					int age = birthday.Year - year;
					// Keeps 0 to 30 days inclusive, so a birthday 30 days away is listed and one
					// 31 days away is not.
					if(delta.Days<31 && delta.Days>-1)
					{
						birthdayCandidate bc = new birthdayCandidate(p, delta.Days, age);
						candidates.Add(bc);
					}
				} catch {}
			}
			// Orders by days left by scanning all candidates once for each value from 0 to 30.
			// Candidates with equal days keep their order from entries.
			for(int i=0; i<31; i++) foreach(birthdayCandidate bc in candidates) if(bc.daysToGo==i) sorted.Add(bc);

			ListViewItem[] items=new ListViewItem[sorted.Count];
			int count=0;
			foreach(birthdayCandidate bc in sorted)
			{
				Person p = bc.p;
				ListViewItem lvi = new ListViewItem(p.firstName + " " + p.name);
				// The birthday column shows the stored string unchanged.
				lvi.SubItems.Add(p.birthday);
				string age = (-bc.age).ToString();
				lvi.SubItems.Add(bc.daysToGo.ToString());
				lvi.SubItems.Add(age);
				items[count] = lvi;
				count++;
			}
			listView.Items.AddRange(items);
			return sorted.Count;
		}
	}
}
