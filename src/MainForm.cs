/*
 * A Windows Forms address book window that keeps Person entries in an ArrayList, shows them in a
 * detail ListView and stores them as XML. Startup reads window size, file name and column flags
 * from the registry, loads the XML file, builds menus, toolbar and columns, fills the list and
 * sorts it by last name. Closing the window writes the file and the settings back. Each row
 * carries its entry's index in its Tag, and the edit, delete and status bar code works from those
 * indices rather than from rows. Toolbar buttons and keys forward to the menu handlers, and import
 * and export use tab-separated text headed by the rowNames captions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Adressbook
{
	public class MainForm : Form
    {
		/// <summary>
		/// Built in InitComponents from the list and one comparer type per column; the constructor
		/// uses it to sort by column 1.
		/// </summary>
		private ListViewSortManager sortManager;
		private ListView.SelectedListViewItemCollection slv;

		private ListView listView = new ListView();
		private Panel panel = new Panel();
		private StatusBar statusBar = new StatusBar();
		private MainMenu menu;
		private MenuItem miView;
		private MenuItem phoneItem, emailItem, streetItem, zipItem, cityItem, mobileItem, infoItem;
		private MenuItem newItem, deleteItem, birthdayItem;
		private MenuItem toolbarItem;
		private StatusBarPanel sbPnlNumber = new StatusBarPanel();
		private StatusBarPanel sbPnlSelected = new StatusBarPanel();
		private StatusBarPanel sbPnlDate = new StatusBarPanel();
		private ColumnHeader nameHeader = new ColumnHeader();
		private ColumnHeader firstNameHeader = new ColumnHeader();
		private ColumnHeader birthHeader = new ColumnHeader();
		private ColumnHeader phoneHeader = new ColumnHeader();
		private ColumnHeader emailHeader = new ColumnHeader();
		private ColumnHeader streetHeader = new ColumnHeader();
		private ColumnHeader zipHeader = new ColumnHeader();
		private ColumnHeader cityHeader = new ColumnHeader();
		private ColumnHeader mobileHeader = new ColumnHeader();
		private ColumnHeader infoHeader = new ColumnHeader();
		private ToolBar toolBar = new ToolBar();
		private ToolBarButton tbNewButton = new ToolBarButton();
		private ToolBarButton tbDeleteButton = new ToolBarButton();
		private ToolBarButton tbBirthdayButton = new ToolBarButton();
		private ImageList toolBarIcons = new ImageList();
		private System.Resources.ResourceManager rm;

		/// <summary>
		/// Target of every save; LoadData may replace it from the registry, and Save As replaces it
		/// with the chosen path, which later saves and the registry then keep.
		/// </summary>
		private string fileName = "data.xml";
		/// <summary>
		/// Person objects in insertion order; row Tags, selection indices and duplicate checks all
		/// refer to positions here, so removing an entry shifts the index of every later one.
		/// </summary>
		private ArrayList entries = new ArrayList();
		/// <summary>
		/// Indices into entries for the selected rows, taken from each row's Tag; refilled by
		/// ListView_Changed and read by edit, delete and the status bar.
		/// </summary>
		private ArrayList selectedIndices = new ArrayList();
		/// <summary>
		/// Eleven captions shared by the column headers, the import header match and the export
		/// header line, so an exported header is recognised on import; the last, Sex, has no list
		/// column.
		/// </summary>
		private string[] rowNames = new string[] {"First Name", "Last Name", "Birthday", "Telephone", "Email", "Street", "Zip", "City", "Mobile", "Info", "Sex"};
		/// <summary>
		/// Column visibility flags, loaded from the registry, toggled by the View menu and written
		/// back on save; birthday has no menu item and only Reset View or the registry sets it.
		/// </summary>
		private bool birthday, telephone, email, street, zip, city, mobile, info;
		private bool toolbar;
		
		public MainForm()
		{
			// Runs first so the stored size, file name and flags are in place before the size is
			// clamped and the menus and columns are built from them.
			LoadData();

			// A stored size larger than the primary screen's working area is cut to fit it, e.g. a
			// stored width of 2000 on a 1280-wide area becomes 1280.
			Rectangle r = Screen.PrimaryScreen.WorkingArea;
			if (this.Width > r.Width)
				this.Width = r.Width;
			if (this.Height > r.Height)
				this.Height = r.Height;
			this.CenterToScreen();

			InitComponents();

			// true builds columns as well as rows. Column 1 is the last name because columns are
			// always added first name, last name, birthday, then the optional ones.
			UpdateListView(true);
			UpdateStatusbar();
			sortManager.Sort(1); //sort coloumn lastname

			// Closing saves; resizing keeps the panel height matched to the client area.
			this.Closed += new System.EventHandler(OnClose);
            this.Resize += new System.EventHandler(Window_Resize);
		}
		/// <summary>
		/// creates all the components used
		/// </summary>
		private void InitComponents()
		{
			this.Text = "XML Adressbook";
			this.MinimumSize = new Size(350, 250);
			this.FormBorderStyle = FormBorderStyle.Sizable;

			// The window icon and the toolbar icons are read by name from the resource set "res"
			// in this assembly.
			rm = new System.Resources.ResourceManager("res", this.GetType().Assembly);
			Icon icon = (Icon)rm.GetObject("icon");
			this.Icon = icon;

			// status bar
			statusBar.ShowPanels = true;	

			// The count panel keeps a fixed width, the selection panel takes the remaining space
			// and the date panel fits its text.
			sbPnlNumber.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			sbPnlNumber.Width = 70;
			sbPnlSelected.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			sbPnlSelected.AutoSize = StatusBarPanelAutoSize.Spring;
			sbPnlDate.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			sbPnlDate.AutoSize = StatusBarPanelAutoSize.Contents;

			statusBar.Panels.Add(sbPnlNumber);
			statusBar.Panels.Add(sbPnlSelected);
			statusBar.Panels.Add(sbPnlDate);

			statusBar.Dock = DockStyle.Bottom; 

			this.Controls.Add(statusBar);

			// panel
			panel.Dock = DockStyle.Top; 
			panel.Location = new Point(0,0); 

			this.Controls.Add(panel);

			// list
			listView.GridLines = true;
			listView.AllowColumnReorder = true;
			listView.Dock = DockStyle.Fill; 
			listView.MultiSelect = true;
			listView.AllowColumnReorder = true;
			listView.View = View.Details;
			listView.FullRowSelect = true;
			// Both Click and SelectedIndexChanged refresh the selection, so clicking an already
			// selected row also updates selectedIndices and the status bar.
			listView.Click += new System.EventHandler(this.ListView_Changed);
			listView.SelectedIndexChanged += new System.EventHandler(this.ListView_Changed);
			listView.KeyDown += new KeyEventHandler(ListView_KeyDown);
			listView.DoubleClick += new EventHandler(ListView_DoubleClick);

			// Ten slots, one per column header: case-insensitive text for all, except index 2, the
			// birthday column, which sorts by date.
			Type[] coloumnSortingTypes = new Type[10];				
			for (int i=0; i < coloumnSortingTypes.Length; i++) coloumnSortingTypes[i] = typeof(ListViewTextCaseInsensitiveSort);
			coloumnSortingTypes[2] = typeof(ListViewDateSort);
			sortManager = new ListViewSortManager(listView, coloumnSortingTypes);
			
			// Captions follow rowNames order; the widths below are the same values Reset View
			// restores.
			firstNameHeader.Text = rowNames[0];
			nameHeader.Text = rowNames[1];
			birthHeader.Text = rowNames[2];
			phoneHeader.Text = rowNames[3];
			emailHeader.Text = rowNames[4];
			streetHeader.Text = rowNames[5];
			zipHeader.Text = rowNames[6];
			cityHeader.Text = rowNames[7];
			mobileHeader.Text = rowNames[8];
			infoHeader.Text = rowNames[9];
			firstNameHeader.Width = 80;
			nameHeader.Width = 100;
			birthHeader.Width = 80;
			phoneHeader.Width = 90;
			emailHeader.Width = 140;
			streetHeader.Width = 100;
			zipHeader.Width = 50;
			cityHeader.Width = 100;
			mobileHeader.Width = 100;
			infoHeader.Width = 150;
			
			// The list fills the panel, whose height is set by hand below so that space stays free
			// for the toolbar and status bar.
			panel.Controls.Add(listView);


			// menu
			menu = new MainMenu();
  
			MenuItem menuFileParent = menu.MenuItems.Add("&File");
			menuFileParent.MenuItems.Add(new MenuItem("&Save", new System.EventHandler(this.Save_Clicked)));
			menuFileParent.MenuItems.Add(new MenuItem("Save &As", new System.EventHandler(this.SaveAs_Clicked)));
			menuFileParent.MenuItems.Add(new MenuItem("-"));
			menuFileParent.MenuItems.Add(new MenuItem("&Import", new System.EventHandler(this.Import_Clicked)));
			menuFileParent.MenuItems.Add(new MenuItem("&Export", new System.EventHandler(this.Export_Clicked)));
			menuFileParent.MenuItems.Add(new MenuItem("-"));
			menuFileParent.MenuItems.Add(new MenuItem("E&xit", new System.EventHandler(this.Exit_Clicked)));
		
			MenuItem menuEntryParent = menu.MenuItems.Add("&Entry");
			menuEntryParent.MenuItems.Add(new MenuItem("&New", new System.EventHandler(this.Menu_New_Clicked), Shortcut.CtrlN));
			menuEntryParent.MenuItems.Add(new MenuItem("&Delete", new System.EventHandler(this.Menu_Delete_Clicked), Shortcut.CtrlD));
			menuEntryParent.MenuItems.Add(new MenuItem("-"));
			menuEntryParent.MenuItems.Add(new MenuItem("&Remove Duplicates", new System.EventHandler(this.Menu_RemoveDuplicates_Clicked)));
			menuEntryParent.MenuItems.Add(new MenuItem("Find &Birthdays", new System.EventHandler(this.Menu_FindBirthday_Clicked), Shortcut.CtrlB));
			
			// Kept so toolbar buttons can click them; index 4 is used because the separator sits
			// at 2.
			newItem = menuEntryParent.MenuItems[0];
			deleteItem = menuEntryParent.MenuItems[1];
			birthdayItem = menuEntryParent.MenuItems[4];

			miView = menu.MenuItems.Add("&View");
			// All View items share one handler that tells them apart by Text, so these captions
			// must stay equal to the case labels in Menu_View_Clicked.
			miView.MenuItems.Add(new MenuItem("Telephone", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Email", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Street", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Zip", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("City", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Mobile", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Info", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("-"));
			miView.MenuItems.Add(new MenuItem("Show Toolbar", new System.EventHandler(this.Menu_View_Clicked)));
			miView.MenuItems.Add(new MenuItem("Reset View", new System.EventHandler(this.Menu_View_Clicked)));

			// Index 7 is the separator, so the toolbar item is at 8.
			phoneItem = miView.MenuItems[0];
			emailItem = miView.MenuItems[1];
			streetItem = miView.MenuItems[2];
			zipItem = miView.MenuItems[3];
			cityItem = miView.MenuItems[4];
			mobileItem = miView.MenuItems[5];
			infoItem = miView.MenuItems[6];
			toolbarItem = miView.MenuItems[8];
			phoneItem.Checked = telephone;
			emailItem.Checked = email;
			streetItem.Checked = street;
			zipItem.Checked = zip;
			cityItem.Checked = city;
			mobileItem.Checked = mobile;
			infoItem.Checked = info;
			toolbarItem.Checked = toolbar;

			MenuItem menuHelpParent = menu.MenuItems.Add("&Help");
			// Help_Clicked matches these exact captions, ampersand and tab included, so a caption
			// edited here needs the same edit there.
			menuHelpParent.MenuItems.Add(new MenuItem("How to &use\tF1", new System.EventHandler(this.Help_Clicked)));
			menuHelpParent.MenuItems.Add(new MenuItem("-"));
			menuHelpParent.MenuItems.Add(new MenuItem("&Info About...", new System.EventHandler(this.Help_Clicked)));
			
			this.Menu = menu;

			// toolbar
			toolBar.ImageList = toolBarIcons;
			toolBar.ImageList.ColorDepth = ColorDepth.Depth8Bit;
			toolBar.TextAlign = ToolBarTextAlign.Right;
			toolBar.AutoSize = false;
			toolBar.Height = 28;

			// New Button
			tbNewButton.ImageIndex = 0;
			tbNewButton.ToolTipText = "New";
			tbNewButton.Text = "New";
			toolBarIcons.Images.Add((Icon)rm.GetObject("new"));
			toolBar.Buttons.Add(tbNewButton);
			// Delete Button
			tbDeleteButton.ImageIndex = 1;
			tbDeleteButton.ToolTipText = "Delete";
			tbDeleteButton.Text = "Delete";
			toolBarIcons.Images.Add((Icon)rm.GetObject("delete"));
			toolBar.Buttons.Add(tbDeleteButton);
			// Birthday Button
			tbBirthdayButton.ImageIndex = 2;
			tbBirthdayButton.ToolTipText = "Find Birthdays";
			tbBirthdayButton.Text = "Birthdays";
			toolBarIcons.Images.Add((Icon)rm.GetObject("birthday"));
			toolBar.Buttons.Add(tbBirthdayButton);

			// Create handler for ButtonClick events
			toolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.ToolBar_ButtonClicked);
			// The toolbar is always built but is added to the form only when enabled; the View
			// menu adds or removes it later.
			if (toolbar) this.Controls.Add(toolBar);

			// Without the toolbar 22 pixels are left below the panel; with it the toolbar's
			// 28-pixel height is added, 22 + 28 = 50. A client height of 300 with the toolbar
			// gives the panel 250.
			panel.Height = this.ClientRectangle.Height - (toolbar ? 50 : 22);

			// Sorting is left to sortManager, so the list's own Sorting stays off.
			listView.Sorting = SortOrder.None;
			listView.TabIndex = 0;
		}
		/// <summary>
		/// performes the action requested by user
		/// </summary>
		private void ToolBar_ButtonClicked(object sender, ToolBarButtonClickEventArgs e) 
		{
			// Buttons map by their position to menu items, so the toolbar runs the same handlers
			// as the menu and its shortcuts.
			switch (toolBar.Buttons.IndexOf(e.Button)) {
				case 0: newItem.PerformClick(); break;
				case 1: deleteItem.PerformClick(); break;
				case 2: birthdayItem.PerformClick(); break;
			}
		}
		/// <summary>
		/// updates the statusbar when something changes
		/// </summary>
		private void UpdateStatusbar()
		{
			// Plural unless the count is exactly one: 0 entries, 1 entry, 2 entries.
			string es = (entries.Count == 1) ? " entry" : " entries";
			sbPnlNumber.Text = entries.Count.ToString() + es;
			// A single selection shows its zero-based index into entries, e.g. "No.0 selected" for
			// the first stored entry, wherever its row sits after sorting.
			if (selectedIndices.Count == 1)	
				sbPnlSelected.Text = ("No." + selectedIndices[0].ToString() + " selected");
			if (selectedIndices.Count > 1)	
				sbPnlSelected.Text = (selectedIndices.Count.ToString() + " entries selected");
			if (selectedIndices.Count < 1)	
				sbPnlSelected.Text = "";
			// Refreshed on every status update, in the long date pattern of the current culture.
			sbPnlDate.Text = DateTime.Now.ToString("D");
		}
		/// <summary>
		/// keystokes performed on listview trigger some actions
		/// </summary>
		private void ListView_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Delete asks for confirmation as the menu item does, Enter opens the editor, and
				// F1 starts the help file in the program folder, as the help menu does.
				case Keys.Delete: Menu_Delete_Clicked(this, EventArgs.Empty); break;
				case Keys.Enter: CallUpdateDialog(); break;
				case Keys.F1: 
					try{Process.Start(Application.StartupPath + "\\help.chm");}
						catch(Exception){MessageBox.Show("The file \"help.chm\" was not found. Please visit www.addressbook-help.example", "Helpfile not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);}
					break;
			}
		}
		/// <summary>
		/// calls the (edit-) dialog to change an item
		/// </summary>
		private void CallUpdateDialog()
		{
			// A focused row is required, but the entry opened is the first one in selectedIndices,
			// not necessarily the focused row's.
			if (listView.Items.Count > 0) {
				ListViewItem lvi = listView.FocusedItem;
				
				if (lvi != null) {
					Person p = (Person)entries[(int)selectedIndices[0]];
					EditDialog update = new EditDialog(p);
					if (update.ShowDialog() == DialogResult.OK) {
						// After OK the entry may have lost its names, so CleanTable can drop it;
						// only rows are rebuilt because the columns are unchanged.
						p = update.Person;
						CleanTable(p);
						UpdateListView(false);
						UpdateStatusbar();
					}
				}
			}
		}
		/// <summary>
		/// removes empty entries(where fields for names are <2 chars)
		/// </summary>
		private void CleanTable(Person p)
		{
			// Removes only when both names are shorter than two characters; one usable name keeps
			// the entry, e.g. first name "A" with last name "Li" stays.
			if (p.firstName.Length < 2 && p.name.Length < 2)
				entries.Remove(p);
		}
		/// <summary>
		/// action while creating new entry
		/// </summary>
		private void Menu_New_Clicked(object sender, System.EventArgs e)
		{
			Person p = new Person();
			EditDialog ed = new EditDialog(p);
			// A new entry needs both names of at least two characters; a cancelled dialog or a
			// short name adds nothing.
			if (ed.ShowDialog() == DialogResult.OK && ed.Person.firstName.Length > 1 && ed.Person.name.Length > 1) {
				p = ed.Person;			
				entries.Add(p);
				// false refreshes rows only and keeps the current columns.
				UpdateListView(false);
				UpdateStatusbar();
			}
		}
		/// <summary>
		/// action while deleting
		/// </summary>
		private void Menu_Delete_Clicked(object sender, System.EventArgs e)
		{
			if (selectedIndices.Count > 0) {
				string txt = "", head = "";
				Person p = (Person)entries[(int)selectedIndices[0]];
				// The message depends on the count: one shows the name, two to five list each name
				// on its own line, six or more show only the count.
				if (selectedIndices.Count == 1) {
					head = "Delete this entry?";
					txt = p.firstName + " " + p.name;
				}
				else if (selectedIndices.Count < 6) {
					head = "Delete these entries?";
					foreach (int index in selectedIndices) {
						p = (Person)entries[index];
						txt = txt + p.firstName + " " + p.name + "\n";
					}
				}
				else {
					head = "Delete these entries?";
					txt = selectedIndices.Count.ToString() + " entries selected";
				}
				if (MessageBox.Show(txt, head, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					// Entries are collected first and removed by reference afterwards, because
					// removing by index would shift later indices and the remaining ones in
					// selectedIndices would point at the wrong entries.
					ArrayList toDelete = new ArrayList();
					foreach (int index in selectedIndices) {
						p = (Person)entries[index];
						toDelete.Add(p);
					}
					foreach (Person p2 in toDelete)
						entries.Remove(p2);
					// The stored indices no longer match once entries shrinks, so the selection is
					// emptied.
					selectedIndices.Clear();
				}
				// Runs whether or not the user confirmed.
				UpdateListView(false);
				UpdateStatusbar();
			}
			else
				MessageBox.Show("No Entry selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		/// <summary>
		/// removes duplicate entries 
		/// </summary>
		private void Menu_RemoveDuplicates_Clicked(object sender, System.EventArgs e)
		{
			int duplicateCount = 0;
			ArrayList entriesToRemove = new ArrayList();
			
			this.Cursor = Cursors.WaitCursor;
			// Compares every pair of entries. A pair matches on last name, first name and birthday
			// string, and only the later one is marked, so the first copy stays. With A, B and C
			// all equal, the pass for A marks B and C, and the pass for B finds C already marked,
			// giving 2.
			foreach (Person p1 in entries) {
			foreach (Person p2 in entries) {
				if((p1.name == p2.name && 
					p1.firstName == p2.firstName && 
					p1.birthday == p2.birthday) && 
					entries.IndexOf(p1) < entries.IndexOf(p2)) {
					if (!entriesToRemove.Contains(p2)) {
						entriesToRemove.Add(p2);
						duplicateCount = entriesToRemove.Count;
					}
				}
			}
			}
			this.Cursor = Cursors.Default;
						
			if (duplicateCount == 0) {
				MessageBox.Show("No duplicates found!", "Searched for duplicates", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// One duplicate and several differ only in the question's wording; both remove every
			// marked entry.
			if (duplicateCount == 1) { 
				if (MessageBox.Show("1 duplicate found - remove it?", "Searched for duplicates", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					foreach (Person p in entriesToRemove) 
						entries.Remove(p);
					UpdateListView(false);
					UpdateStatusbar();
				}
			}
			else {
				if (MessageBox.Show(duplicateCount.ToString() + " duplicates found - remove them?", "Searched for duplicates", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {	
					foreach (Person p in entriesToRemove) 
						entries.Remove(p);
					UpdateListView(false);
					UpdateStatusbar();
				}
			}
		}
		/// <summary>
		/// finds persons which's birthday is in a user-definenable range
		/// </summary>
		private void Menu_FindBirthday_Clicked(object sender, System.EventArgs e)
		{
			// The dialog gets the live entries list to search; nothing here is updated after it
			// closes.
			BirthdayDialog bd = new BirthdayDialog(entries);
			bd.ShowDialog();
		}
		/// <summary>
		/// switches coloumn-view
		/// </summary>
		private void Menu_View_Clicked(object sender, System.EventArgs e)
		{
			// The clicked item is identified by its caption; each toggle flips one flag.
			MenuItem clickedItem = (MenuItem)sender;

			switch(clickedItem.Text)
			{
				case "Telephone":
					telephone = !telephone;
					break;
				case "Email":
					email = !email;
					break;
				case "Street":
					street = !street;
					break;
				case "Zip":
					zip = !zip;
					break;
				case "City":
					city = !city;
					break;
				case "Mobile":
					mobile = !mobile;
					break;
				case "Info":
					info = !info;
					break;
				// Restores the InitComponents widths and the default flags: birthday, telephone
				// and email shown, the rest hidden, matching the defaults LoadData uses when no
				// registry value exists. The toolbar is left as it is.
				case "Reset View":
					//reset the widths of the columns
					firstNameHeader.Width = 80;
					nameHeader.Width = 100;
					birthHeader.Width = 80;
					phoneHeader.Width = 90;
					emailHeader.Width = 140;
					streetHeader.Width = 100;
					zipHeader.Width = 50;
					cityHeader.Width = 100;
					mobileHeader.Width = 100;
					infoHeader.Width = 150;
					birthday = true;
					telephone = true;
					email = true;
					street = false;
					zip = false;
					city = false;
					mobile = false;
					info = false;
					break;
				case "Show Toolbar":
					toolbar = !toolbar;
                    // Recomputed because showing or hiding the toolbar changes the space above the
                    // list.
                    panel.Height = this.ClientRectangle.Height - (toolbar ? 50 : 22);
					break;
				default: break;
			}
			// Menu checks are resynced from the flags after any branch, and the toolbar control is
			// added or removed to match.
			phoneItem.Checked = telephone;
			emailItem.Checked = email;
			streetItem.Checked = street;
			zipItem.Checked = zip;
			cityItem.Checked = city;
			mobileItem.Checked = mobile;
			infoItem.Checked = info;
			toolbarItem.Checked = toolbar;
			if (toolbar) 
				this.Controls.Add(toolBar); 
			else 
				this.Controls.Remove(toolBar);

			// true because the set of visible columns may have changed.
			UpdateListView(true);
		}
		/// <summary>
		/// fills the listview with data
		/// </summary>
		private void UpdateListView (bool rearrange)
		{
			// Rows always go; with rearrange, Clear also removes the columns, which are added back
			// with first name, last name and birthday first, then each optional column whose flag
			// is set.
			listView.Items.Clear();

			if (rearrange) {
				listView.Clear();
				listView.Columns.Add(firstNameHeader);
				listView.Columns.Add(nameHeader);
				listView.Columns.Add(birthHeader);
				if (telephone) listView.Columns.Add(phoneHeader);
				if (email) listView.Columns.Add(emailHeader);
				if (street) listView.Columns.Add(streetHeader);
				if (zip) listView.Columns.Add(zipHeader);
				if (city) listView.Columns.Add(cityHeader);
				if (mobile) listView.Columns.Add(mobileHeader);
				if (info) listView.Columns.Add(infoHeader);
			}
			
			this.Cursor = Cursors.WaitCursor;
			// Rows are built into an array and added in one call.
			ListViewItem[] items = new ListViewItem[entries.Count];
			int c = 0; 

			foreach (Person p in entries) {
				ListViewItem item = new ListViewItem(p.firstName);
				// The Tag keeps the entry's position in entries, which stays the link back to the
				// data after sorting reorders the rows.
				item.Tag = entries.IndexOf(p);
				item.SubItems.Add(p.name);
				// A stored birthday is parsed and shown in the culture's short date pattern; an
				// empty one gives an empty cell. The optional values follow in the same order as
				// the optional columns.
				if (birthday) {
					if (p.birthday != "") {
						DateTime dt = DateTime.Parse(p.birthday);
						item.SubItems.Add(dt.ToString("d"));
					} else 
						item.SubItems.Add("");
				}
				if (telephone) item.SubItems.Add(p.phone);
				if (email) item.SubItems.Add(p.email);
				if (street) item.SubItems.Add(p.street);
				if (zip) item.SubItems.Add(p.zip);
				if (city) item.SubItems.Add(p.city);
				if (mobile) item.SubItems.Add(p.mobile);
				if (info) item.SubItems.Add(p.info);
			
				items[c] = item;
				c++;
			}
			listView.Items.AddRange(items);
			this.Cursor = Cursors.Default;
		}
		/// <summary>
		/// writes selected items into arraylist, updates statusbar accordingly
		/// </summary>
		private void ListView_Changed(object sender, System.EventArgs e)
		{
			// The list is rebuilt on every click or selection change, and the status bar with it,
			// so it is cleared when no row is selected.
			selectedIndices.Clear(); 
			if (listView.Items.Count != 0) {
				// Each selected row's Tag gives back its entry index, so selectedIndices names
				// entries rather than rows.
				slv = new ListView.SelectedListViewItemCollection(listView);
				if (slv.Count > 0) {
					foreach (ListViewItem lvi in slv) {
						int index = Convert.ToInt32(lvi.Tag);
						selectedIndices.Add(index);
					}
				}
			}
			UpdateStatusbar();
		}
		/// <summary>
		/// double click on an items calls the (edit-) dialog
		/// </summary>
		private void ListView_DoubleClick(object sender, EventArgs e)
		{
			CallUpdateDialog();
		}
		/// <summary>
		/// this is supposed to be done at form-load
		/// </summary>
		private void LoadData()
		{
			// Loading Registry-Data
			/*****************************/			
			try {
				// Settings live under the program's key in the current user's hive; CreateSubKey
				// opens it or creates it if absent. Each missing value falls back to its default,
				// so a first run gets 515 by 320 with birthday, telephone, email and the toolbar
				// on. Flags are stored as 1 or 0, and only 1 counts as on.
				RegistryKey rKey = Registry.CurrentUser;	
				rKey = rKey.CreateSubKey(@"Software\Bramerex\Adressbook");
				fileName = (string)rKey.GetValue("FileName", fileName);
				this.Width = (int)rKey.GetValue("Width", 515);
				this.Height = (int)rKey.GetValue("Height", 320);
				birthday = (int)rKey.GetValue("Bd_Row",1) == 1 ? true : false;
				telephone = (int)rKey.GetValue("Tel_Row", 1) == 1 ? true : false;
				email = (int)rKey.GetValue("Em_Row", 1) == 1 ? true : false;
				street = (int)rKey.GetValue("St_Row", 0) == 1 ? true : false;
				zip = (int)rKey.GetValue("Zip_Row", 0) == 1 ? true : false;
				city = (int)rKey.GetValue("Ci_Row", 0) == 1 ? true : false;
				mobile = (int)rKey.GetValue("Mo_Row", 0) == 1 ? true : false;
				info = (int)rKey.GetValue("In_Row", 0) == 1 ? true : false;
				toolbar = (int)rKey.GetValue("Toolbar", 1) == 1 ? true : false;
				phoneItem.Checked = telephone;
				emailItem.Checked = email;
				streetItem.Checked = street;
				zipItem.Checked = zip;
				cityItem.Checked = city;
				mobileItem.Checked = mobile;
				infoItem.Checked = info;
			}
			catch {}
			/*****************************/
			// Loading Data-File
			/*****************************/	
			// Only the default name is made absolute against the program folder, so the file is
			// read and saved in the same place whatever the working folder. A name taken from the
			// registry is kept as it is.
			if (fileName == "data.xml") fileName = Application.StartupPath + "\\" + fileName;
			// A missing file is not an error: the book starts empty and the first save creates it.
			FileInfo fi = new FileInfo(fileName);

			if (fi.Exists)
			{
				// The file's root is the Data type, and its Entries list becomes the book.
				XmlSerializer serializer = new XmlSerializer(typeof(Data));
				FileStream inFile = null;

				try {
					inFile = new FileStream(fileName, FileMode.Open);
					// Any DTD in the file is ignored rather than processed.
					XmlReader reader = new XmlTextReader(inFile) { DtdProcessing = DtdProcessing.Ignore };
					Data data = (Data)serializer.Deserialize(reader);
					// The loaded list replaces the empty one. If reading fails, the book starts
					// empty and the error is shown. The unreadable file is first copied to a name
					// ending in .bak, because the next save writes over it.
					entries = data.Entries;
				}
				catch {
					// The .bak copy overwrites an earlier one, and a failed copy is ignored so the
					// message still shows.
					try { File.Copy(fileName, fileName + ".bak", true); } catch {}
					MessageBox.Show("Couldn't read file " + fileName, "Error");
				}
				finally {
					// The stream is closed on success and on failure alike.
					if (inFile != null) inFile.Close();
				}
			}
			/*****************************/
		}
		/// <summary>
		/// this is supposed to be done at form-close
		/// </summary>
		private void SaveData()
		{
			ArrayList persons = new ArrayList(); // temporary because lots of date conversions
			DateTime dt;
			// Each birthday is rewritten in place on the shared Person objects as year-month-day
			// without zero padding, e.g. 7 March 1980 becomes 1980-3-7, so entries changes as
			// well.
			foreach (Person p in entries) {
				if (p.birthday.Length > 0) {
					dt = DateTime.Parse(p.birthday);
					p.birthday = dt.Year + "-" + dt.Month + "-" + dt.Day;
				}
				persons.Add(p);
			}
			// The settings are written only after the file; a failure while writing the file skips
			// them too, and both cases end in the same warning.
			try {
				Data data = new Data(persons);
				XmlSerializer serializer = new XmlSerializer(typeof(Data));
				// The writer replaces the whole file with the current list.
				TextWriter outFile = new StreamWriter(fileName);
				serializer.Serialize(outFile, data);
				outFile.Close();
			
				// Saving Registry-Data
				/*****************************/				
				RegistryKey rKey = Registry.CurrentUser;	
				rKey = rKey.CreateSubKey(@"Software\Bramerex\Adressbook");
				// The current file name is stored, so a file chosen with Save As is opened on the
				// next start.
				rKey.SetValue("FileName", fileName);
				rKey.SetValue("Width", this.Width);
				rKey.SetValue("Height", this.Height);
				rKey.SetValue("Bd_Row", birthday == true ? 1 : 0);
				rKey.SetValue("Tel_Row", telephone == true ? 1 : 0);
				rKey.SetValue("Em_Row", email == true ? 1 : 0);
				rKey.SetValue("St_Row", street == true ? 1 : 0);
				rKey.SetValue("Zip_Row", zip == true ? 1 : 0);
				rKey.SetValue("Ci_Row", city == true ? 1 : 0);
				rKey.SetValue("Mo_Row", mobile == true ? 1 : 0);
				rKey.SetValue("In_Row", info == true ? 1 : 0);
				rKey.SetValue("Toolbar", toolbar == true ? 1 : 0);
				/*****************************/
			}
			catch {MessageBox.Show("Saving impossible (file may be open)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);}
		}
		/// <summary>
		/// this saves the data before exiting
		/// </summary>
		private void OnClose(object sender, System.EventArgs arg)
		{
			// Every close saves, including the one from Exit, without asking.
			SaveData();
		}
        /// <summary>
        /// if the user changes window size
        /// </summary>
        private void Window_Resize(object sender, System.EventArgs e)
        {
            // Same formula as in InitComponents, so the list keeps the space left free for the
            // toolbar.
            panel.Height = this.ClientRectangle.Height - (toolbar ? 50 : 22);
        }
		/// <summary>
		/// saves the current data into its specified file 
		/// </summary>
		private void Save_Clicked(object sender, System.EventArgs e)
		{
			SaveData();
		}
		/// <summary>
		/// used to enter a different filename-location-combination to save the data to
		/// </summary>
		private void SaveAs_Clicked(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.AddExtension = true;
			sfd.DefaultExt = "xml";
			sfd.Filter = "Extensible Markup Language files (*.xml)|*.xml";
			if (sfd.ShowDialog() == DialogResult.OK) {
				// The new name becomes the target for later saves and, through the registry, later
				// starts; the book itself is not reloaded.
				this.fileName = sfd.FileName;
				SaveData();
			}
		}
		/// <summary>
		/// to import entries from a Teab_delimited textfile 
		/// </summary>
		private void Import_Clicked(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Text Files (*.txt;*.xls)|*.txt;*.xls|All files (*.*)|*.*";
			int firstNameIndex = -1, nameIndex = -1, birthIndex = -1, phoneIndex = -1, emailIndex = -1, streetIndex = -1;
			int zipIndex = -1, cityIndex = -1, mobileIndex = -1, infoIndex = -1, sexIndex = -1;
			if (ofd.ShowDialog() == DialogResult.OK) {
				StreamReader sr = null;
				try {
					// GetEncoding(0) is the system default code page, the same one Export writes
					// with, so text Export wrote decodes the same way.
					sr = new StreamReader(ofd.FileName, System.Text.Encoding.GetEncoding(0), false);
					int columns = 0, rows = 0; 
					string line;

					// The first line must be a header; an empty file leaves line null, and the
					// failure ends in the invalid-file message.
					line = sr.ReadLine(); //check if header is present
					// Tabs plus one gives the column count, e.g. "First Name\tLast Name\tCity" has
					// 2 tabs and so 3 columns, equal to the length of the split array.
					columns = CharCount(line, "\t") + 1;
					char[] splitter = {'\t'};
					string[] values = line.Split(splitter);
					for (int i = 0; i < columns; i++) {
						// Header cells must equal the rowNames captions exactly, case included;
						// unknown headers are skipped, and a repeated caption keeps its last
						// position.
						if (values[i] == rowNames[0]) firstNameIndex = i;
						if (values[i] == rowNames[1]) nameIndex = i;
						if (values[i] == rowNames[2]) birthIndex = i;
						if (values[i] == rowNames[3]) phoneIndex = i;
						if (values[i] == rowNames[4]) emailIndex = i;
						if (values[i] == rowNames[5]) streetIndex = i;
						if (values[i] == rowNames[6]) zipIndex = i;
						if (values[i] == rowNames[7]) cityIndex = i;
						if (values[i] == rowNames[8]) mobileIndex = i;
						if (values[i] == rowNames[9]) infoIndex = i;
						if (values[i] == rowNames[10]) sexIndex = i;
					}

					while ((line = sr.ReadLine()) != null) {
						// Starts with all eleven fields empty, so unmapped ones stay empty.
						Person p2 = new Person("", "", "", "", "", "", "", "", "", "", "");
						string[] fields = line.Split(splitter);
						// Each row is copied into the header-sized array, so fields are read by
						// their header position. Missing fields are empty, and fields past the
						// header are ignored.
						for (int i = 0; i < columns; i++) values[i] = i < fields.Length ? fields[i] : "";
						// addCounter counts matched headers other than Sex, not filled cells, so
						// it is the same for every row: with two or more matched, every data line
						// is added, even an empty one; with fewer, none is.
						byte addCounter = 0;
						if (firstNameIndex > -1) {p2.firstName = values[firstNameIndex];addCounter++;}
						if (nameIndex > -1) {p2.name = values[nameIndex];addCounter++;}
						if (birthIndex > -1) {p2.birthday = values[birthIndex];addCounter++;}
						if (phoneIndex > -1) {p2.phone = values[phoneIndex];addCounter++;}
						if (emailIndex > -1) {p2.email = values[emailIndex];addCounter++;}
						if (streetIndex > -1) {p2.street = values[streetIndex];addCounter++;}
						if (zipIndex > -1) {p2.zip = values[zipIndex];addCounter++;}
						if (cityIndex > -1) {p2.city = values[cityIndex];addCounter++;}
						if (mobileIndex > -1) {p2.mobile = values[mobileIndex];addCounter++;}
						if (infoIndex > -1) {p2.info = values[infoIndex];addCounter++;}
						if (sexIndex > -1) p2.sex = values[sexIndex];
						// Birthdays are normalised as SaveData does; a value DateTime.Parse cannot
						// read ends the import in the catch, and rows added before it stay in
						// entries.
						if (p2.birthday.Length > 0) {
							DateTime dt = DateTime.Parse(p2.birthday);
							p2.birthday = dt.Year + "-" + dt.Month + "-" + dt.Day;
						}
						if (addCounter > 1) {
							entries.Add(p2);
							rows++;
						}
					}
					UpdateListView(false);
					UpdateStatusbar();
			
					// The count reports header columns, not only the matched ones.
					if (rows > 0)
						MessageBox.Show(columns + " columns and " + rows + " rows imported!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
					else
						MessageBox.Show("Nothing could be imported from this file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch {
					MessageBox.Show("This is not a valid textfile!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				finally {
					if (sr != null) sr.Close();
				}
			}
		}
		/// <summary>
		/// to export all entries into a text-file (point-defined Excel-Format .xls actually) 
		/// </summary>
		private void Export_Clicked(object sender, System.EventArgs e)
		{
			
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.AddExtension = true;
			sfd.DefaultExt = "xls";
			sfd.Filter = "Excel Files (*.xls)|*.xls|Text Files (*.txt)|*.txt|All files (*.*)|*.*";

			if ( sfd.ShowDialog() == DialogResult.OK ) {
				// Written in the system default code page, which Import reads back.
				StreamWriter sw = new StreamWriter(sfd.FileName, false, System.Text.Encoding.GetEncoding(0)); 
				
				try {
					string s = null;
					//build first line with coloumn-captions
					for (int i = 0; i < rowNames.Length; i++)  {
						if (i < rowNames.Length - 1)	s = s + rowNames[i] + "\t";
						else s = s + rowNames[i];
					}
					sw.WriteLine(s);	

					foreach (Person p2 in entries) {
						//build line
						if (p2.birthday.Length > 0) {
							DateTime dt = DateTime.Parse(p2.birthday);
							p2.birthday = dt.Year + "-" + dt.Month + "-" + dt.Day;
						}
						// Fields follow rowNames order, so Import maps them back through the
						// header.
						s = p2.firstName + "\t";
						s = s + p2.name + "\t";
						s = s + p2.birthday + "\t";
						s = s + p2.phone + "\t";
						s = s + p2.email + "\t";
						s = s + p2.street + "\t";
						s = s + p2.zip + "\t";
						s = s + p2.city + "\t";
						s = s + p2.mobile + "\t";
						s = s + p2.info+ "\t";
						s = s + p2.sex;
						sw.WriteLine(s);
					}
				}
				finally {
					sw.Close();
				}
			}
		}
		/// <summary>
		/// counts the number of a certain substring in a string
		/// </summary>
		private int CharCount(string strSource, string strToCount)
		{
			int counter = 0;
			// After each hit the search restarts one character past the hit, e.g. "a\tb\tc" finds
			// a tab at 1, then again at 1 in "b\tc", giving 2.
			int index = strSource.IndexOf(strToCount);
			while (index != -1) {
				counter++;
				strSource = strSource.Substring(index + 1);
				index = strSource.IndexOf(strToCount);
			}
			return counter;
		}
		/// <summary>
		/// your regular help and info
		/// </summary>
		private void Help_Clicked(object obj, System.EventArgs e)
		{
			MenuItem m = (MenuItem)obj;

			// Matched on the exact captions set in InitComponents.
			switch(m.Text)
			{
				case "How to &use\tF1":
					try{Process.Start(Application.StartupPath + "\\help.chm");}
						catch(Exception){MessageBox.Show("The file \"help.chm\" was not found. Please visit www.addressbook-help.example", "Helpfile not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);}
					break;
				case "&Info About...":
					AboutDialog ad = new AboutDialog();
					ad.ShowDialog();
					break;
				default: break;
			}
		}
		/// <summary>
		/// program terminates
		/// </summary>
		private void Exit_Clicked(object sender, System.EventArgs e)
		{
			// Close raises Closed, so the data is saved before the form is disposed.
			Close();
			Dispose();
		}
		/// <summary>
		/// your regular program start
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop until the main form closes; STAThread gives the UI thread the
			// single-threaded apartment that Windows Forms dialogs need.
			Application.Run(new MainForm());
		}
	}
}
