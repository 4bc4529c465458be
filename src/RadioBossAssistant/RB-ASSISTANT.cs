/*
 * A Windows Forms editor for .sdl schedule files, which hold [eventN] sections of key=value lines.
 * SdlFile.Load parses each section into an SdlEvent, and these fill MainForm's events list.
 * EventForm, WizardForm and SuggestionForm change those events in place. After each change
 * RefreshAll rebuilds the grid from the list and reruns Auditor.Analyze into the alerts grid, and
 * SdlFile.Save writes the list back out. The last import and export folders are kept in a small
 * settings file under AppData, and Program also has a --selftest mode with no window that loads,
 * saves and audits a file.
 */
#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;

namespace RadioBossAssistant {
public sealed class MainForm:Form{
 /// <summary>
 /// currentPath is the file last imported or exported; it becomes null after New / Clear. The two
 /// folders are read by LoadPreferences and written by SavePreferences.
 /// </summary>
 string currentPath, lastImportDir, lastExportDir;
 /// <summary>
 /// This is rebuilt on every access under the user's roaming AppData folder.
 /// </summary>
 string PreferencesPath{get{return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"RB-ASSISTANT","settings.ini");}}
 /// <summary>
 /// This list is the only store of events. Grid rows just mirror it through their Tag.
 /// </summary>
 readonly List<SdlEvent> events=new List<SdlEvent>();
 readonly DataGridView grid=new DataGridView(), alerts=new DataGridView();
 readonly ToolStripStatusLabel status=new ToolStripStatusLabel();
 readonly Label validationIndicator=new Label();
 /// <summary>
 /// LoadPreferences must run before LoadPath, because LoadPath calls SavePreferences, which writes
 /// both folders; loading first keeps the stored export folder from being blanked.
 /// </summary>
 public MainForm(string startupPath){Text="RB-ASSISTANT 1.3";Width=1250;Height=760;StartPosition=FormStartPosition.CenterScreen;MinimumSize=new Size(900,600);
  // If the icon cannot be extracted, the form keeps its default icon.
  try{Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);}catch{}
  LoadPreferences();
  AllowDrop=true;DragEnter+=OnDragEnter;DragDrop+=OnDragDrop;

  var bar=new FlowLayoutPanel{Dock=DockStyle.Top,Height=52,Padding=new Padding(8,7,8,5),WrapContents=false,BackColor=Color.FromArgb(222,205,170)};
  AddMainButton(bar,"New / Clear",ClearDisplay,92);
  AddMainButton(bar,"Open SDL",OpenFile,82);
  AddMainButton(bar,"Export SDL",SaveFile,88);
  AddMainButton(bar,"Add",AddEvent,58);
  AddMainButton(bar,"Edit",EditEvent,58);
  AddMainButton(bar,"Duplicate",DuplicateEvent,78);
  AddMainButton(bar,"Delete",DeleteEvent,66);
  AddMainButton(bar,"Wizard",Wizard,68);
  AddMainButton(bar,"Validate",ValidateNow,72);
  AddMainButton(bar,"Suggest",SuggestTimes,72);
  validationIndicator.Text="● Not validated";
  validationIndicator.ForeColor=Color.DimGray;
  validationIndicator.Font=new Font("Segoe UI",9f,FontStyle.Bold);validationIndicator.AutoSize=true;validationIndicator.Padding=new Padding(12,9,4,0);validationIndicator.BackColor=Color.Transparent;bar.Controls.Add(validationIndicator);
  new ToolTip().SetToolTip(validationIndicator,"Run Validate to check the loaded schedule");
  Controls.Add(bar);

  // Top is set to the bar height; the split is brought to front so docked Fill lays out below the
  // toolbar. The splitter distance is set once the split has its size in the form (below), since a
  // new split is only 100 px high and cannot hold 445.
  var split=new SplitContainer{Dock=DockStyle.Fill,Orientation=Orientation.Horizontal,Top=bar.Height};
  // A double-click passes null arguments, since EditEvent works only from the selected row.
  ConfigureGrid(grid);grid.CellDoubleClick+=(a,b)=>EditEvent(null,null);split.Panel1.Controls.Add(grid);
  ConfigureAlerts(alerts);split.Panel2.Controls.Add(alerts);
  Controls.Add(split);split.BringToFront();

  var statusStrip=new StatusStrip{Items={status}};
  Controls.Add(statusStrip);split.SplitterDistance=445;
  status.Text="Open an SDL file or add an event.";
  // A startup path that is not .sdl gets a warning box from LoadPath and is not loaded.
  if(!string.IsNullOrEmpty(startupPath))LoadPath(startupPath);
 }
 void AddMainButton(FlowLayoutPanel bar,string text,EventHandler handler,int width){
  var b=new Button{Text=text,Width=width,Height=32,Margin=new Padding(3,0,3,0),FlatStyle=FlatStyle.Standard,BackColor=Color.White,Font=new Font("Segoe UI",9f,FontStyle.Bold)};
  b.Click+=handler;bar.Controls.Add(b);
 }
 /// <summary>
 /// Each line is split at its first '=', so values may contain '='. A repeated key lets the last
 /// value win, and unknown keys are ignored. Any read error leaves both folders null.
 /// </summary>
 void LoadPreferences(){
  try{if(!File.Exists(PreferencesPath))return;foreach(var line in File.ReadAllLines(PreferencesPath)){int i=line.IndexOf('=');if(i<0)continue;string k=line.Substring(0,i),v=line.Substring(i+1);if(k=="LastImportDir")lastImportDir=v;else if(k=="LastExportDir")lastExportDir=v;}
  }catch{}
 }
 void SavePreferences(){
  // A null folder is written as an empty value, because concatenating null yields "". Write errors
  // are ignored.
  try{Directory.CreateDirectory(Path.GetDirectoryName(PreferencesPath));File.WriteAllLines(PreferencesPath,new[]{"LastImportDir="+lastImportDir,"LastExportDir="+lastExportDir});}catch{}
 }
 /// <summary>
 /// The column order here must match the argument order of grid.Rows.Add in RefreshAll.
 /// </summary>
 void ConfigureGrid(DataGridView g){g.Dock=DockStyle.Fill;g.ReadOnly=true;g.AllowUserToAddRows=false;g.SelectionMode=DataGridViewSelectionMode.FullRowSelect;g.MultiSelect=false;g.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;g.Columns.Add("Enabled","On");g.Columns.Add("Name","Task name");g.Columns.Add("Group","Group");g.Columns.Add("Days","Days");g.Columns.Add("Times","Start time(s)");g.Columns.Add("Action","Playlist / track / command");g.Columns[0].FillWeight=30;g.Columns[1].FillWeight=85;g.Columns[2].FillWeight=60;g.Columns[3].FillWeight=55;g.Columns[4].FillWeight=120;g.Columns[5].FillWeight=180;}
 void ConfigureAlerts(DataGridView g){g.Dock=DockStyle.Fill;g.ReadOnly=true;g.AllowUserToAddRows=false;g.SelectionMode=DataGridViewSelectionMode.FullRowSelect;g.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;g.Columns.Add("Severity","Level");g.Columns.Add("Event","Event(s)");g.Columns.Add("Message","Alert / recommendation");g.Columns[0].FillWeight=25;g.Columns[1].FillWeight=75;g.Columns[2].FillWeight=200;}
 /// <summary>
 /// Grid rows are rebuilt in list order, each tagged with its event, so SelectedIndex and the edit,
 /// duplicate and delete actions find the event even after a column sort. Validation runs after every refresh.
 /// </summary>
 void RefreshAll(){grid.Rows.Clear();foreach(var e in events)grid.Rows[grid.Rows.Add(e.Bool("EnabledEvent")?"Yes":"No",e.Name,e.Get("GroupName",""),e.DaysText,e.TimesText,e.Get("FileName",""))].Tag=e;ValidateNow(null,null);status.Text=events.Count+" event(s)"+(string.IsNullOrEmpty(currentPath)?"":" — "+currentPath);}
 /// <summary>
 /// Confirmation is asked only when events exist. RefreshAll sets the status first, and this line
 /// then replaces it.
 /// </summary>
 void ClearDisplay(object sender,EventArgs e){if(events.Count<=0||MessageBox.Show("Clear every event from the display and start a new blank schedule?\n\nThis does not delete the original SDL file.","New / Clear",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes){events.Clear();currentPath=null;RefreshAll();status.Text="New blank schedule";}}
 void OpenFile(object s,EventArgs e){using(var d=new OpenFileDialog()){d.Filter="RadioBOSS schedule (*.sdl)|*.sdl|All files|*.*";if(Directory.Exists(lastImportDir))d.InitialDirectory=lastImportDir;if(d.ShowDialog()==DialogResult.OK)LoadPath(d.FileName);}}
 /// <summary>
 /// SdlFile.Load runs before events.Clear, so a file that fails to load leaves the current schedule
 /// untouched and the error shows in a message box.
 /// </summary>
 void LoadPath(string path){try{
   if(!string.Equals(Path.GetExtension(path),".sdl",StringComparison.OrdinalIgnoreCase)){MessageBox.Show("Please drop a RadioBOSS .sdl file.","Unsupported file",MessageBoxButtons.OK,MessageBoxIcon.Warning);return;}
   var imported=SdlFile.Load(path);events.Clear();events.AddRange(imported);currentPath=path;lastImportDir=Path.GetDirectoryName(path);SavePreferences();RefreshAll();status.Text="Imported by open/drop: "+path;
 }catch(Exception ex){MessageBox.Show(ex.Message,"Unable to open SDL",MessageBoxButtons.OK,MessageBoxIcon.Error);}}
 /// <summary>
 /// Only a drop of exactly one file ending in .sdl (any case) shows the copy cursor. Anything else
 /// is refused.
 /// </summary>
 void OnDragEnter(object sender,DragEventArgs e){if(!e.Data.GetDataPresent(DataFormats.FileDrop)){e.Effect=DragDropEffects.None;return;}var paths=e.Data.GetData(DataFormats.FileDrop) as string[];e.Effect=(paths!=null&&paths.Length==1&&string.Equals(Path.GetExtension(paths[0]),".sdl",StringComparison.OrdinalIgnoreCase))?DragDropEffects.Copy:DragDropEffects.None;}
 /// <summary>
 /// Only the first path is used, and LoadPath checks its extension again. Replacing a non-empty
 /// schedule needs confirmation.
 /// </summary>
 void OnDragDrop(object sender,DragEventArgs e){var paths=e.Data.GetData(DataFormats.FileDrop) as string[];if(paths!=null&&paths.Length>0){if(events.Count==0||MessageBox.Show("Replace the currently displayed schedule with:\n\n"+paths[0]+"?","Import dropped SDL",MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.Yes)LoadPath(paths[0]);}}
 /// <summary>
 /// The suggested name comes from the current file: for example, a current file "Morning.sdl" gives
 /// "Morning - RB-ASSISTANT.sdl". A successful export makes the exported file the current path.
 /// </summary>
 void SaveFile(object s,EventArgs e){using(var d=new SaveFileDialog()){d.Filter="RadioBOSS schedule (*.sdl)|*.sdl";d.FileName=string.IsNullOrEmpty(currentPath)?"RB-ASSISTANT Schedule.sdl":Path.GetFileNameWithoutExtension(currentPath)+" - RB-ASSISTANT.sdl";if(Directory.Exists(lastExportDir))d.InitialDirectory=lastExportDir;if(d.ShowDialog()!=DialogResult.OK)return;try{SdlFile.Save(d.FileName,events);currentPath=d.FileName;lastExportDir=Path.GetDirectoryName(d.FileName);SavePreferences();status.Text="Exported: "+d.FileName;MessageBox.Show("SDL exported successfully.\n\n"+d.FileName,"RB-ASSISTANT");}catch(Exception ex){MessageBox.Show(ex.Message,"Unable to export",MessageBoxButtons.OK,MessageBoxIcon.Error);}}}
 /// <summary>
 /// This maps the selected row's Tag back to its list position, so it stays correct after sorting.
 /// It gives -1 when no row is selected or the tag is not in the list.
 /// </summary>
 int SelectedIndex{get{return grid.SelectedRows.Count==0?-1:events.IndexOf(grid.SelectedRows[0].Tag as SdlEvent);}}
 /// <summary>
 /// The new event joins the list only when the dialog returns OK; cancelling discards it.
 /// </summary>
 void AddEvent(object s,EventArgs e){var ev=SdlEvent.NewDefault();using(var f=new EventForm(ev,events,-1)){if(f.ShowDialog()==DialogResult.OK){events.Add(ev);RefreshAll();}}}
 void EditEvent(object s,EventArgs e){int i=SelectedIndex;if(i<0)return;using(var f=new EventForm(events[i],events,i)){if(f.ShowDialog()==DialogResult.OK)RefreshAll();}}
 /// <summary>
 /// The copy gets " COPY" appended to its name and a fresh ID. Set keeps existing keys in place. A
 /// source without TaskName becomes "(unnamed) COPY", with TaskName added at the end of the key
 /// order.
 /// </summary>
 void DuplicateEvent(object s,EventArgs e){int i=SelectedIndex;if(i<0)return;var ev=events[i].Clone();ev.Set("TaskName",ev.Name+" COPY");ev.Set("ID",SdlEvent.MakeId());using(var f=new EventForm(ev,events,-1)){if(f.ShowDialog()==DialogResult.OK){events.Add(ev);RefreshAll();}}}
 void DeleteEvent(object s,EventArgs e){int i=SelectedIndex;if(i>=0&&MessageBox.Show("Delete '"+events[i].Name+"'?","Confirm",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes){events.RemoveAt(i);RefreshAll();}}
  /// <summary>
  /// Any severity other than "OK" counts as an issue, so an empty result reads as passed. ERROR,
  /// WARNING and NOTICE rows get their own background colours.
  /// </summary>
  void ValidateNow(object s,EventArgs e){alerts.Rows.Clear();var found=Auditor.Analyze(events);bool hasIssues=found.Any(x=>x.Severity!="OK");foreach(var a in found){var row=alerts.Rows.Add(a.Severity,a.Event,a.Message);if(a.Severity=="ERROR")alerts.Rows[row].DefaultCellStyle.BackColor=Color.MistyRose;else if(a.Severity=="WARNING")alerts.Rows[row].DefaultCellStyle.BackColor=Color.LemonChiffon;else if(a.Severity=="NOTICE")alerts.Rows[row].DefaultCellStyle.BackColor=Color.AliceBlue;}
   validationIndicator.Text="● "+(hasIssues?"Alerts found":"Validation passed");
   validationIndicator.ForeColor=hasIssues?Color.Red:Color.ForestGreen;}
 /// <summary>
 /// This runs in two stages: the wizard fills the new event, then EventForm shows it in full.
 /// Cancelling either stage discards the event.
 /// </summary>
 void Wizard(object s,EventArgs e){
  var ev=SdlEvent.NewDefault();
  using(var wizard=new WizardForm(ev)){
   if(wizard.ShowDialog()!=DialogResult.OK)return;
  }
  using(var detail=new EventForm(ev,events,-1)){
   if(detail.ShowDialog()==DialogResult.OK){events.Add(ev);RefreshAll();}
  }
 }
 /// <summary>
 /// An event must be selected first; the grid is rebuilt only when the dialog returns OK.
 /// </summary>
 void SuggestTimes(object s,EventArgs e){int i=SelectedIndex;if(i<0){MessageBox.Show("Select an event first.");return;}using(var d=new SuggestionForm(events,i)){if(d.ShowDialog()==DialogResult.OK)RefreshAll();}}
}

static class Program{[STAThread]static void Main(string[] args){
 // Self-test runs before any UI setup. It writes the re-saved schedule to args[2] and one
 // tab-separated line per audit finding to args[2]+".audit.txt".
 if(args.Length>=3&&args[0].Equals("--selftest",StringComparison.OrdinalIgnoreCase)){var loaded=SdlFile.Load(args[1]);SdlFile.Save(args[2],loaded);var audit=Auditor.Analyze(loaded);File.WriteAllLines(args[2]+".audit.txt",audit.Select(a=>a.Severity+"\t"+a.Event+"\t"+a.Message).ToArray());return;}
 Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
 // This opens the event dialog alone, with no event list and index -1.
 if(args.Length>0&&args[0].Equals("--dialogtest",StringComparison.OrdinalIgnoreCase)){Application.Run(new EventForm(SdlEvent.NewDefault(),null,-1));return;}
 // The first argument opens at startup only if it names an existing file.
 Application.Run(new MainForm(args.Length>0&&File.Exists(args[0])?args[0]:null));}}

/// <summary>
/// Values is case-insensitive, while Order keeps each key's first spelling and position so Save
/// writes keys back in their loaded order.
/// </summary>
sealed class SdlEvent{
 public string Section;public readonly List<string> Order=new List<string>();public readonly Dictionary<string,string> Values=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
 public string Name{get{return Get("TaskName","(unnamed)");}}
 /// <summary>
 /// Days holds seven flags starting with Sunday. Short strings are padded with '0' and extra
 /// characters are ignored. For example, "0111110" gives "Mo Tu We Th Fr".
 /// </summary>
 public string DaysText{get{string d=Get("Days","0000000").PadRight(7,'0');string[] n={"Su","Mo","Tu","We","Th","Fr","Sa"};var l=new List<string>();for(int i=0;i<7;i++)if(d[i]=='1')l.Add(n[i]);return string.Join(" ",l.ToArray());}}
 /// <summary>
 /// Each time is added to today's date and shown on a 12-hour clock. For example, 17:00:00 shows as
 /// "5:00:00 PM" with the culture's AM/PM marks.
 /// </summary>
 public string TimesText{get{var t=Times();if(t.Count==0)return "NO TIME";return string.Join(", ",t.Select(x=>DateTime.Today.Add(x).ToString("h:mm:ss tt")).ToArray());}}
 public string Get(string key,string fallback=""){string v;return Values.TryGetValue(key,out v)?v:fallback;}
 /// <summary>
 /// Setting an existing key under other casing changes only its value, not Order. Null is stored as
 /// "".
 /// </summary>
 public void Set(string key,string value){if(!Values.ContainsKey(key))Order.Add(key);Values[key]=value??"";}
 /// <summary>
 /// Only the exact value "1" counts as true.
 /// </summary>
 public bool Bool(string key){return Get(key,"")=="1";}
 public SdlEvent Clone(){var x=new SdlEvent();x.Section=Section;foreach(var k in Order){x.Order.Add(k);x.Values[k]=Get(k,"");}return x;}
 /// <summary>
 /// With TimeType "1" and at least 24 Hours flags, there is one time per '1' flag. Minutes and
 /// seconds are clamped to 0–59, and unparsable values become 0. For example, the default Hours has
 /// its '1' at index 17 and Minutes "00", giving 17:00:00.
 /// </summary>
 public List<TimeSpan> Times(){var r=new List<TimeSpan>();string hours=Get("Hours","");int m,s;int.TryParse(Get("Minutes","0"),out m);int.TryParse(Get("Seconds","0"),out s);
  if(Get("TimeType","")=="1" && hours.Length>=24){for(int i=0;i<24;i++)if(hours[i]=='1')r.Add(new TimeSpan(i,Math.Max(0,Math.Min(59,m)),Math.Max(0,Math.Min(59,s))));}
  else {DateTime d;if(DateTime.TryParse(Get("DateTime",""),out d))r.Add(d.TimeOfDay);}
  return r;}
 /// <summary>
 /// Keys are added in array order, so this is the order Save writes them for new events. Both date
 /// fields start at today's midnight, and each call draws a new ID.
 /// </summary>
 public static SdlEvent NewDefault(){var e=new SdlEvent();string[,] defaults={
 {"EnabledEvent","1"},{"DateTime",DateTime.Today.ToString("yyyy-MM-dd")+" 00:00:00"},{"AdditionalTime",""},{"FileName",""},{"TaskName","NEW EVENT"},{"AdsEvent","0"},{"UseDate","0"},{"EveryYear","0"},{"Immediately","0"},{"Above","0"},{"MuteLev","50"},{"Days","0111110"},{"Weeks","00000"},{"UseWeeks","0"},{"DelPrev","0"},{"DoNotRunIfStopped","0"},{"PausePlaylist","0"},{"Shuffle","0"},{"Repeat","0"},{"RepeatPeriod","10"},{"RepeatCount","1"},{"RepeatLimit","0"},{"Enqueue","0"},{"ClearPlaylist","0"},{"AddToPlaylistEnd","0"},
 {"UseDaysOfWeek","1"},{"Hours","000000000000000001000000"},{"Minutes","00"},{"Seconds","0"},{"TimeType","1"},{"MaxTimeWaitOn","0"},{"DoNotMarkAsScheduled","0"},{"MaxTimeWaitSec","0"},{"WaitAction","0"},{"TaskNameAsTitle","0"},{"DTMFOn","0"},{"DTMFString",""},{"DTMFExitOn","0"},{"DTMFExitString",""},{"DTMFOnly","0"},{"FontColor","0"},{"BackColor","16777215"},{"GroupName",""},{"OverrideRelay","0"},{"UseFillers","0"},{"FillersRecurse","1"},{"FillersSource",""},{"FillerMaxAmount","120"},{"FillerMinAmount","0"},{"FillerAllowMax","0"},{"FillerMultiple","0"},{"DurationLimit","0"},{"IsDurationLimit","0"},{"StartEarlier","0"},{"DoNotRunIfHasScheduled","0"},{"DelTask","0"},{"DelTaskTime",DateTime.Today.ToString("yyyy-MM-dd")+" 00:00:00"},{"DelTaskUseDate","0"},{"DelTaskEveryYear","0"},{"SetArtwork","0"},{"SetArtworkFN",""},{"ID",MakeId()}};
 for(int i=0;i<defaults.GetLength(0);i++)e.Set(defaults[i,0],defaults[i,1]);return e;}
 /// <summary>
 /// The ID is 20 letters A–Z. Seeding from a new Guid's hash stops calls made close together from
 /// sharing a clock-based seed.
 /// </summary>
 public static string MakeId(){var r=new Random(Guid.NewGuid().GetHashCode());var c=new char[20];for(int i=0;i<c.Length;i++)c[i]=(char)('A'+r.Next(26));return new string(c);}
}

static class SdlFile{
 public static List<SdlEvent> Load(string path){var result=new List<SdlEvent>();SdlEvent cur=null;
  // Lines before the first [event...] header and lines without '=' are skipped. Trailing
  // whitespace is trimmed and keys are kept as written. A repeated key overwrites its value but
  // keeps its first position.
  foreach(var raw in File.ReadAllLines(path,Encoding.Default)){string line=raw.TrimEnd();if(line.StartsWith("[event",StringComparison.OrdinalIgnoreCase)&&line.EndsWith("]")){cur=new SdlEvent();cur.Section=line.Substring(1,line.Length-2);result.Add(cur);continue;}if(cur==null)continue;int i=line.IndexOf('=');if(i>=0)cur.Set(line.Substring(0,i),line.Substring(i+1));}return result;}
 /// <summary>
 /// Sections are renumbered from [event0] in list order, and the loaded Section name is not
 /// written. The file is overwritten as UTF-8 with a byte-order mark, with a blank line after each
 /// event.
 /// </summary>
 public static void Save(string path,List<SdlEvent> events){using(var w=new StreamWriter(path,false,new UTF8Encoding(true))){for(int i=0;i<events.Count;i++){var e=events[i];w.WriteLine("[event"+i+"]");foreach(var k in e.Order)w.WriteLine(k+"="+e.Get(k));w.WriteLine();}}}
}
}
