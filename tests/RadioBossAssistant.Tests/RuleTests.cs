/*
 * Pins the single rules the job tests depend on, mostly as theories with one edge case per row.
 * SDL parsing and the SdlEvent helpers are tested alone; Auditor findings are counted or matched
 * by message prefix; EventForm and SuggestionForm are built without being shown and driven by
 * setting controls and calling their Save, FindEmbeddedSuggestions and Rebuild members by
 * reflection through Util. The last test points XDG_CONFIG_HOME at a file and restores Util's
 * folder in a finally block, since later tests rely on that variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TestSupport;
using Xunit;

namespace RadioBossAssistant.Tests {
// The rules and error paths the jobs rest on: SDL reading, times and days, the audit's path and timing rules,
// the event dialog's load/save mapping and open-time finder, the suggestion scan, dropped files, settings.ini.
public class RuleTests {
 /// <summary>
 /// Touching Util.Root runs Util's static setup before any form reads settings.ini.
 /// </summary>
 public RuleTests() { _ = Util.Root; }

 [Fact] public void Load_skips_text_before_a_header_drops_lines_without_equals_and_keeps_first_place_last_value() {
  // "A=0" comes before any header, "no equals here" has no '=', TaskName appears twice, and
  // "[eventless" never closes its bracket.
  var evs = SdlFile.Load(Util.Write(Util.Dir(), "r.sdl", "A=0\n[EVENT3]\nTaskName=X\nno equals here\nFileName=run \"a=b.bat\"  \nTaskName=Y\n[eventless\n"));
  // The header keeps its own case, and the unclosed bracket starts no new event.
  Assert.Equal("EVENT3", Assert.Single(evs).Section);
  Assert.Equal(new[] { "TaskName", "FileName" }, evs[0].Order);
  // The value is split on the first '=' only and trailing spaces are trimmed; the repeated
  // TaskName keeps its first place but takes its last value.
  Assert.Equal(new[] { "Y", "run \"a=b.bat\"" }, Util.Vals(evs[0], "TaskName", "FileName"));
 }

 [Fact] public void Set_keeps_a_key_in_place_Clone_is_independent_and_ids_are_twenty_letters() {
  var e = SdlEvent.NewDefault(); var order = e.Order.ToArray();
  // Setting null is stored as an empty string; the clone gets a changed value and a new key.
  e.Set("TaskName", null); var c = e.Clone(); c.Set("TaskName", "OTHER"); c.Set("New", "1");
  // The original keeps its order and its empty name, so Clone copied both the values and the
  // order.
  Assert.Equal(order, e.Order); Assert.Equal("", e.Get("TaskName"));
  Assert.Equal(order.Concat(new[] { "New" }), c.Order);
  string a = SdlEvent.MakeId(), b = SdlEvent.MakeId();
  Assert.Matches("^[A-Z]{20}$", a); Assert.NotEqual(a, b);
 }

 [Theory]
 [InlineData("1", "000000001000000000001000", "05", "7", "", "08:05:07 20:05:07")]
 [InlineData("1", "000000001000000000000000", "75", "x", "", "08:59:00")] // clamped; unparsable seconds are 0
 [InlineData("1", "00000000100000000000000", "05", "0", "2024-01-01 06:30:00", "06:30:00")] // short mask: the single time
 [InlineData("0", "000000001000000000000000", "05", "0", "2024-01-01 06:30:00", "06:30:00")]
 [InlineData("0", "", "", "", "not a date", "")]
 public void Times_follow_the_hour_mask_or_the_single_time(string type, string hours, string min, string sec, string dt, string expected) {
  // TimeType 1 reads the Hours mask with Minutes and Seconds; TimeType 0 reads the time of day
  // from DateTime.
  var e = new SdlEvent(); e.Set("TimeType", type); e.Set("Hours", hours); e.Set("Minutes", min); e.Set("Seconds", sec); e.Set("DateTime", dt);
  Assert.Equal(expected, string.Join(" ", e.Times().Select(t => t.ToString())));
  // An event with no time shows "NO TIME" in the times column.
  if (expected == "") Assert.Equal("NO TIME", e.TimesText);
 }

 [Theory]
 [InlineData("01", "Mo")]
 [InlineData("1000001", "Su Sa")]
 [InlineData(null, "")]
 public void Days_pad_short_masks_with_off_days(string days, string expected) {
  var e = new SdlEvent(); if (days != null) e.Set("Days", days);
  Assert.Equal(expected, e.DaysText);
  e.Set("TaskName", "A"); e.Set("FileName", "Connect"); e.Set("TimeType", "1"); e.Set("EnabledEvent", "1");
  // Both events are enabled at 08:00 with the same source and differ only in name.
  e.Set("Hours", "000000001000000000000000");
  var twin = e.Clone(); twin.Set("TaskName", "B");
  // the same source twice in one slot is an error once for each day the mask switches on
  Assert.Equal(expected == "" ? 0 : expected.Split(' ').Length, Auditor.Analyze(new List<SdlEvent> { e, twin }).Count(a => a.Message.StartsWith("Duplicate")));
 }

 [Theory]
 [InlineData("{ok}*1", "OK")]
 [InlineData("\"{ok}\"", "OK")]
 [InlineData("GetRandomPlaylist \"{dir}\"", "OK")]
 [InlineData("run \"C:\\none\\a.bat\"", "OK")]
 [InlineData("relay http://x", "OK")]
 [InlineData("load C:\\none.m3u", "OK")]
 [InlineData("download http://x/a.mp3", "OK")]
 [InlineData("scheduler disable", "OK")]
 [InlineData("C:\\none\\a.mp3*1", "Missing path: C:\\none\\a.mp3")]
 [InlineData("runner.exe", "Not a recognized command or file path: runner.exe")]
 public void Audit_reads_commands_quotes_and_suffixes_before_checking_the_path(string source, string message) {
  var found = Auditor.Analyze(new List<SdlEvent> { Util.Ev("A;" + source + ";08:00") });
  // When the single finding is OK the message is compared with itself, so only the count of
  // findings and the OK severity are checked.
  Assert.StartsWith(message, Assert.Single(found).Severity == "OK" ? "OK" : found[0].Message);
 }

 [Theory]
 [InlineData(0, "", "A;{ok};08:00", "B;{dir};08:00")] // both wait in line
 [InlineData(0, "", "A;{ok};08:00", "B;{ok};08:00;Days=0010000")]
 [InlineData(0, "", "A;{ok};08:00", "B;{ok};08:00;EnabledEvent=0")]
 [InlineData(0, "", "A;{ok};08:00", "B;{dir};08:01;Above=1;TimeType=0;DateTime=2024-01-01 08:02:30")] // 2.5 min
 [InlineData(0, "", "A;Connect;08:00", "B;{dir};08:01")] // only the later event's mode counts
 [InlineData(1, "Monday: only 2 minute(s) apart", "A;{ok};08:00", "B;{dir};08:02;Immediately=1")]
 [InlineData(1, "Monday: only 1 minute(s) apart", "A;{ok};08:00", "B;{dir};08:01;Immediately=1", "C;{ok};08:05")]
 public void Audit_timing_rules(int count, string message, params string[] specs) {
  var found = Auditor.Analyze(specs.Select(Util.Ev).ToList());
  // OK entries are left out, so the count is the number of warnings and errors.
  Assert.Equal(count, found.Count(a => a.Severity != "OK"));
  if (count > 0) Assert.Equal(message, found[0].Message.Substring(0, message.Length));
 }

 [Theory]
 [InlineData("MuteLev=500;RepeatPeriod=0;MaxTimeWaitSec=90000;DelTaskUseDate=0;DelTask=1", 100, 1, 1440, 0, "0", "0")]
 [InlineData("MuteLev=x;RepeatPeriod=30;MaxTimeWaitSec=61;DelTaskUseDate=1;DelTask=0", 50, 30, 1, 1, "1", "0")]
 [InlineData("MuteLev=-5;RepeatPeriod=9999;MaxTimeWaitSec=59;DelTaskUseDate=1;DelTask=1", 0, 1440, 0, 2, "1", "1")]
 public void EventForm_clamps_stored_numbers_and_maps_expiration_flags(string extra, int level, int repeat, int waitMin, int expiry, string useDate, string delTask) {
  var ev = Util.Ev("A;Connect;08:00;" + extra);
  using (var f = new EventForm(ev)) {
   Assert.Equal(new decimal[] { level, repeat, waitMin }, new[] { "overlayLevel", "repeatMinutes", "waitMinutes" }.Select(n => Util.Field<NumericUpDown>(f, n).Value));
   Assert.Equal(expiry, Util.Field<ComboBox>(f, "expirationMode").SelectedIndex);
   Util.Handler(f, "Save");
  }
  // After Save the clamped numbers, not the stored ones, are written back.
  Assert.Equal(new[] { level.ToString(), repeat.ToString(), useDate, delTask }, Util.Vals(ev, "MuteLev", "RepeatPeriod", "DelTaskUseDate", "DelTask"));
 }

 [Theory]
 [InlineData("0", true, "0", "0", "000000000000000000000100", "00", "0", "1")]
 [InlineData("0", true, "59", "59", "000000000000000000000100", "59", "59", "1")]
 [InlineData("0", false, "99", "x", "", "", "", "0")] // single time: hours and minute boxes are not checked
 [InlineData("1", false, "0", "0", "", "", "", "0")] // an hours event switched to single time
 public void EventForm_Save_writes_hours_or_single_time(string start, bool hoursMode, string min, string sec, string hours, string m, string s, string type) {
  // The DateTime date is old; the saved single time should take today's date and keep the 07:45:10
  // time.
  var ev = Util.Ev("A;Connect;21:00;TimeType=" + start + ";DateTime=2020-02-02 07:45:10");
  using (var f = new EventForm(ev)) {
   // The single-time radio loads checked only when TimeType is 0.
   Assert.Equal(start == "0", Util.Field<RadioButton>(f, "singleMode").Checked);
   Util.Field<RadioButton>(f, hoursMode ? "hoursMode" : "singleMode").Checked = true;
   if (!hoursMode && start == "0") Util.Field<CheckedListBox>(f, "hours").SetItemChecked(21, false);
   Util.Field<TextBox>(f, "minute").Text = min; Util.Field<TextBox>(f, "second").Text = sec;
   Util.Handler(f, "Save");
  }
  Assert.Equal(new[] { hours, m, s, type }, Util.Vals(ev, "Hours", "Minutes", "Seconds", "TimeType"));
  // Single-time saves combine today's date with the time of day already stored.
  if (!hoursMode) Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " 07:45:10", ev.Get("DateTime"));
 }

 // OK with an empty task name shows its message and leaves the dialog open with what was typed; a name then saves and closes it.
 [Fact] public void EventForm_OK_refused_keeps_the_dialog_open() {
  var ev = Util.Ev("NEWS;{ok};08:00"); bool openAfterRefusal = false;
  using (var f = new EventForm(ev)) {
   TextBox name = Util.Field<TextBox>(f, "name"), source = Util.Field<TextBox>(f, "source"); var ok = (Button)f.AcceptButton;
   // The first action empties the name and changes the source, then presses OK; the second runs
   // after the refusal, checks the dialog is still visible with the typed source, then enters a
   // name and presses OK again.
   var messages = ModalDialog.Show(f, () => { name.Text = ""; source.Text = "C:\\x.mp3"; ok.PerformClick(); },
    () => { openAfterRefusal = f.Visible && source.Text == "C:\\x.mp3"; name.Text = "LOCAL"; ok.PerformClick(); });
   // The message list must hold the single refusal text.
   Assert.Equal(new[] { "Enter a task name." }, messages); Assert.True(openAfterRefusal); Assert.Equal(DialogResult.OK, f.DialogResult);
  }
  Assert.Equal(new[] { "LOCAL", "C:\\x.mp3" }, Util.Vals(ev, "TaskName", "FileName"));
 }

 [Theory]
 [InlineData("0110000", "Busy;{ok};10:00", "10:15", "0110000")] // open on both days beats 10:00 (Tuesday only)
 [InlineData("0110000", "Busy;{ok};10:00;EnabledEvent=0", "10:00", "0110000")]
 [InlineData("0000000", null, "10:00", "1111111")] // no day checked: every day is tried
 public void EventForm_Find_open_times_applies_the_best_slot(string days, string busy, string time, string freeDays) {
  // The event being edited is placed first; EventForm receives index 0 for it.
  var evs = new List<SdlEvent> { Util.Ev("T;{ok};10:00;Days=" + days) };
  if (busy != null) evs.Add(Util.Ev(busy));
  // With no event list the finder has no other events to avoid.
  using (var f = new EventForm(evs[0], busy == null ? null : evs, 0)) {
   Util.Handler(f, "FindEmbeddedSuggestions");
   // The finder offers 30 candidate times.
   Assert.Equal(30, Util.Field<ComboBox>(f, "suggestedTimes").Items.Count);
   Util.Handler(f, "Save");
  }
  var t = TimeSpan.Parse(time);
  // The saved slot is the best time's hour as a one-bit mask, its minute padded to two digits and
  // second 0.
  Assert.Equal(new[] { new string('0', t.Hours) + "1" + new string('0', 23 - t.Hours), t.Minutes.ToString("00"), "0", freeDays },
   Util.Vals(evs[0], "Hours", "Minutes", "Seconds", "Days"));
 }

 [Theory]
 [InlineData(30, 10, "23:55 00:00 23:50", "T;{ok};23:55")] // distance wraps around midnight
 [InlineData(30, 10, "08:00 07:55 08:05", "T;{ok};08:00", "Other;{ok};08:00;Days=0010000")]
 [InlineData(720, 120, "No conflict-free slot found with these settings.", "T;{ok};10:00", "A;{ok};10:00", "B;{ok};23:00")]
 public void Suggestions_rank_by_distance_or_say_none_is_free(int duration, int buffer, string expected, params string[] specs) {
  using (var f = new SuggestionForm(specs.Select(Util.Ev).ToList(), 0)) {
   Util.Field<NumericUpDown>(f, "duration").Value = duration; Util.Field<NumericUpDown>(f, "buffer").Value = buffer;
   Util.Call(f, "Rebuild");
   var items = Util.Field<ListBox>(f, "list").Items.Cast<object>().Take(3);
   // Items are either a message string or objects with a public Time field.
   Assert.Equal(expected, string.Join(" ", items.Select(i => i is string ? i : Util.Pub<TimeSpan>(i, "Time").ToString(@"hh\:mm"))));
  }
 }

 [Theory]
 [InlineData(DragDropEffects.Copy, "a.sdl")]
 [InlineData(DragDropEffects.Copy, "B.SDL")]
 [InlineData(DragDropEffects.None, "a.txt")]
 [InlineData(DragDropEffects.None, "a.sdl", "b.sdl")]
 [InlineData(DragDropEffects.None)]
 public void Only_a_single_sdl_file_may_be_dropped(DragDropEffects effect, params string[] files) {
  // With no files the data is plain text rather than a file drop.
  var data = files.Length == 0 ? new DataObject(DataFormats.Text, "a.sdl") : new DataObject(DataFormats.FileDrop, files);
  var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy);
  // OnDragEnter is private, so it is found by name and (object, DragEventArgs) signature and
  // invoked by reflection.
  using (var f = new MainForm(null)) typeof(MainForm).GetMethod("OnDragEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
   null, new[] { typeof(object), typeof(DragEventArgs) }, null).Invoke(f, new object[] { f, args });
  Assert.Equal(effect, args.Effect);
 }

 [Fact] public void A_settings_ini_that_cannot_be_written_does_not_stop_an_import() {
  // A plain file placed where the settings folder should be means the settings file cannot be
  // created under it.
  var blocker = Util.Write(Util.Dir(), "file-not-folder", "");
  Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", blocker);
  try {
   using (var f = new MainForm(Util.Write(Util.Dir(), "x.sdl", "[event0]\nTaskName=A\n")))
    Assert.Equal(1, Util.Field<DataGridView>(f, "grid").Rows.Count);
  } finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Util.Root, ".config")); }
  // The blocking file is still empty, so nothing was written into it.
  Assert.Equal("", File.ReadAllText(blocker));
 }
}
}
