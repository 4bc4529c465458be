/*
 * Builds a modal Windows Forms editor for one scheduled event. The constructor lays out four
 * sections (what to play, when, options, ad report) plus name, group and Save/Cancel, copies the
 * passed event's values into the controls and wires the handlers. A shared refresh lambda enables
 * or hides controls by the chosen action, and it runs again whenever the action, the ad check box
 * or the maximum-wait check box changes. Save validates the input and, only if every check passes,
 * writes the control values back into the same event object and sets DialogResult to OK.
 * Additional ad clients live in a private list that the list box is redrawn from after each add,
 * remove, move or spacing change. ApplyBrabeRixLook recolors the tree and attaches tooltips after
 * construction, and layout is refitted on Shown through FitHost and FitWithoutScrolling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NorreZo
{
	/// <summary>
	/// Edits the event object passed to the constructor in place; a caller reads DialogResult to
	/// tell a saved edit (OK) from a cancelled one, and on Cancel the object is left untouched
	/// because only a passing Save writes to it.
	/// </summary>
	public class ModernScheduleDialog : Form
	{
		/// <summary>
		/// Static, so it is shared by every dialog in the process; Browse and Folder both update it
		/// and BrowseStartFolder falls back to it.
		/// </summary>
		public static string LastBrowseFolder = "";

		ScheduleEvent item;
		TextBox file = new TextBox();
		TextBox name = new TextBox();
		TextBox hoursValue = new TextBox();
		ComboBox action = new ComboBox();
		ComboBox group = new ComboBox();
		ComboBox client = new ComboBox();
		DateTimePicker singleTime = new DateTimePicker();
		DateTimePicker reconnectTime = new DateTimePicker();
		NumericUpDown minute = new NumericUpDown(), second = new NumericUpDown(), repeat = new NumericUpDown();
		CheckBox enabled = new CheckBox(), interrupt = new CheckBox(), noCrossfade = new CheckBox(), fadeFirst = new CheckBox(), oneShot = new CheckBox(), includePrint = new CheckBox(), clearFirst = new CheckBox(), shuffle = new CheckBox(), isAd = new CheckBox();
		NumericUpDown fadeSeconds = new NumericUpDown();
		CheckBox runDates = new CheckBox();
		DateTimePicker runFrom = new DateTimePicker(), runUntil = new DateTimePicker();
		CheckBox maximumWaitEnabled = new CheckBox();
		ComboBox maximumWaitMinutes = new ComboBox();
		CheckedListBox days = new CheckedListBox();
		/// <summary>
		/// Indexed by hour 0–23; the same index is used when loading from and saving to the
		/// comma-separated Hours string.
		/// </summary>
		CheckBox[] hourChecks = new CheckBox[24];
		Button browse = new Button();
		Panel moreClientsPanel;
		/// <summary>
		/// The authoritative list of clients from spot 2 onward; moreClientsList only displays it,
		/// so after each refresh list-box index i maps to moreClients[i].
		/// </summary>
		readonly List<string> moreClients = new List<string>();
		ListBox moreClientsList = new ListBox();
		ComboBox spotSpacing = new ComboBox();
		/// <summary>
		/// Suggestions for the add-client popup; replaced in the constructor by a copy of the
		/// clients passed in.
		/// </summary>
		List<string> knownClients = new List<string>();
		/// <summary>
		/// Theme colors copied by ApplyBrabeRixLook and reused by ThemeTree for both the dialog and
		/// the add-client popup.
		/// </summary>
		Color themePanel, themeInput, themeText, themeMuted, themeAccent;
		Color themeBg = Color.Empty;
		/// <summary>
		/// Buttons that already carry the disabled-caption Paint handler, so repeated ThemeTree
		/// calls attach it only once per button.
		/// </summary>
		readonly HashSet<Button> disabledLabelButtons = new HashSet<Button>();

		/// <summary>
		/// groups and clients may be null and are then treated as empty. Construction order
		/// matters: moreClientsPanel and spotSpacing are built before the event's values are loaded
		/// and before refresh first runs, since both use them.
		/// </summary>
		public ModernScheduleDialog(ScheduleEvent e, IEnumerable<string> groups, IEnumerable<string> clients)
		{
			item = e;
			Text = "BrabeRix — Scheduler Event";
			// Preferred size is 1040×820 with a 960×760 floor; the block below may lower both
			// heights to fit a smaller screen, and any exception there leaves the defaults.
			Width = 1040; Height = 820; MinimumSize = new Size(960, 760);
			try
			{
				// Never open taller than the primary screen's working area.
				Rectangle screen = Screen.PrimaryScreen.WorkingArea;
				if (Height > screen.Height) Height = screen.Height;
				if (MinimumSize.Height > screen.Height)
					MinimumSize = new Size(MinimumSize.Width, screen.Height);
			}
			catch { }
			StartPosition = FormStartPosition.CenterParent; BackColor = Color.FromArgb(232, 221, 198); Font = new Font("Segoe UI", 9);
			// Root rows: the 70 px content picker, the main area taking the remaining height, a
			// zero-height row that holds nothing, and the 48 px button bar in row 3.
			TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4, ColumnCount = 1, Padding = new Padding(12) };
			root.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
			root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			root.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
			root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
			Controls.Add(root);

			GroupBox content = new GroupBox { Text = "1 · What to play — an audio file, playlist, folder (random play) or program", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke };
			TableLayoutPanel contentGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
			// The path box stretches; Browse and Folder each get a fixed 95 px column.
			contentGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); contentGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95)); contentGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95));
			file.Dock = DockStyle.Fill; browse.Text = "Browse..."; browse.Dock = DockStyle.Fill; Button folder = new Button { Text = "Folder...", Dock = DockStyle.Fill };
			contentGrid.Controls.Add(file, 0, 0); contentGrid.Controls.Add(browse, 1, 0); contentGrid.Controls.Add(folder, 2, 0); content.Controls.Add(contentGrid); root.Controls.Add(content, 0, 0);

			TableLayoutPanel main = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
			// The left 46% holds the When section; the right 54% stacks Options over the Ad
			// Report.
			main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46)); main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54));
			root.Controls.Add(main, 0, 1);

			GroupBox when = new GroupBox { Text = "2 · When — check hours to repeat each hour, or use one start time; then pick the days", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke, Padding = new Padding(12) };
			main.Controls.Add(when, 0, 0);
			TableLayoutPanel whenGrid = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 6, ColumnCount = 1 };
			// Rows: minute/second pickers (36), hour grid (164, room for six 26 px rows plus cell
			// borders), single/reconnect time (38), day list (28), quick-day buttons (38), then
			// Name and group filling the rest.
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 164));
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
			whenGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			when.Controls.Add(whenGrid);
			FlowLayoutPanel minuteSecondRow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
			minuteSecondRow.Controls.Add(new Label { Text = "Repeated hour sets", AutoSize = true, Padding = new Padding(0, 7, 10, 0) });
			minuteSecondRow.Controls.Add(new Label { Text = "Minutes", AutoSize = true, Padding = new Padding(8, 7, 2, 0) });
			// Both ranges are 0–59; loaded values are clamped again before assignment, since
			// NumericUpDown rejects values outside its range.
			minute.Minimum = 0; minute.Maximum = 59; minute.Width = 58; minuteSecondRow.Controls.Add(minute);
			minuteSecondRow.Controls.Add(new Label { Text = "Seconds", AutoSize = true, Padding = new Padding(8, 7, 2, 0) });
			second.Minimum = 0; second.Maximum = 59; second.Width = 58; minuteSecondRow.Controls.Add(second);
			whenGrid.Controls.Add(minuteSecondRow, 0, 0);

			// Twenty-four hour boxes in four columns of six. Checked hours
			// repeat at the minute/second above; with none checked the
			// single start time is used.
			TableLayoutPanel hourGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 6, CellBorderStyle = TableLayoutPanelCellBorderStyle.Single };
			for (int column = 0; column < 4; column++) hourGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
			for (int row = 0; row < 6; row++) hourGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
			for (int h = 0; h < 24; h++)
			{
				hourChecks[h] = new CheckBox { Text = h.ToString("00"), Dock = DockStyle.Fill, CheckAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0) };
				// Hours run down each column: column h / 6, row h % 6, so hour 13 lands in column
				// 2, row 1 and each column holds six consecutive hours.
				hourGrid.Controls.Add(hourChecks[h], h / 6, h % 6);
			}
			whenGrid.Controls.Add(hourGrid, 0, 1);

			FlowLayoutPanel timeRow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
			Label singleTimeLabel = new Label { Text = "Single start time", AutoSize = true, Padding = new Padding(0, 8, 8, 0) };
			timeRow.Controls.Add(singleTimeLabel);
			// Time-only picker with spin buttons; Save keeps only its time of day and adds it to
			// today's date.
			singleTime.Format = DateTimePickerFormat.Time; singleTime.ShowUpDown = true; singleTime.Width = 130; timeRow.Controls.Add(singleTime);
			Label reconnectLabel = new Label { Text = "Reconnect time", AutoSize = true, Padding = new Padding(18, 8, 8, 0) };
			// Shown only for Connection Transfer; refresh toggles its visibility and that of its
			// label.
			reconnectTime.Format = DateTimePickerFormat.Time; reconnectTime.ShowUpDown = true; reconnectTime.Width = 130;
			timeRow.Controls.Add(reconnectLabel); timeRow.Controls.Add(reconnectTime);
			whenGrid.Controls.Add(timeRow, 0, 2);
			days.CheckOnClick = true; days.MultiColumn = true; days.ColumnWidth = 58; days.IntegralHeight = false; days.BorderStyle = BorderStyle.None; days.Dock = DockStyle.Fill;
			// Item text doubles as the stored day token: Save joins the checked texts with commas,
			// and loading compares each trimmed token exactly, so "Mon,Wed" checks items 0 and 2.
			days.Items.AddRange(new object[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" }); whenGrid.Controls.Add(days, 0, 3);
			FlowLayoutPanel quickDayRow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Margin = new Padding(0) };
			Button allDays = new Button { Text = "CHECK ALL", Width = 110, Height = 28 }, weekdays = new Button { Text = "WEEKDAYS", Width = 96, Height = 28 }, weekend = new Button { Text = "WEEKEND", Width = 96, Height = 28 };
			// The first day-choice button doubles as an all/none toggle:
			// with every day checked it offers UNCHECK ALL.
			Action updateAllDays = () => allDays.Text = days.CheckedItems.Count == days.Items.Count ? "UNCHECK ALL" : "CHECK ALL";
			// Applies a predicate to each day index (Mon = 0 … Sun = 6), then updates the toggle
			// caption at once instead of waiting for the deferred ItemCheck refresh.
			Action<Func<int, bool>> setDays = on => { for (int i = 0; i < days.Items.Count; i++) days.SetItemChecked(i, on(i)); updateAllDays(); };
			// The all-checked state is read before any change, so a full week is cleared and any
			// partial selection becomes the full week.
			allDays.Click += (a, b) => { bool everything = days.CheckedItems.Count == days.Items.Count; setDays(_ => !everything); };
			// Indices 0–4 are Mon–Fri; 5 and 6 are Sat and Sun.
			weekdays.Click += (a, b) => setDays(d => d < 5);
			weekend.Click += (a, b) => setDays(d => d >= 5);
			// ItemCheck fires before CheckedItems is updated, so defer the
			// label refresh until after the change.
			days.ItemCheck += (a, b) => { if (IsHandleCreated) BeginInvoke((MethodInvoker)(() => updateAllDays())); };
			Shown += (a, b) => updateAllDays();
			quickDayRow.Controls.AddRange(new Control[] { allDays, weekdays, weekend });
			whenGrid.Controls.Add(quickDayRow, 0, 4);

			GroupBox options = new GroupBox { Text = "3 · Options", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke, Padding = new Padding(12, 4, 12, 4) };
			// The right column stacks the options over the Ad Report; the
			// first row's height is refitted on Shown.
			TableLayoutPanel rightColumn = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Margin = new Padding(0) };
			// 326 px is only a starting height for the options row; FitWithoutScrolling replaces
			// it with the measured height.
			rightColumn.RowStyles.Add(new RowStyle(SizeType.Absolute, 326));
			rightColumn.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			main.Controls.Add(rightColumn, 1, 0);
			rightColumn.Controls.Add(options, 0, 0);
			GroupBox adReport = new GroupBox { Text = "4 · Ad report", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke, Padding = new Padding(12, 6, 12, 6) };
			rightColumn.Controls.Add(adReport, 0, 1);

			// Options and Ad Report fields sit in two-column tables: a
			// fixed label column, then a fill column.
			TableLayoutPanel adTable = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
			adTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
			adTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			// FitHost takes over the table's sizing: it switches off docking and AutoSize and
			// keeps the table's width and height matched to the host.
			Panel adHost = FitHost(adTable);
			adReport.Controls.Add(adHost);

			// Option rows 0-8; the maximum-wait row is row 9 and the
			// printed-schedule row 10.
			TableLayoutPanel optionTable = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
			optionTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
			optionTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Panel optionsHost = FitHost(optionTable);
			options.Controls.Add(optionsHost);
			// These item texts are the action strings stored in the event and compared in refresh,
			// Browse and Save, so renaming one changes what is saved and matched.
			action.DropDownStyle = ComboBoxStyle.DropDownList; action.Items.AddRange(new object[] { "Play Audio", "Play Random File from Folder", "Run Program", "Run BAT File", "Go Live", "Disconnect", "Connection Transfer", "Clear Playlist", "Import Playlist", "Restart Application" });
			AddRow(optionTable, 0, "Event action", action);
			enabled.Text = "Enabled event"; enabled.AutoSize = true; optionTable.Controls.Add(enabled, 1, 1);
			interrupt.Text = "Run immediately / interrupt current audio"; interrupt.AutoSize = true;
			fadeFirst.Text = "Fade out the playing track first:"; fadeFirst.AutoSize = true; fadeFirst.Margin = new Padding(22, 5, 4, 0);
			// Fade length is 1–5 seconds with 2 as the default; loaded values are clamped into
			// this range below.
			fadeSeconds.Minimum = 1; fadeSeconds.Maximum = 5; fadeSeconds.Value = 2; fadeSeconds.Width = 46;
			FlowLayoutPanel fadeRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0), Dock = DockStyle.Fill };
			fadeRow.Controls.AddRange(new Control[] { fadeFirst, fadeSeconds, new Label { Text = "sec", AutoSize = true, Margin = new Padding(2, 6, 0, 0) } });
			// The fade check is enabled only while interrupt is both enabled and checked, and the
			// seconds box only while the fade check is enabled and checked, so unchecking
			// interrupt disables the whole fade row.
			interrupt.CheckedChanged += (a, b) => { fadeFirst.Enabled = interrupt.Enabled && interrupt.Checked; fadeSeconds.Enabled = fadeFirst.Enabled && fadeFirst.Checked; };
			fadeFirst.CheckedChanged += (a, b) => { fadeSeconds.Enabled = fadeFirst.Enabled && fadeFirst.Checked; };
			optionTable.Controls.Add(interrupt, 1, 2); optionTable.Controls.Add(fadeRow, 1, 3);
			noCrossfade.Text = "Play this event without crossfade"; noCrossfade.AutoSize = true; optionTable.Controls.Add(noCrossfade, 1, 4);
			clearFirst.Text = "Clear playlist before importing"; clearFirst.AutoSize = true; optionTable.Controls.Add(clearFirst, 1, 5);
			shuffle.Text = "Shuffle imported playlist"; shuffle.AutoSize = true; optionTable.Controls.Add(shuffle, 1, 6);
			oneShot.Text = "One shot (disable after run)"; oneShot.AutoSize = true; optionTable.Controls.Add(oneShot, 1, 7);
			// Range 0 to 1440, a full day in minutes; 0 means no repeat.
			repeat.Minimum = 0; repeat.Maximum = 1440; AddRow(optionTable, 8, "Repeat every (min)", repeat);
			// AD REPORT: the clients and the spot spacing form one block, so
			// one MP3 can carry one spot per client.
			isAd.Text = "Add this play to the Ad Report"; isAd.AutoSize = true; adTable.Controls.Add(isAd, 1, 0);
			client.DropDownStyle = ComboBoxStyle.DropDown; client.AutoCompleteMode = AutoCompleteMode.SuggestAppend; client.AutoCompleteSource = AutoCompleteSource.ListItems;
			// Saved client names become suggestions; the typed text need not match one of them.
			foreach (string c in clients ?? Enumerable.Empty<string>()) client.Items.Add(c);
			AddRow(adTable, 1, "Client name (spot 1)", client);
			// Spot 1 is the event's own client; each added client is the
			// next spot in the same MP3, separated by the chosen interval.
			knownClients = new List<string>(clients ?? Enumerable.Empty<string>());
			// Built here because the loading code and refresh further down both touch its list,
			// its enabled state and the spot-spacing box it creates.
			moreClientsPanel = BuildMoreClientsPanel();
			adTable.Controls.Add(new Label { Text = "More clients in this MP3", Dock = DockStyle.Fill, TextAlign = ContentAlignment.TopRight, Padding = new Padding(0, 6, 8, 0) }, 0, 2);
			adTable.Controls.Add(moreClientsPanel, 1, 2);
			Label adNote = new Label { Text = "Each play is logged in the Ad Report. The client name is spot 1 (0:00); each added client is the next spot in the same MP3.", AutoSize = true, MaximumSize = new Size(560, 0), ForeColor = Color.DimGray, Padding = new Padding(0, 3, 0, 2) };
			adTable.Controls.Add(adNote, 1, 3);
			FlowLayoutPanel dateRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0), Dock = DockStyle.Fill };
			runDates.Text = "Run only from"; runDates.AutoSize = true; runDates.Margin = new Padding(3, 6, 4, 0);
			runFrom.Format = DateTimePickerFormat.Short; runFrom.Width = 110;
			runUntil.Format = DateTimePickerFormat.Short; runUntil.Width = 110;
			dateRow.Controls.AddRange(new Control[] { runDates, runFrom, new Label { Text = "to", AutoSize = true, Margin = new Padding(2, 7, 4, 0) }, runUntil });
			adTable.Controls.Add(new Label { Text = "Campaign dates", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 8, 0) }, 0, 4); adTable.Controls.Add(dateRow, 1, 4);
			// Play only while a campaign runs; the two pickers follow the
			// check box.
			runDates.CheckedChanged += (a, b) => runFrom.Enabled = runUntil.Enabled = runDates.Checked;
			adTable.RowCount = 5;
			// Ad table rows: the ad check (28), client (32), more clients and the note sized to
			// their content, campaign dates (32). The styles are cleared first because AddRow
			// appended one style per call.
			adTable.RowStyles.Clear();
			adTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
			adTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
			adTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			adTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			adTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
			// Runs once the form is on screen, when the hosts have real client sizes to measure
			// against.
			Shown += (a, b) => FitWithoutScrolling(rightColumn, options, optionsHost, optionTable, adHost, adTable, adNote);

			FlowLayoutPanel waitRow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoSize = true };
			maximumWaitEnabled.Text = "Do not run if delayed more than:"; maximumWaitEnabled.AutoSize = true;
			maximumWaitEnabled.Padding = new Padding(0, 5, 6, 0);
			maximumWaitMinutes.DropDownStyle = ComboBoxStyle.DropDownList; maximumWaitMinutes.Width = 110;
			// Only these ten values can be chosen; loading maps any other stored value to 5, and
			// Save parses the leading number back out.
			maximumWaitMinutes.Items.AddRange(new object[] { "1 minute", "2 minutes", "3 minutes", "5 minutes", "10 minutes", "15 minutes", "20 minutes", "30 minutes", "45 minutes", "60 minutes" });
			waitRow.Controls.Add(maximumWaitEnabled); waitRow.Controls.Add(maximumWaitMinutes);
			optionTable.Controls.Add(waitRow, 1, 9);
			includePrint.Text = "Include in printed schedule"; includePrint.AutoSize = true;
			optionTable.Controls.Add(includePrint, 1, 10);
			// Final option row heights: rows 0, 8 and 9 hold taller
			// controls and get 32 px, the rest 28 px.
			optionTable.RowCount = Math.Max(optionTable.RowCount, 11);
			// Cleared because AddRow appended styles as it went; rebuilding gives one style per
			// row in index order.
			optionTable.RowStyles.Clear();
			for (int orow = 0; orow < optionTable.RowCount; orow++)
				optionTable.RowStyles.Add(new RowStyle(SizeType.Absolute, orow == 0 || orow == 8 || orow == 9 ? 32 : 28));

			GroupBox fields = new GroupBox { Text = "Name and group", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke };
			TableLayoutPanel fieldsGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
			fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 88)); fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			fields.Controls.Add(fieldsGrid);
			group.DropDownStyle = ComboBoxStyle.DropDown; group.AutoCompleteMode = AutoCompleteMode.SuggestAppend; group.AutoCompleteSource = AutoCompleteSource.ListItems;
			foreach (string id in groups ?? Enumerable.Empty<string>()) group.Items.Add(id);
			AddRow(fieldsGrid, 0, "Task name", name);
			AddRow(fieldsGrid, 1, "Group", group);
			whenGrid.Controls.Add(fields, 0, 5);
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 0, 0) };
			Button save = new Button { Text = "Save", Width = 92, Height = 30 };
			// Cancel carries DialogResult.Cancel, so it closes the dialog without writing anything
			// back to the event.
			Button cancel = new Button { Text = "Cancel", Width = 92, Height = 30, DialogResult = DialogResult.Cancel };
			// Enter runs Save's validation and Escape triggers Cancel.
			buttons.Controls.Add(save); buttons.Controls.Add(cancel); root.Controls.Add(buttons, 0, 3); AcceptButton = save; CancelButton = cancel;

			// Null strings load as empty text. The fade length falls back to 2 when it is zero or
			// negative and is then clamped to 1–5, so 0 gives 2 and 9 gives 5.
			name.Text = e.Name ?? ""; group.Text = e.Group ?? ""; file.Text = e.FilePath ?? ""; client.Text = e.ClientName ?? ""; enabled.Checked = e.Enabled; interrupt.Checked = e.Interrupt; noCrossfade.Checked = e.PlayWithoutCrossfade; fadeFirst.Checked = e.FadeBeforeInterrupt; fadeSeconds.Value = Math.Max(1, Math.Min(5, e.InterruptFadeSeconds <= 0 ? 2 : e.InterruptFadeSeconds)); clearFirst.Checked = e.ClearPlaylistBeforeImport; shuffle.Checked = e.ShuffleImportedPlaylist; oneShot.Checked = e.OneShot; includePrint.Checked = e.IncludeInPrint; isAd.Checked = e.AddToAdReport;
			runDates.Checked = e.HasRunDates;
			// A date before the picker's MinDate, such as an unset DateTime.MinValue, would be
			// rejected, so the range then defaults to today through one month from today.
			runFrom.Value = e.RunFrom < runFrom.MinDate ? DateTime.Today : e.RunFrom.Date;
			runUntil.Value = e.RunUntil < runUntil.MinDate ? DateTime.Today.AddMonths(1) : e.RunUntil.Date;
			// Set explicitly because when HasRunDates is false the check box keeps its value,
			// raises no CheckedChanged, and its handler never runs.
			runFrom.Enabled = runUntil.Enabled = runDates.Checked;
			// Blank entries are dropped and the rest are trimmed; a null list loads as empty.
			moreClients.Clear(); moreClients.AddRange((e.AdditionalClients ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
			// The stored spacing is passed through AdSpotPlan.NormalizeSpacing and selected by its
			// item text; RefreshMoreClientsList then draws the loaded clients with the selected
			// spacing.
			spotSpacing.SelectedItem = AdSpotPlan.NormalizeSpacing(e.AdSpotSeconds) + " seconds";
			RefreshMoreClientsList();
			maximumWaitEnabled.Checked = e.MaximumWaitEnabled;
			// A stored value outside the ten choices, including 0, selects 5; the suffix is
			// singular only for 1, matching the item texts exactly.
			int waitChoice = new[] { 1, 2, 3, 5, 10, 15, 20, 30, 45, 60 }.Contains(e.MaximumWaitMinutes) ? e.MaximumWaitMinutes : 5;
			maximumWaitMinutes.SelectedItem = waitChoice + (waitChoice == 1 ? " minute" : " minutes");
			maximumWaitMinutes.Enabled = maximumWaitEnabled.Checked;
			// Numbers are clamped first because NumericUpDown rejects out-of-range values. An
			// unset start time (DateTime.MinValue) becomes now, and an unset reconnect time
			// becomes one hour after the start. An unknown action string matches no item, leaves
			// SelectedIndex at -1 and falls back to item 0, Play Audio.
			repeat.Value = Math.Max(0, Math.Min(1440, e.RepeatMinutes)); minute.Value = Math.Max(0, Math.Min(59, e.Minute)); second.Value = Math.Max(0, Math.Min(59, e.Second)); singleTime.Value = e.StartTime == DateTime.MinValue ? DateTime.Now : e.StartTime; reconnectTime.Value = e.ConnectionReconnectTime == DateTime.MinValue ? singleTime.Value.AddHours(1) : e.ConnectionReconnectTime; action.SelectedItem = string.IsNullOrWhiteSpace(e.Action) ? "Play Audio" : e.Action; if (action.SelectedIndex < 0) action.SelectedIndex = 0;
			// Parses the comma list leniently: "3, 7,x,25" gives {3, 7}, since unparsable tokens
			// become -1 and anything outside 0–23 is dropped.
			HashSet<int> checkedHours = new HashSet<int>((e.Hours ?? "").Split(new[] { ',' }).Select(x => int.TryParse(x.Trim(), out int v) ? v : -1).Where(x => x >= 0 && x < 24));
			for (int h = 0; h < 24; h++) hourChecks[h].Checked = checkedHours.Contains(h);
			for (int i = 0; i < days.Items.Count; i++) days.SetItemChecked(i, (e.Days ?? "").Split(new[] { ',' }).Any(x => x.Trim() == (string)days.Items[i]));
			// Central enable rule. Play Audio and Play Random File from Folder count as audio;
			// audio, Import Playlist and the two run actions use the path box; only folder mode
			// enables Folder. Ad, interrupt, crossfade and maximum-wait controls need audio, and
			// clear and shuffle need Import Playlist. Connection Transfer relabels the start time,
			// shows the reconnect time and disables repeat, minute, second and every hour box.
			Action refresh = () => { bool transfer = action.Text == "Connection Transfer"; bool folderMode = action.Text == "Play Random File from Folder"; bool audio = action.Text == "Play Audio" || folderMode; bool import = action.Text == "Import Playlist"; bool program = action.Text == "Run Program" || action.Text == "Run BAT File"; bool usesFile = audio || import || program; file.Enabled = browse.Enabled = usesFile; folder.Enabled = folderMode; interrupt.Enabled = audio; fadeFirst.Enabled = audio && interrupt.Checked; fadeSeconds.Enabled = fadeFirst.Enabled && fadeFirst.Checked; noCrossfade.Enabled = audio; clearFirst.Enabled = import; shuffle.Enabled = import; isAd.Enabled = audio; client.Enabled = audio && isAd.Checked; moreClientsPanel.Enabled = audio && isAd.Checked; maximumWaitEnabled.Enabled = audio; maximumWaitMinutes.Enabled = audio && maximumWaitEnabled.Checked; singleTimeLabel.Text = transfer ? "Disconnect time" : "Single start time"; reconnectLabel.Visible = transfer; reconnectTime.Visible = transfer; repeat.Enabled = !transfer; minute.Enabled = !transfer; second.Enabled = !transfer; foreach (CheckBox hour in hourChecks) hour.Enabled = !transfer; };
			action.SelectedIndexChanged += (a, b) => refresh();
			isAd.CheckedChanged += (a, b) => refresh();
			maximumWaitEnabled.CheckedChanged += (a, b) => refresh();
			// Run once so the initial state matches the loaded action even though no change event
			// has fired.
			refresh();
			// The file filter follows the action: programs, batch files, playlists, otherwise
			// audio files. The start folder comes from BrowseStartFolder, and the current file
			// name is preselected only when a start folder was found and the typed path names an
			// existing file. A chosen file's folder is remembered in LastBrowseFolder, and any
			// failure reading the path is swallowed.
			browse.Click += (a, b) => { bool playlist = action.Text == "Import Playlist", program = action.Text == "Run Program", batch = action.Text == "Run BAT File"; OpenFileDialog dialog = new OpenFileDialog { Filter = program ? "Programs|*.exe;*.com|All files|*.*" : batch ? "Batch files|*.bat;*.cmd|All files|*.*" : playlist ? "Playlist files|*.m3u;*.m3u8|All files|*.*" : "Audio files|*.mp3;*.wav;*.wma;*.aac;*.m4a;*.flac|All files|*.*", RestoreDirectory = true }; using (dialog) { string start = BrowseStartFolder(file.Text, LastBrowseFolder); if (start != null) dialog.InitialDirectory = start; try { if (start != null && File.Exists(file.Text.Trim().Trim('"')))dialog.FileName = Path.GetFileName(file.Text.Trim().Trim('"')); } catch { } if (dialog.ShowDialog(this) == DialogResult.OK) { file.Text = dialog.FileName; try { LastBrowseFolder = Path.GetDirectoryName(dialog.FileName); } catch { } } } };
			// Starts the picker at the typed path when it is an existing folder, otherwise at the
			// last browsed folder; a non-empty result fills the path box and becomes the new
			// LastBrowseFolder.
			folder.Click += (a,b)=>{string p=FolderPicker.Pick(this,"Select audio folder",Directory.Exists(file.Text)?file.Text:LastBrowseFolder);if(!string.IsNullOrEmpty(p)){file.Text=p;LastBrowseFolder=p;}};
			// Save carries no DialogResult, so a failed check returns with the dialog still open;
			// only a Save that passes every check sets OK and closes it.
			save.Click += delegate { bool folderMode = action.Text == "Play Random File from Folder"; bool audio = action.Text == "Play Audio" || folderMode; bool playlist = action.Text == "Import Playlist", program = action.Text == "Run Program" || action.Text == "Run BAT File", usesFile = audio || playlist || program; if (string.IsNullOrWhiteSpace(name.Text)) { MessageBox.Show("Enter a task name."); DialogResult = DialogResult.None; return; }
			// Verify the selected file or folder exists before saving
			// instead of discovering it at the scheduled start time.
			if (usesFile && (folderMode?!Directory.Exists(file.Text):!File.Exists(file.Text))) { MessageBox.Show("Choose an existing " + (folderMode?"audio folder":playlist?"playlist file":program?"program or BAT file":"audio file") + "."); DialogResult = DialogResult.None; return; }
			// For a transfer only the time of day is compared, so equal disconnect and reconnect
			// times are refused whatever dates the pickers hold.
			if (action.Text == "Connection Transfer" && singleTime.Value.TimeOfDay == reconnectTime.Value.TimeOfDay) { MessageBox.Show("Disconnect time and reconnect time must be different."); DialogResult = DialogResult.None; return; }
			// A client name is required only when the ad report applies, that is, for an audio
			// action with the ad box checked.
			if (audio && isAd.Checked && string.IsNullOrWhiteSpace(client.Text)) { MessageBox.Show("Enter a client name for the Ad Report."); DialogResult = DialogResult.None; return; }
			// Equal first and last days are allowed; the check applies only while run dates are
			// on.
			if (runDates.Checked && runUntil.Value.Date < runFrom.Value.Date) { MessageBox.Show("The campaign's last day must be on or after its first day."); DialogResult = DialogResult.None; return; }
			// Writes everything back in one pass. Fields tied to an action are cleared or forced
			// off when the action does not use them: FilePath becomes empty, interrupt, fade,
			// crossfade, import, ad and wait flags become false, and ad clients become empty.
			// Times keep only the time of day on today's date, and a blank group becomes General.
			// For Connection Transfer, Hours is empty, RepeatMinutes is 0, and Minute and Second
			// come from the start time. The wait text "10 minutes" parses to 10, and 0 is stored
			// when the wait is off.
			e.Name = name.Text.Trim(); e.Group = string.IsNullOrWhiteSpace(group.Text) ? "General" : group.Text.Trim(); e.Action = action.Text; e.FilePath = usesFile ? file.Text : ""; e.StartTime = DateTime.Today.Add(singleTime.Value.TimeOfDay); e.ConnectionReconnectTime = DateTime.Today.Add(reconnectTime.Value.TimeOfDay); e.Days = string.Join(",", days.CheckedItems.Cast<object>().Select(x => x.ToString()).ToArray()); e.Enabled = enabled.Checked; e.Interrupt = audio && interrupt.Checked; e.FadeBeforeInterrupt = e.Interrupt && fadeFirst.Checked; e.InterruptFadeSeconds = (int)fadeSeconds.Value; e.PlayWithoutCrossfade = audio && noCrossfade.Checked; e.OneShot = oneShot.Checked; e.IncludeInPrint = includePrint.Checked; e.HasRunDates = runDates.Checked; e.RunFrom = runFrom.Value.Date; e.RunUntil = runUntil.Value.Date; e.ClearPlaylistBeforeImport = playlist && clearFirst.Checked; e.ShuffleImportedPlaylist = playlist && shuffle.Checked; e.AddToAdReport = audio && isAd.Checked; e.ClientName = e.AddToAdReport ? client.Text.Trim() : ""; e.AdditionalClients = e.AddToAdReport ? new List<string>(moreClients) : new List<string>(); e.AdSpotSeconds = SelectedSpotSpacing(); e.MaximumWaitEnabled = audio && maximumWaitEnabled.Checked; e.MaximumWaitMinutes = e.MaximumWaitEnabled && int.TryParse((maximumWaitMinutes.Text ?? "").Split(' ')[0], out int waited) ? waited : 0; bool transfer = e.Action == "Connection Transfer"; e.RepeatMinutes = transfer ? 0 : (int)repeat.Value; e.Hours = transfer ? "" : string.Join(",", Enumerable.Range(0, 24).Where(h => hourChecks[h].Checked).Select(h => h.ToString()).ToArray()); e.Minute = transfer ? e.StartTime.Minute : (int)minute.Value; e.Second = transfer ? e.StartTime.Second : (int)second.Value; DialogResult = DialogResult.OK; };
		}

		/// <summary>Applies the host theme's colors to the whole dialog,
		/// remembers them so the add-client popup can wear the same look,
		/// and attaches the tooltips.</summary>
		public void ApplyBrabeRixLook(Color bg, Color panel, Color input, Color text, Color muted, Color accent)
		{
			themeBg = bg;
			themePanel = panel; themeInput = input; themeText = text; themeMuted = muted; themeAccent = accent;
			BackColor = bg; ForeColor = text;
			// Recolors every control that exists now; the add-client popup is built later and is
			// themed when it is created.
			ThemeTree(this);
			// Tips stay up for 15 seconds and appear after 400 ms.
			ToolTip tips = new ToolTip { AutoPopDelay = 15000, InitialDelay = 400 };
			tips.SetToolTip(file, "The MP3 or playlist to play, a folder (for Play Random File from Folder), or the program / BAT file to run.");
			tips.SetToolTip(browse, "Pick a file.");
			tips.SetToolTip(minute, "Minutes past each checked hour.");
			tips.SetToolTip(second, "Seconds past each checked hour.");
			// Each hour's tip shows its own two-digit hour, for example "Run at 07:MM:SS".
			foreach (CheckBox cb in hourChecks) if (cb != null) tips.SetToolTip(cb, "Run at " + cb.Text + ":MM:SS (minutes and seconds above). Leave every hour unchecked to use the single start time instead.");
			tips.SetToolTip(singleTime, "Used when no hour is checked: the event runs once a day at this time.");
			tips.SetToolTip(days, "The days this event runs.");
			tips.SetToolTip(action, "What the event does.");
			tips.SetToolTip(enabled, "Unchecked = the event is kept but never runs.");
			tips.SetToolTip(interrupt, "Checked: starts right away, cutting the current song. Unchecked: waits for the current song to end.");
			tips.SetToolTip(fadeFirst, "Checked: the playing song fades smoothly to silence over the seconds set, then this event starts (nothing is cut off abruptly).");
			tips.SetToolTip(noCrossfade, "Start this event's audio cleanly, without fading into it.");
			tips.SetToolTip(oneShot, "Run once, then switch itself off.");
			tips.SetToolTip(includePrint, "Show this event on the printed schedule (Schedule > Print). Clear it for commercials, sweepers and other items you do not want listed.");
			tips.SetToolTip(repeat, "0 = no repeat. Otherwise run again every this many minutes after the start time.");
			tips.SetToolTip(maximumWaitEnabled, "If the event is held up longer than this (waiting for a song to end), skip it instead of playing late.");
			tips.SetToolTip(isAd, "Log each play in the Ad Report for the client(s) below.");
			tips.SetToolTip(runDates, "Play this event only on these dates, for example while an advertiser's contract runs. After the last day it stops by itself; the Schedule footer warns 3 days before.");
			tips.SetToolTip(spotSpacing, "Time between the client spots inside this MP3.");
		}

		/// <summary>Walk the dialog (or a popup) and recolor every control,
		/// including the contents of each GroupBox.</summary>
		void ThemeTree(Control parent)
		{
			// Recurses through every child, so controls nested in GroupBoxes, tables and panels
			// are all reached.
			foreach (Control c in parent.Controls)
			{
				// Branches are tested in order and only the first match applies; the
				// CheckedListBox of days falls under the ListBox branch and gets input colors and
				// a flat border.
				GroupBox g = c as GroupBox;
				if (g != null) { g.BackColor = themePanel; g.ForeColor = themeText; }
				else if (c is TextBox) { c.BackColor = themeInput; c.ForeColor = themeText; ((TextBox)c).BorderStyle = BorderStyle.FixedSingle; }
				else if (c is ComboBox) { c.BackColor = themeInput; c.ForeColor = themeText; ((ComboBox)c).FlatStyle = FlatStyle.Flat; }
				else if (c is NumericUpDown) { c.BackColor = themeInput; c.ForeColor = themeText; }
				else if (c is ListBox) { c.BackColor = themeInput; c.ForeColor = themeText; ((ListBox)c).BorderStyle = BorderStyle.FixedSingle; }
				else if (c is DateTimePicker) { ((DateTimePicker)c).CalendarForeColor = themeText; }
				else if (c is Button)
				{
					Button b = (Button)c;
					b.FlatStyle = FlatStyle.Flat; b.FlatAppearance.BorderColor = themeMuted;
					// The OK button (Save, the accept button) is the primary action and gets the accent color.
					bool primary = b.DialogResult == DialogResult.OK || b == AcceptButton;
					b.BackColor = primary ? themeAccent : themeInput; b.ForeColor = primary ? ContrastOn(themeAccent) : themeText;
					// HashSet.Add returns false for a button already hooked, so themed buttons
					// never collect duplicate Paint handlers.
					if (disabledLabelButtons.Add(b)) b.Paint += (s, pe) =>
					{
						// WinForms draws a disabled Button's caption in a
						// fixed system color that ignores the theme, so
						// repaint the interior and the caption in the
						// theme's muted color.
						if (b.Enabled) return;
						// Fills inside the 1 px flat border so the border stays visible; Math.Max
						// keeps the fill size at least 1 on tiny buttons.
						using (SolidBrush fill = new SolidBrush(b.BackColor))
							pe.Graphics.FillRectangle(fill, 1, 1, Math.Max(1, b.Width - 2), Math.Max(1, b.Height - 2));
						TextRenderer.DrawText(pe.Graphics, b.Text, b.Font, b.ClientRectangle, themeMuted,
							TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
					};
				}
				else if (c is CheckBox) { c.ForeColor = themeText; c.BackColor = Color.Transparent; }
				else if (c is Label)
				{
					// Labels take the theme text color, except the muted
					// explanation lines, which stay visibly secondary.
					Label lb = (Label)c;
					// Muted detection goes by the label's current color, so only labels created
					// DimGray or GrayText, like the ad note, take the muted color.
					lb.ForeColor = (lb.ForeColor == Color.DimGray || lb.ForeColor == SystemColors.GrayText) ? themeMuted : themeText;
					lb.BackColor = Color.Transparent;
				}
				else if (c is TableLayoutPanel) c.BackColor = Color.Transparent;
				else if (c is FlowLayoutPanel) c.BackColor = Color.Transparent;
				else if (c is Panel) c.BackColor = Color.Transparent;

				// Recursion happens after the control's own colors are set.
				if (c.HasChildren) ThemeTree(c);
			}
		}

		/// <summary>Hosts content in a panel that keeps the content's
		/// width equal to the panel's client width and its height equal
		/// to its preferred height at that width.</summary>
		static Panel FitHost(Control content)
		{
			// AutoScroll is off: the host never scrolls, it only resizes its content.
			Panel host = new Panel { Dock = DockStyle.Fill, AutoScroll = false, Margin = new Padding(0) };
			// Docking and AutoSize are switched off so the fit lambda alone decides the content's
			// size.
			content.Dock = DockStyle.None;
			content.Location = new Point(0, 0);
			content.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			TableLayoutPanel table = content as TableLayoutPanel;
			if (table != null) table.AutoSize = false;
			host.Controls.Add(content);
			// Re-entrancy guard: setting Width/Height during a layout
			// raises Resize/Layout again.
			bool fitting = false;
			// The lambda captures the fitting flag, so each host has its own guard.
			Action fit = () => { if (fitting) return; fitting = true; try
			{
				// Width follows the host's client width with a 50 px floor; height is the
				// content's preferred height at that width, so a wrapping note adds height.
				int desired = Math.Max(50, host.ClientSize.Width);
				int wanted = content.GetPreferredSize(new Size(desired, 0)).Height;
				if (content.Width != desired) content.Width = desired;
				if (content.Height != wanted) content.Height = wanted;
			}
			finally { fitting = false; } };
			// Resize refits when the host changes size, and Layout refits when layout inside the
			// host runs.
			host.Resize += (a, b) => fit();
			host.Layout += (a, b) => fit();
			return host;
		}

		/// <summary>Runs on Shown: sizes the options row to its content,
		/// then grows the dialog (within the screen's working area) by
		/// whatever the Ad Report content still needs.</summary>
		void FitWithoutScrolling(TableLayoutPanel rightColumn, GroupBox optionsGroup, Panel optionsHost, Control optionsContent, Panel adHost, Control adContent, Label adNote)
		{
			// Any exception leaves the layout as it is.
			try
			{
				// Let the Ad Report note wrap within the host's width.
				adNote.MaximumSize = new Size(Math.Max(150, adHost.ClientSize.Width - 150), 0);
				// Size the options row to the option table plus the
				// GroupBox frame and caption.
				int optionsWantedH = optionsContent.GetPreferredSize(new Size(optionsHost.ClientSize.Width, 0)).Height;
				// The frame is measured as the group's outer height minus the host's client
				// height, so it includes the caption; for example, 300 px of content plus a 30 px
				// frame gives a 332 px row after the 2 px margin.
				int optionHeaderAndFrame = optionsGroup.Height - optionsHost.ClientSize.Height;
				rightColumn.RowStyles[0].Height = optionsWantedH + optionHeaderAndFrame + 2;
				// Applies the new row height now, so the Ad Report host's client height read below
				// reflects the space left over.
				rightColumn.PerformLayout();
				int adWantedH = adContent.GetPreferredSize(new Size(adHost.ClientSize.Width, 0)).Height;
				// Missing height plus 4 px of slack; for example, 200 px wanted in a 180 px host
				// gives 24. Zero or less means everything fits and the dialog keeps its size.
				int extra = adWantedH - adHost.ClientSize.Height + 4;
				if (extra <= 0) return;
				Rectangle workingArea = Screen.FromControl(this).WorkingArea;
				// Grow by the missing height, but never beyond the working
				// area, and keep the window on screen.
				int fit = Math.Min(workingArea.Height, Height + extra);
				// The minimum height grows by the same amount, capped at the working-area height,
				// so the dialog cannot be shrunk below what the content needs.
				MinimumSize = new Size(MinimumSize.Width, Math.Min(workingArea.Height, MinimumSize.Height + extra));
				Height = fit;
				// If growing pushed the bottom off the working area, the window moves up, but
				// never above the area's top.
				if (Bottom > workingArea.Bottom) Top = Math.Max(workingArea.Top, workingArea.Bottom - Height);
			}
			catch { }
		}

		// The Browse dialog starts in the folder of whatever file is
		// already picked, falling back to the last folder browsed in this
		// session.
		public static string BrowseStartFolder(string currentPath, string lastFolder)
		{
			// Any exception from an invalid path is caught and falls through to lastFolder.
			try
			{
				// Surrounding spaces and quotes are removed, so a path pasted in quotes still
				// works.
				string typed = (currentPath ?? "").Trim().Trim('"');
				if (typed.Length > 0)
				{
					// A typed folder is used as it is; otherwise the folder of a typed file is
					// used, for example D:\Spots\jingle.mp3 gives D:\Spots when that folder
					// exists.
					if (Directory.Exists(typed)) return typed;
					string fromFile = Path.GetDirectoryName(typed);
					if (!string.IsNullOrEmpty(fromFile) && Directory.Exists(fromFile)) return fromFile;
				}
			}
			catch { }
			// null tells the caller to leave the dialog's initial directory unset.
			if (string.IsNullOrWhiteSpace(lastFolder) || !Directory.Exists(lastFolder)) return null;
			return lastFolder;
		}

		/// <summary>Readable text on an accent-colored button (luminance
		/// split): dark accents get white text, light ones black.</summary>
		static Color ContrastOn(Color c)
		{
			// Integer weighted luma from 0 to 255 with 0.299/0.587/0.114 weights. Example: (0,
			// 120, 215) gives (0 + 70440 + 24510) / 1000 = 94, so white text; (255, 200, 0) gives
			// 193, so black.
			int luma = (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
			return luma > 150 ? Color.Black : Color.White;
		}

		/// <summary>
		/// Builds the extra-client list with a 2×2 block of add, remove, up and down buttons beside
		/// it and the spot-spacing row spanning both columns below; every button edits moreClients
		/// and then redraws through RefreshMoreClientsList.
		/// </summary>
		Panel BuildMoreClientsPanel()
		{
			TableLayoutPanel grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, AutoSize = true, Margin = new Padding(3, 3, 3, 3) };
			grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			moreClientsList.Dock = DockStyle.Fill; moreClientsList.Height = 60; moreClientsList.IntegralHeight = false;
			moreClientsList.Font = new Font("Segoe UI", 9.0f);
			grid.Controls.Add(moreClientsList, 0, 0);
			TableLayoutPanel buttons = new TableLayoutPanel { ColumnCount = 2, RowCount = 2, AutoSize = true, Margin = new Padding(4, 0, 0, 0) };
			Button add = new Button { Text = "+ ADD CLIENT", Width = 96, Height = 26, Margin = new Padding(2) };
			Button remove = new Button { Text = "REMOVE", Width = 80, Height = 26, Margin = new Padding(2) };
			Button up = new Button { Text = "▲", Width = 96, Height = 26, Margin = new Padding(2) };
			Button down = new Button { Text = "▼", Width = 80, Height = 26, Margin = new Padding(2) };
			buttons.Controls.Add(add, 0, 0); buttons.Controls.Add(remove, 1, 0); buttons.Controls.Add(up, 0, 1); buttons.Controls.Add(down, 1, 1);
			grid.Controls.Add(buttons, 1, 0);
			FlowLayoutPanel spacingRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
			spacingRow.Controls.Add(new Label { Text = "Time between spots", AutoSize = true, Padding = new Padding(0, 6, 4, 0) });
			// Choices come from AdSpotPlan.SpacingChoices and default to 30 seconds; changing the
			// spacing redraws the list because each row's offset depends on it.
			spotSpacing.DropDownStyle = ComboBoxStyle.DropDownList; spotSpacing.Width = 110; foreach (int spacingChoice in AdSpotPlan.SpacingChoices) spotSpacing.Items.Add(spacingChoice + " seconds"); spotSpacing.SelectedItem = 30 + " seconds"; spotSpacing.SelectedIndexChanged += (a, b) => RefreshMoreClientsList();
			spacingRow.Controls.Add(spotSpacing);
			grid.Controls.Add(spacingRow, 0, 1);
			grid.SetColumnSpan(spacingRow, 2);
			// Blank or cancelled input adds nothing; a new client goes to the end and is selected.
			add.Click += (a, b) => { string value = AskClientName(); if (string.IsNullOrWhiteSpace(value)) return; moreClients.Add(value.Trim()); RefreshMoreClientsList(); moreClientsList.SelectedIndex = moreClientsList.Items.Count - 1; };
			// After a removal the selection stays at the same position, or moves to the new last
			// item when the last one was removed.
			remove.Click += (a, b) => { int i = moreClientsList.SelectedIndex; if (i < 0 || i >= moreClients.Count) return; moreClients.RemoveAt(i); RefreshMoreClientsList(); if (moreClients.Count > 0) moreClientsList.SelectedIndex = Math.Min(i, moreClients.Count - 1); };
			up.Click += (a, b) => MoveMoreClient(-1); down.Click += (a, b) => MoveMoreClient(1);
			Panel wrap = new Panel { Dock = DockStyle.Fill, Height = 118, Margin = new Padding(0) };
			grid.Dock = DockStyle.Fill;
			wrap.Controls.Add(grid);
			return wrap;
		}

		/// <summary>
		/// Reads the leading number from the item text, so "45 seconds" gives 45, which then goes
		/// through AdSpotPlan.NormalizeSpacing; with no selection or no number the result is 30.
		/// </summary>
		int SelectedSpotSpacing()
		{
			string text = spotSpacing.SelectedItem as string ?? "";
			int parsed;
			return int.TryParse(text.Split(' ')[0], out parsed) ? AdSpotPlan.NormalizeSpacing(parsed) : 30;
		}

		/// <summary>
		/// direction -1 moves the selected client up and +1 moves it down; with nothing selected,
		/// or when moving the first item up or the last item down, nothing happens. The selection
		/// follows the moved item.
		/// </summary>
		void MoveMoreClient(int direction)
		{
			int from = moreClientsList.SelectedIndex, to = from + direction;
			if (from < 0 || to < 0 || to >= moreClients.Count) return;
			string moved = moreClients[from]; moreClients.RemoveAt(from); moreClients.Insert(to, moved); RefreshMoreClientsList(); moreClientsList.SelectedIndex = to;
		}

		/// <summary>
		/// Spot numbers start at 2 because spot 1 is the main client; with 30-second spacing the
		/// first added client shows AdSpotPlan.OffsetText(30) and the second OffsetText(60).
		/// BeginUpdate and EndUpdate suppress repainting while the items are rebuilt.
		/// </summary>
		void RefreshMoreClientsList()
		{
			int spacing = SelectedSpotSpacing();
			moreClientsList.BeginUpdate(); moreClientsList.Items.Clear();
			for (int i = 0; i < moreClients.Count; i++) moreClientsList.Items.Add("Spot " + (i + 2) + " · " + AdSpotPlan.OffsetText((i + 1) * spacing) + " · " + moreClients[i]);
			moreClientsList.EndUpdate();
		}

		/// <summary>
		/// Shows a modal popup for one client name and returns the typed text on ADD, or null on
		/// cancel; the caller trims it and ignores blanks.
		/// </summary>
		string AskClientName()
		{
			using (Form popup = new Form { Text = "Add client", StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(420, 140), Font = this.Font })
			{
				// The prompt previews where the new client will sit: with two clients already
				// added it is spot 4, three spacings into the MP3.
				Label label = new Label { Left = 12, Top = 12, Width = 396, Height = 36, Text = "Client for spot " + (moreClients.Count + 2) + " (" + AdSpotPlan.OffsetText((moreClients.Count + 1) * SelectedSpotSpacing()) + " into the MP3). Pick a saved client or type a new name:" };
				ComboBox input = new ComboBox { Left = 12, Top = 54, Width = 396, DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems };
				// Suggestions merge saved clients, clients already added and the current spot-1
				// name, trimmed, with blanks dropped and duplicates removed ignoring case, so the
				// first spelling wins.
				foreach (string existing in knownClients.Concat(moreClients).Concat(new[] { client.Text }).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase)) input.Items.Add(existing);
				Button ok = new Button { Text = "ADD", Left = 232, Top = 96, Width = 85, Height = 30, DialogResult = DialogResult.OK }, cancel = new Button { Text = "Cancel", Left = 323, Top = 96, Width = 85, Height = 30, DialogResult = DialogResult.Cancel };
				popup.Controls.AddRange(new Control[] { label, input, ok, cancel }); popup.AcceptButton = ok; popup.CancelButton = cancel;
				// The theme is applied only after ApplyBrabeRixLook has run; before that themeBg
				// is still Empty.
				if (themeBg != Color.Empty) { popup.BackColor = themeBg; popup.ForeColor = themeText; ThemeTree(popup); }
				// input.Text is read before the using block disposes the popup.
				return popup.ShowDialog(this) == DialogResult.OK ? input.Text : null;
			}
		}

		/// <summary>
		/// Raises RowCount until the row exists and appends one 36 px row style per call; styles
		/// are appended rather than placed at the row's index, and the option and ad tables clear
		/// and rebuild theirs later. It then puts a right-aligned label in column 0 and the
		/// control, docked to fill, in column 1.
		/// </summary>
		static void AddRow(TableLayoutPanel t, int row, string label, Control control) { while (t.RowCount <= row) t.RowCount++; t.RowStyles.Add(new RowStyle(SizeType.Absolute, 36)); t.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 8, 0) }, 0, row); control.Dock = DockStyle.Fill; t.Controls.Add(control, 1, row); }
	}
}
