/*
 * Tests the main window end to end through its menus and its protected event methods, reading
 * private fields by reflection to check the entries list, the list view and the status bar. Each
 * test runs in a fixed temporary folder with the settings key deleted, then Start writes the data
 * file and points the settings at it. The test thread blocks inside every modal dialog, so Answer
 * must queue the replies before the action that opens one. The timer then hands each new dialog
 * the next reply and records its title in titles for the assertions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace Adressbook.Tests
{
	/// <summary>
	/// Drives the real main window. Every test gets an empty folder and no registry settings; the
	/// modal dialogs it opens are answered, in order, by the replies handed to Answer.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// Settings key of the program; the constructor and Dispose both delete it so no test sees
		/// settings left by another.
		/// </summary>
		const string Key = @"Software\Bramerex\Adressbook";
		private string folder, oldFolder;
		private MainForm form;
		/// <summary>
		/// A Windows Forms timer ticks on the UI message loop, which a modal dialog keeps running,
		/// so AnswerDialog still runs while the test is blocked in ShowDialog.
		/// </summary>
		private Timer timer = new Timer();
		private Queue<Action<Form>> replies = new Queue<Action<Form>>();
		/// <summary>
		/// Dialogs already given a reply, so a dialog that is still visible on the next tick is not
		/// answered a second time.
		/// </summary>
		private ArrayList answered = new ArrayList();
		/// <summary>
		/// Titles of the answered dialogs, in the order they appeared.
		/// </summary>
		private List<string> titles = new List<string>();

		public MainFormTests()
		{
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			oldFolder = Environment.CurrentDirectory;
			// One fixed folder, because Mono's file dialog opens in the folder it last used and
			// fails when that folder is gone.
			folder = Path.Combine(Path.GetTempPath(), "AdressbookTests");
			Directory.CreateDirectory(folder);
			// Relative paths used by the program now resolve inside the test folder.
			Environment.CurrentDirectory = folder;
			timer.Interval = 50;
			timer.Tick += new EventHandler(AnswerDialog);
		}

		public void Dispose()
		{
			// Closing writes settings (see the save test), so the key is deleted only after the
			// window is closed.
			if (form != null) form.Close();
			timer.Stop();
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			Environment.CurrentDirectory = oldFolder;
			Directory.Delete(folder, true);
		}

		[Fact]
		public void StartShowsEntriesSortedByLastNameWithStoredColumns()
		{
			// A stored column setting that the start reads: the Email header is missing below,
			// though Reset View shows it by default.
			Registry.CurrentUser.CreateSubKey(Key).SetValue("Em_Row", 0);
			Start(P("Anna", "Zimmer", "1980-3-7"), P("Bob", "miller", ""), P("Carl", "Albers", "1975-12-20"));

			// "miller" lands between Albers and Zimmer, so the last names sort without regard to
			// case.
			Assert.Equal(new[] { "Albers", "miller", "Zimmer" }, Column(1));
			Assert.Equal(new[] { "First Name", "Last Name", "Birthday", "Telephone" }, Headers());
			// The stored text "1975-12-20" is shown as a short date in the current culture.
			Assert.Equal(DateTime.Parse("1975-12-20").ToString("d"), Column(2)[0]);
			Assert.Equal("3 entries", Status());

			form.Close();
			string file = Path.Combine(folder, "data.xml");
			File.WriteAllText(file, "<Data>");
			// The error dialog opens inside the constructor, so its reply must be queued before
			// the window is built.
			Answer(Reply(DialogResult.OK));
			form = new MainForm();
			Assert.Equal(new[] { "Error" }, titles.ToArray());
			// The unreadable file is copied aside unchanged before the error is shown.
			Assert.Equal("<Data>", File.ReadAllText(file + ".bak"));
		}

		[Fact]
		public void NewKeepsOnlyEntriesWithTwoCharacterNames()
		{
			Start();
			Answer(Fill("firstNameTB", "Eva", "nameTB", "Adams", "phoneTB", "555"));
			MenuClick("&Entry", "&New");
			// A one-letter first name makes this entry one that is not kept.
			Answer(Fill("firstNameTB", "E", "nameTB", "Adams"));
			MenuClick("&Entry", "&New");

			Assert.Equal(new[] { "New Entry", "New Entry" }, titles.ToArray());
			Assert.Single(Entries());
			Assert.Equal("555", ((Person)Entries()[0]).phone);
			Assert.Equal(new[] { "Adams" }, Column(1));
			Assert.Equal("1 entry", Status());
		}

		[Fact]
		public void EditWritesChangesBackAndDropsEntriesWithoutNames()
		{
			Start(P("Anna", "Zimmer", "1980-3-7"), P("Bob", "Miller", ""), P("Cleo", "", "1975-12-20"));
			Answer(Fill("cityTB", "Bonn"));
			// Cleo has no last name and sorts first, so row 2 is Zimmer, which is Entries()[0]
			// because entries keeps the file order.
			EditRow(2);
			Assert.Equal(new[] { "Edit Entry" }, titles.ToArray());
			Assert.Equal("Bonn", ((Person)Entries()[0]).city);
			// The edit writes the birthday back with padded month and day: "1980-3-7" becomes
			// "1980-03-07".
			Assert.Equal("1980-03-07", ((Person)Entries()[0]).birthday);

			Answer(Reply(DialogResult.OK));
			EditRow(0);
			Assert.Equal("1975-12-20", ((Person)Entries()[2]).birthday);

			// Row 1 is Miller; with the first name "B" and no last name it is dropped, while Cleo,
			// with a full first name, stays.
			Answer(Fill("firstNameTB", "B", "nameTB", ""));
			EditRow(1);
			Assert.Equal(new[] { "", "Zimmer" }, Column(1));
			Assert.Equal("2 entries", Status());
		}

		[Fact]
		public void DeleteAsksFirstAndNeedsASelection()
		{
			Start(P("Anna", "Zimmer", ""), P("Bob", "Miller", ""));
			ListView().Items[0].Selected = true;
			Answer(Reply(DialogResult.No));
			// Miller sorts first, so row 0 is the selected entry; answering No leaves both
			// entries.
			MenuClick("&Entry", "&Delete");
			Assert.Equal(2, Entries().Count);

			Answer(Reply(DialogResult.Yes));
			MenuClick("&Entry", "&Delete");
			Assert.Equal(new[] { "Zimmer" }, Column(1));

			Answer(Reply(DialogResult.OK));
			// The deleted row took the selection with it, so this delete only shows the error.
			MenuClick("&Entry", "&Delete");
			Assert.Equal(new[] { "Delete this entry?", "Delete this entry?", "Error" }, titles.ToArray());
			Assert.Single(Entries());
		}

		[Fact]
		public void RemoveDuplicatesKeepsTheFirstCopy()
		{
			Person first = P("Anna", "Zimmer", "1980-3-7");
			// The third copy differs in its empty birthday, so it is no duplicate and survives
			// with the first copy.
			Start(first, P("Anna", "Zimmer", "1980-3-7"), P("Anna", "Zimmer", ""), P("Anna", "Zimmer", "1980-3-7"));
			Person kept = (Person)Entries()[0], other = (Person)Entries()[2];
			Answer(Reply(DialogResult.Yes));
			MenuClick("&Entry", "&Remove Duplicates");

			Assert.Equal(new[] { "Searched for duplicates" }, titles.ToArray());
			Assert.Equal(new[] { kept, other }, Entries().ToArray());
		}

		[Fact]
		public void FindBirthdaysListsTheNextThirtyDaysByDaysLeft()
		{
			// Entries 31 days ahead, one day past and without a date fall outside the window,
			// leaving 4 between day 0 and day 30.
			Start(Born(10, "Ten"), Born(2, "Two"), Born(31, "Late"), Born(-1, "Past"), P("No", "Date", ""), Born(30, "Last"), Born(0, "Today"));
			string[] days = null, sortedDays = null, ages = null;
			Answer(delegate(Form f) {
				ListView list = (ListView)Field(f, "listView");
				days = Cells(list, 2);
				ages = Cells(list, 3);
				// Clicking the days column sorts it in ascending order again, which must match the
				// order the dialog opened with.
				Invoke(list, "OnColumnClick", new ColumnClickEventArgs(2));
				sortedDays = Cells(list, 2);
				f.DialogResult = DialogResult.OK;
			});
			MenuClick("&Entry", "Find &Birthdays");

			Assert.Equal(new[] { "4 birthdays within the next 30 days:" }, titles.ToArray());
			Assert.Equal(new[] { "0", "2", "10", "30" }, days);
			Assert.Equal(days, sortedDays);
			// Each Born entry turns 28 on its coming birthday, so every age reads 28.
			Assert.Equal(new[] { "28", "28", "28", "28" }, ages);
			Assert.Equal("Birthdays within the next 30 days:", new BirthdayDialog(new ArrayList()).Text);
			Assert.Equal("1 birthday within the next 30 days:", new BirthdayDialog(new ArrayList { Born(0, "Today") }).Text);
		}

		[Fact]
		public void HeaderClickSortsByThatColumnAndAgainReverses()
		{
			Start(P("Anna", "Adams", "1990-1-5"), P("Bob", "Berg", ""), P("Carl", "Cole", "1975-12-20"));
			// Sorting by birthday: Berg's empty date goes first, then 1975 (Cole), then 1990
			// (Adams).
			Invoke(ListView(), "OnColumnClick", new ColumnClickEventArgs(2));
			Assert.Equal(new[] { "Berg", "Cole", "Adams" }, Column(1));

			Invoke(ListView(), "OnColumnClick", new ColumnClickEventArgs(2));
			Assert.Equal(new[] { "Adams", "Cole", "Berg" }, Column(1));
		}

		[Fact]
		public void ViewMenuTogglesColumnsAndResetRestoresThem()
		{
			Person p = P("Anna", "Zimmer", "");
			p.city = "Bonn";
			Start(p);
			MenuClick("&View", "Email");
			// Email is hidden and City is added at the end, so City is column 4.
			MenuClick("&View", "City");
			Assert.Equal(new[] { "First Name", "Last Name", "Birthday", "Telephone", "City" }, Headers());
			Assert.Equal(new[] { "Bonn" }, Column(4));

			MenuClick("&View", "Reset View");
			Assert.Equal(new[] { "First Name", "Last Name", "Birthday", "Telephone", "Email" }, Headers());
		}

		[Fact]
		public void SaveAndCloseWriteDataAndSettingsThatTheNextStartReads()
		{
			Start(P("Anna", "Zimmer", "1980-03-07"));
			((Person)Entries()[0]).city = "Bonn";
			MenuClick("&File", "&Save");
			// Saving writes the birthday unpadded: "1980-03-07" becomes "1980-3-7".
			Assert.Equal("1980-3-7", ((Person)Read("data.xml")[0]).birthday);
			Assert.Equal("Bonn", ((Person)Read("data.xml")[0]).city);

			MenuClick("&View", "Email");
			form.Close();
			form = new MainForm();
			// The new window reads the column choice and the city that the first window stored.
			Assert.Equal(new[] { "First Name", "Last Name", "Birthday", "Telephone" }, Headers());
			Assert.Equal("Bonn", ((Person)Entries()[0]).city);

			// Without settings the data file in the program folder is read, where saving writes it.
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			// Program folder of the test run; the copy is deleted in finally so later tests never
			// read it.
			string programData = Application.StartupPath + "\\data.xml";
			File.Copy(Path.Combine(folder, "data.xml"), programData, true);
			File.Delete(Path.Combine(folder, "data.xml"));
			try {
				form = new MainForm();
				Assert.Equal(new[] { "Zimmer" }, Column(1));
			}
			finally {
				form.Close();
				// Cleared so Dispose does not close the window a second time.
				form = null;
				File.Delete(programData);
			}
		}

		[Fact]
		public void SaveAsWritesTheChosenFileAndRemembersIt()
		{
			Start(P("Anna", "Zimmer", ""));
			string other = Path.Combine(folder, "other.xml");
			Answer(FileName(other));
			MenuClick("&File", "Save &As");
			Assert.Equal("Zimmer", ((Person)Read(other)[0]).name);

			form.Close();
			File.Delete(Path.Combine(folder, "data.xml"));
			// data.xml is gone, so the Zimmer row can only come from the remembered other.xml.
			form = new MainForm();
			Assert.Equal(new[] { "Zimmer" }, Column(1));
		}

		[Fact]
		public void ImportAddsRowsByCaptionsAndNeedsTwoKnownColumns()
		{
			Start(P("Anna", "Zimmer", ""));
			string good = Path.Combine(folder, "good.txt"), bad = Path.Combine(folder, "bad.txt");
			// The unknown Shoe caption is skipped, Berg's short row leaves the missing fields
			// empty, and Cole's row carries one field more than there are captions.
			File.WriteAllLines(good, new[] { "City\tLast Name\tShoe\tFirst Name\tBirthday", "Bonn\tAdams\t42\tEva\t1990-01-05", "Kiel\tBerg", "Ulm\tCole\t40\tUte\t\t3" });
			// Only one known caption, so this import fails with an error.
			File.WriteAllLines(bad, new[] { "Last Name\tShoe", "Berg\t40" });
			// Each import answers its file dialog and then its result dialog, so titles[1] and
			// titles[3] hold the two results.
			Answer(FileName(good), Reply(DialogResult.OK), FileName(bad), Reply(DialogResult.OK));
			MenuClick("&File", "&Import");
			MenuClick("&File", "&Import");

			Assert.Equal("Success", titles[1]);
			Assert.Equal("Error", titles[3]);
			Assert.Equal(new[] { "Adams", "Berg", "Cole", "Zimmer" }, Column(1));
			Person p = (Person)Entries()[1];
			Assert.Equal(new[] { "Eva", "Adams", "1990-1-5", "Bonn", "" }, new[] { p.firstName, p.name, p.birthday, p.city, p.phone });
			p = (Person)Entries()[2];
			Assert.Equal(new[] { "", "Berg", "", "Kiel" }, new[] { p.firstName, p.name, p.birthday, p.city });
		}

		[Fact]
		public void ExportWritesCaptionsAndEntriesThatImportReadsBack()
		{
			Person p = P("Anna", "Zimmer", "1980-03-07");
			p.email = "anna@example.org";
			p.sex = "F";
			Start(p, P("Bob", "Miller", ""));
			string file = Path.Combine(folder, "out.xls");
			Answer(FileName(file));
			MenuClick("&File", "&Export");
			string[] lines = File.ReadAllLines(file);
			Assert.Equal("First Name\tLast Name\tBirthday\tTelephone\tEmail\tStreet\tZip\tCity\tMobile\tInfo\tSex", lines[0]);
			// One caption line plus one line per entry.
			Assert.Equal(3, lines.Length);

			form.Close();
			// Start rewrites data.xml with no entries, so only the imported rows remain.
			Start();
			Answer(FileName(file), Reply(DialogResult.OK));
			MenuClick("&File", "&Import");
			Person back = (Person)Entries()[0];
			Assert.Equal(2, Entries().Count);
			Assert.Equal(new[] { "Anna", "Zimmer", "1980-3-7", "anna@example.org", "F" }, new[] { back.firstName, back.name, back.birthday, back.email, back.sex });
		}

		[Fact]
		public void InfoAboutOpensTheDialog()
		{
			Start();
			Answer(Reply(DialogResult.OK));
			MenuClick("&Help", "&Info About...");
			Assert.Equal(new[] { "Info about..." }, titles.ToArray());
		}

		private static Person P(string firstName, string name, string birthday)
		{
			// Person takes the last name before the first name, the reverse of P.
			return new Person(name, firstName, birthday, "", "", "", "", "", "", "", "");
		}

		// Born 28 years before the day that lies the given number of days ahead.
		private static Person Born(int daysAhead, string name)
		{
			// Example: 10 days ahead of today, minus 28 years, written as yyyy-MM-dd.
			return P("X", name, DateTime.Today.AddDays(daysAhead).AddYears(-28).ToString("yyyy-MM-dd"));
		}

		// Writes the entries as the data file, points the settings at it and opens the main window.
		private void Start(params Person[] people)
		{
			string file = Path.Combine(folder, "data.xml");
			using (StreamWriter w = new StreamWriter(file))
				new XmlSerializer(typeof(Data)).Serialize(w, new Data(new ArrayList(people)));
			Registry.CurrentUser.CreateSubKey(Key).SetValue("FileName", file);
			form = new MainForm();
			form.Show();
		}

		private static ArrayList Read(string file)
		{
			using (StreamReader r = new StreamReader(file))
				return ((Data)new XmlSerializer(typeof(Data)).Deserialize(r)).Entries;
		}

		private void MenuClick(string menu, string item)
		{
			// Menu texts must match exactly, ampersands included; a miss clicks nothing and raises
			// no error.
			foreach (MenuItem m in form.Menu.MenuItems)
				if (m.Text == menu)
					foreach (MenuItem i in m.MenuItems)
						if (i.Text == item) i.PerformClick();
		}

		private void EditRow(int row)
		{
			ListViewItem item = ListView().Items[row];
			item.Selected = true;
			ListView().FocusedItem = item;
			// OnDoubleClick is protected, so it is called through reflection after selecting and
			// focusing the row it acts on.
			Invoke(ListView(), "OnDoubleClick", EventArgs.Empty);
		}

		private void Answer(params Action<Form>[] answers)
		{
			foreach (Action<Form> a in answers) replies.Enqueue(a);
			timer.Start();
		}

		// Answers the first modal dialog not yet seen with the next reply, or cancels it when none is
		// left, and keeps its title.
		private void AnswerDialog(object sender, EventArgs e)
		{
			// Handles at most one new dialog per tick; a dialog with no reply left is cancelled so
			// the test can go on.
			foreach (Form f in Application.OpenForms)
				if (f.Modal && f.Visible && !answered.Contains(f)) {
					answered.Add(f);
					titles.Add(f.Text);
					if (replies.Count > 0) replies.Dequeue()(f);
					else f.DialogResult = DialogResult.Cancel;
					return;
				}
		}

		private static Action<Form> Reply(DialogResult result)
		{
			return delegate(Form f) { f.DialogResult = result; };
		}

		// Fills text boxes of the edit dialog by field name, then presses OK.
		private static Action<Form> Fill(params string[] boxesAndTexts)
		{
			return delegate(Form f) {
				for (int i = 0; i < boxesAndTexts.Length; i += 2)
					((TextBox)Field(f, boxesAndTexts[i])).Text = boxesAndTexts[i + 1];
				f.DialogResult = DialogResult.OK;
			};
		}

		// Types the name into a file dialog and presses its Save or Open button.
		private static Action<Form> FileName(string path)
		{
			return delegate(Form f) {
				foreach (Control c in f.Controls)
					if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = path;
				foreach (Control c in f.Controls)
					if (c.Text == "Save" || c.Text == "Open") ((Button)c).PerformClick();
			};
		}

		private ListView ListView()
		{
			return (ListView)Field(form, "listView");
		}

		private ArrayList Entries()
		{
			return (ArrayList)Field(form, "entries");
		}

		private string Status()
		{
			return ((StatusBarPanel)Field(form, "sbPnlNumber")).Text;
		}

		private string[] Column(int column)
		{
			return Cells(ListView(), column);
		}

		private static string[] Cells(ListView list, int column)
		{
			List<string> cells = new List<string>();
			// Throws if a row has fewer cells than the column index.
			foreach (ListViewItem item in list.Items) cells.Add(item.SubItems[column].Text);
			return cells.ToArray();
		}

		private string[] Headers()
		{
			List<string> headers = new List<string>();
			foreach (ColumnHeader h in ListView().Columns) headers.Add(h.Text);
			return headers.ToArray();
		}

		private static object Field(object o, string name)
		{
			// Finds only fields declared on the object's own type; a wrong name makes GetValue
			// fail on null.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private static void Invoke(object o, string method, EventArgs e)
		{
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { e });
		}
	}
}
