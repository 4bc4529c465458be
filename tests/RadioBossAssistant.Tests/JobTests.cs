/*
 * Drives whole user jobs through the program's real classes: SdlFile loading and saving,
 * MainForm's grids and alerts, EventForm, WizardForm, SuggestionForm, Auditor, the self-test entry
 * point and MainForm's settings.ini. Util reaches private fields, properties and handlers by name
 * through reflection, so renaming one of them fails these tests at run time rather than at compile
 * time. Events come either from .sdl text written into fresh folders under Util's temp root or
 * from Util.Ev specs, where {ok} and {dir} name a file and folder that exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RadioBossAssistant.Tests {
// One test a job, through the program's own classes.
public class JobTests {
 /// <summary>
 /// Reading Util.Root runs Util's static constructor first, so HOME, XDG_CONFIG_HOME and the
 /// OkFile/OkDir fixtures are in place before any form reads settings.ini.
 /// </summary>
 public JobTests() { _ = Util.Root; }

 /// <summary>
 /// A comment line and a key before the first header, then an hours-mode event and a single-time
 /// event. Days index 0 is Sunday, so 0111110 is Monday to Friday; the 1 at index 8 of Hours with
 /// Minutes 05 and Seconds 30 gives 08:05:30.
 /// </summary>
 const string Sample = "; written by hand\nStray=ignored\n[event0]\nEnabledEvent=1\nTaskName=NEWS\nFileName=C:\\News\\top.mp3\nDays=0111110\nTimeType=1\n" +
  "Hours=000000001000000000000000\nMinutes=05\nSeconds=30\n\n[event7]\nEnabledEvent=1\nTaskName=ID\nFileName=Connect\nTimeType=0\nDateTime=2024-01-01 23:15:00\n";

 [Fact] public void Load_reads_sections_keys_in_order_and_times() {
  var evs = SdlFile.Load(Util.Write(Util.Dir(), "a.sdl", Sample));
  Assert.Equal(new[] { "event0", "event7" }, evs.Select(e => e.Section));
  // Order holds the keys in the order they were first read from the file.
  Assert.Equal(new[] { "EnabledEvent", "TaskName", "FileName", "Days", "TimeType", "Hours", "Minutes", "Seconds" }, evs[0].Order);
  Assert.Equal(@"C:\News\top.mp3", evs[0].Get("FileName"));
  Assert.Equal("Mo Tu We Th Fr", evs[0].DaysText);
  Assert.Equal(new[] { new TimeSpan(8, 5, 30) }, evs[0].Times());
  Assert.Equal(new[] { new TimeSpan(23, 15, 0) }, evs[1].Times());
  // Keys that appear before any section header belong to no event and are dropped.
  Assert.DoesNotContain(evs, e => e.Values.ContainsKey("Stray"));
 }

 [Fact] public void Save_renumbers_sections_keeps_key_order_and_round_trips() {
  var dir = Util.Dir();
  var evs = SdlFile.Load(Util.Write(dir, "a.sdl", Sample));
  // The new name holds '=' and a non-ASCII letter, and Extra is a key the file did not have, so
  // the round trip checks splitting on the first '=', the encoding and appending a new key.
  evs[1].Set("TaskName", "Café ID=1"); evs[1].Set("Extra", "x");
  var outPath = Path.Combine(dir, "b.sdl");
  SdlFile.Save(outPath, evs);
  var lines = File.ReadAllLines(outPath);
  // Sections are written as event0, event1… by position, so the loaded event7 comes back as
  // event1.
  Assert.Equal(new[] { "[event0]", "[event1]" }, lines.Where(l => l.StartsWith("[")));
  // The saved file starts with the UTF-8 byte order mark.
  Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(outPath).Take(3));
  var back = SdlFile.Load(outPath);
  Assert.Equal(2, back.Count);
  for (int i = 0; i < 2; i++) {
   Assert.Equal(evs[i].Order, back[i].Order);
   // Each key is compared in the order of the event that was saved.
   Assert.Equal(Util.Vals(evs[i], evs[i].Order.ToArray()), Util.Vals(back[i], evs[i].Order.ToArray()));
  }
  Assert.Equal("Café ID=1", back[1].Name);
 }

 [Fact] public void Grid_lists_events_and_follows_duplicate_delete_and_clear() {
  // An enabled Monday 08:00 hours event whose source exists, and a disabled single-time event that
  // is also set for Monday.
  var path = Util.Write(Util.Dir(), "s.sdl", "[event0]\nEnabledEvent=1\nTaskName=NEWS\nFileName=" + Util.OkFile +
   "\nDays=0100000\nTimeType=1\nHours=000000001000000000000000\nMinutes=00\nSeconds=0\n[event1]\nEnabledEvent=0\nTaskName=ID\nFileName=Connect\nDays=0100000\nTimeType=0\nDateTime=2024-01-01 09:00:00\n");
  using (var f = new MainForm(path)) {
   f.Show();
   var grid = Util.Field<DataGridView>(f, "grid"); var alerts = Util.Field<DataGridView>(f, "alerts"); var events = Util.Field<List<SdlEvent>>(f, "events");
   Assert.Equal(path, Util.Field<string>(f, "currentPath"));
   Assert.Equal(2, grid.Rows.Count);
   // Cells run enabled, name, a third cell that is empty here, days, times and source.
   Assert.Equal(new object[] { "Yes", "NEWS", "", "Mo", events[0].TimesText, Util.OkFile }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
   Assert.Equal("No", grid.Rows[1].Cells[0].Value);
   // With one event disabled and the other pointing at a file that exists, the audit's first row
   // is OK.
   Assert.Equal("OK", alerts.Rows[0].Cells[0].Value);
   // Duplicate as the handler builds it once the dialog says OK: clone, " COPY", new ID.
   grid.ClearSelection(); grid.Rows[0].Selected = true;
   // SelectedIndex is a private property that gives the event index behind the selected row.
   int sel = (int)typeof(MainForm).GetProperty("SelectedIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
   var copy = events[sel].Clone(); copy.Set("TaskName", copy.Name + " COPY"); copy.Set("ID", SdlEvent.MakeId());
   // RefreshAll rebuilds the grid and the alert list from the events list, so changes made
   // straight to the list show only after it runs.
   events.Add(copy); Util.Call(f, "RefreshAll");
   Assert.Equal("NEWS COPY", grid.Rows[2].Cells[1].Value);
   Assert.NotEqual(events[0].Get("ID"), events[2].Get("ID"));
   // The copy keeps the original's source and 08:00 Monday slot, so the audit reports a
   // duplicate-source error and the indicator label switches to its alert text.
   Assert.Contains(alerts.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[0].Value == "ERROR" && ((string)r.Cells[2].Value).StartsWith("Duplicate source"));
   Assert.Equal("● Alerts found", Util.Field<Label>(f, "validationIndicator").Text);
   // After a column sort the selected row still names its own event.
   grid.Sort(grid.Columns[1], System.ComponentModel.ListSortDirection.Ascending); grid.ClearSelection(); grid.Rows[0].Selected = true;
   // Ascending by name puts "ID" before "NEWS" and "NEWS COPY", so row 0 now shows events[1].
   Assert.Equal("ID", grid.Rows[0].Cells[1].Value);
   // SelectedIndex resolves the row to its event rather than returning the row's position: the ID
   // event is still events[1].
   Assert.Equal(1, (int)typeof(MainForm).GetProperty("SelectedIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
   events.Clear(); Util.Call(f, "RefreshAll");
   Util.Handler(f, "ClearDisplay"); // empty schedule: cleared without asking
   Assert.Empty(grid.Rows.Cast<DataGridViewRow>());
   // Clearing also forgets the file path, so a later save cannot overwrite the old file by
   // mistake.
   Assert.Null(Util.Field<string>(f, "currentPath"));
   Assert.Equal("New blank schedule", Util.Field<ToolStripStatusLabel>(f, "status").Text);
  }
 }

 /// <summary>
 /// Sets every option the event dialog shows. MaxTimeWaitSec=150 should load as 2 min 30 s, and
 /// DelTaskUseDate=1 together with DelTask=1 as the third expiration choice.
 /// </summary>
 const string Full = @"NEWS;C:\News\top.mp3;08:05:30;GroupName=Info;Immediately=1;Enqueue=1;ClearPlaylist=1;Above=1;UseFillers=1;FillersSource=C:\Sweep;" +
  "MuteLev=35;DelTaskUseDate=1;DelTask=1;DelTaskTime=2030-05-06 00:00:00;IsDurationLimit=1;DurationLimit=900;Repeat=1;RepeatPeriod=15;RepeatLimit=1;" +
  "RepeatCount=4;MaxTimeWaitOn=1;MaxTimeWaitSec=150;WaitAction=1;DoNotMarkAsScheduled=1;StartEarlier=1;Shuffle=1;PausePlaylist=1;OverrideRelay=1";

 [Fact] public void EventForm_loads_every_field_and_Save_writes_them_back() {
  // The clone keeps the loaded values for comparison after an unchanged Save.
  var ev = Util.Ev(Full); var before = ev.Clone();
  using (var f = new EventForm(ev)) {
   Assert.Equal(@"C:\News\top.mp3", Util.Field<TextBox>(f, "source").Text);
   Assert.Equal("Info", Util.Field<TextBox>(f, "group").Text);
   Assert.Equal(new[] { 8 }, Util.Field<CheckedListBox>(f, "hours").CheckedIndices.Cast<int>());
   Assert.Equal("05", Util.Field<TextBox>(f, "minute").Text);
   // The stored 150 seconds is split into whole minutes and the seconds left over.
   Assert.Equal(2, Util.Field<NumericUpDown>(f, "waitMinutes").Value); Assert.Equal(30, Util.Field<NumericUpDown>(f, "waitSeconds").Value);
   Assert.Equal(2, Util.Field<ComboBox>(f, "expirationMode").SelectedIndex);
   // UseFillers=1 turns on the sweeper folder box.
   Assert.True(Util.Field<TextBox>(f, "fillers").Enabled);
   Util.Handler(f, "Save"); // unchanged: every value comes back as it was
   Assert.Equal(Util.Vals(before, before.Order.ToArray()), Util.Vals(ev, before.Order.ToArray()));
   Util.Field<TextBox>(f, "name").Text = "  LOCAL NEWS ";
   // Day index 5 is Friday, added to Util.Ev's Monday.
   Util.Field<CheckBox[]>(f, "days")[5].Checked = true;
   Util.Field<CheckedListBox>(f, "hours").SetItemChecked(20, true);
   Util.Field<TextBox>(f, "minute").Text = "7";
   Util.Field<NumericUpDown>(f, "waitSeconds").Value = 45;
   Util.Field<ComboBox>(f, "expirationMode").SelectedIndex = 1;
   Util.Field<CheckBox>(f, "enabled").Checked = false;
   Util.Handler(f, "Save");
   Assert.Equal(DialogResult.OK, f.DialogResult);
  }
  // The name is trimmed; Friday and hour 20 are added to the masks; "7" is padded to "07"; 2 min
  // 45 s is written as 165; expiration choice 1 writes DelTaskUseDate 1 and DelTask 0; Seconds
  // keeps its loaded "30".
  Assert.Equal(new[] { "LOCAL NEWS", "0100010", "000000001000000000001000", "07", "30", "165", "1", "0", "0" },
   Util.Vals(ev, new[] { "TaskName", "Days", "Hours", "Minutes", "Seconds", "MaxTimeWaitSec", "DelTaskUseDate", "DelTask", "EnabledEvent" }));
 }

 [Theory]
 [InlineData("connect", "Connect", "CONNECT", "0")]
 [InlineData("disconnect", "Disconnect", "DISCONNECT", "1")]
 public void Wizard_choice_fills_the_event(string choice, string file, string task, string immediately) {
  var ev = SdlEvent.NewDefault();
  using (var w = new WizardForm(ev)) {
   // The InlineData choice is also the name of the radio button field.
   Util.Field<RadioButton>(w, choice).Checked = true;
   Util.Handler(w, "Next");
   Assert.Equal(DialogResult.OK, w.DialogResult);
  }
  Assert.Equal(new[] { file, task, immediately }, Util.Vals(ev, new[] { "FileName", "TaskName", "Immediately" }));
 }

 [Theory]
 [InlineData("ERROR", "No filename or command.", "A;;08:00")]
 [InlineData("ERROR", @"Missing path: C:\nope\x.mp3", @"A;C:\nope\x.mp3;08:00")]
 [InlineData("ERROR", "Not a recognized command or file path: song.mp3", "A;song.mp3;08:00")]
 [InlineData("ERROR", "Hours mode selected but no hours are checked.", "A;Connect;08:00;Hours=")]
 [InlineData("WARNING", "Single start time is midnight.", "A;Connect;08:00;TimeType=0;DateTime=2024-01-01 00:00:00")]
 [InlineData("WARNING", @"Sweeper folder does not exist: C:\none", @"A;Connect;08:00;UseFillers=1;FillersSource=C:\none")]
 [InlineData("ERROR", "Duplicate source at the same launch time: Monday", "A;{ok};08:00", "B;{ok};08:00")]
 [InlineData("ERROR", "Competing immediate/command launch: Monday", "A;{ok};08:00", "B;Connect;08:00")]
 [InlineData("WARNING", "Monday: only 1.5 minute(s) apart", "A;{ok};08:00", "B;{dir};08:01:30;Above=1")]
 [InlineData("OK", "No structural problems detected.", "A;{ok};08:00", "B;{dir};08:01:30", "C;Connect;09:00", "D;Disconnect;09:00;EnabledEvent=0")]
 public void Validate_reports_each_finding(string severity, string message, params string[] specs) {
  // Util.Ev places every spec on Monday in hours mode, so specs sharing a time share a slot.
  var found = Auditor.Analyze(specs.Select(Util.Ev).ToList());
  Assert.Contains(found, a => a.Severity == severity && a.Message.StartsWith(message));
  // Every finding must have this severity and message prefix, so each case may produce no other
  // finding.
  Assert.All(found, a => Assert.Equal(severity + message, a.Severity + a.Message.Substring(0, message.Length)));
 }

 [Fact] public void Suggest_button_and_SuggestionForm_pick_the_nearest_clear_slot() {
  using (var main = new MainForm(null))
   Assert.Contains(Util.Field<Label>(main, "validationIndicator").Parent.Controls.OfType<Button>(), b => b.Text == "Suggest");
  // Only evs[0] is moved. OtherDay runs on Tuesday and Off is disabled, so neither blocks Monday
  // slots; Near at 10:10 is the only neighbour.
  var evs = new[] { "T;{ok};10:00", "Near;{ok};10:10", "OtherDay;{ok};10:40;Days=0010000", "Off;{ok};09:55;EnabledEvent=0" }.Select(Util.Ev).ToList();
  using (var f = new SuggestionForm(evs, 0)) {
   var list = Util.Field<ListBox>(f, "list");
   // 10:10 blocks slots from 9:30 to 10:20 (30 min + 10 min buffer); 9:25 and 10:35 tie, the earlier wins.
   Assert.Equal(new[] { "10:25", "10:30", "09:25", "10:35" }, list.Items.Cast<object>().Take(4).Select(c => Util.Pub<TimeSpan>(c, "Time").ToString(@"hh\:mm")));
   // 10:25 is 15 minutes after Near's 10:10 launch.
   Assert.EndsWith("nearest launch 15 min away", list.Items[0].ToString());
   list.SelectedIndex = 0;
   Util.Handler(f, "Apply");
   Assert.Equal(DialogResult.OK, f.DialogResult);
  }
  // Applying 10:25 writes an hours mask with only hour 10 set, minute 25, second 0 and switches
  // the event to hours mode.
  Assert.Equal(new[] { "000000000010000000000000", "25", "0", "1" }, Util.Vals(evs[0], new[] { "Hours", "Minutes", "Seconds", "TimeType" }));
 }

 [Theory]
 [InlineData(Sample, "event0 event1", "ERROR\tNEWS\tMissing path: C:\\News\\top.mp3")]
 [InlineData("no sections here\n", "", "OK\tSchedule\tNo structural problems detected.")]
 public void Selftest_writes_the_saved_file_and_the_audit(string input, string sections, string audit) {
  var dir = Util.Dir(); var inPath = Util.Write(dir, "in.sdl", input); var outPath = Path.Combine(dir, "out.sdl");
  // Invokes the program's entry point with --selftest, the input path and the output path; the
  // audit is written beside the output as out.sdl.audit.txt.
  typeof(SdlFile).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--selftest", inPath, outPath } });
  Assert.Equal(sections, string.Join(" ", SdlFile.Load(outPath).Select(e => e.Section)));
  // Audit lines are severity, event name and message separated by tabs.
  Assert.Equal(new[] { audit }, File.ReadAllLines(outPath + ".audit.txt"));
 }

 [Fact] public void Import_folder_is_kept_in_settings_ini_and_read_at_start() {
  var dir = Util.Dir();
  Directory.CreateDirectory(Path.GetDirectoryName(Util.Settings));
  // An unknown key and a line without '=' are mixed in, and the import value holds '=' to show it
  // is split on the first one only.
  File.WriteAllLines(Util.Settings, new[] { "junk line", "Other=1", "LastImportDir=/a=b", "LastExportDir=/exp" });
  using (var f = new MainForm(null)) Assert.Equal("/a=b", Util.Field<string>(f, "lastImportDir"));
  // Opening a file records that file's folder as the import folder.
  using (var f = new MainForm(Util.Write(dir, "x.sdl", Sample))) { }
  // The file is rewritten with only the two folder keys, dropping the junk line and Other.
  Assert.Equal(new[] { "LastImportDir=" + dir, "LastExportDir=/exp" }, File.ReadAllLines(Util.Settings));
  using (var f = new MainForm(null)) {
   Assert.Equal(dir, Util.Field<string>(f, "lastImportDir"));
   Assert.Equal("/exp", Util.Field<string>(f, "lastExportDir"));
  }
 }
}
}
