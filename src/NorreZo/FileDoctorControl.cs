/*
 * Two Windows Forms panels sit in front of a shared FileDoctorService. FileDoctorControl edits the
 * File Doctor settings stored on the AppProfile returned by its provider delegate and calls the
 * save action after each user edit. It also queues chosen files or folders, starts manual run,
 * repair and restore jobs, and lists the service's History in a grid. Service events keep that
 * grid current by being posted onto the UI thread with BeginInvoke. AudioInspectorControl analyzes
 * one imported file through the same service, shows the result in a property grid, and can queue
 * the file for File Doctor.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace NorreZo
{
 public sealed class FileDoctorControl:UserControl
 {
  /// <summary>
  /// loadingSettings stops the change handlers from writing back to the profile while
  /// ReloadSettings fills the controls. busy counts manual operations still awaiting the service,
  /// and ClearView checks it. History entries at or before clearedAt stay hidden unless
  /// showAllHistory is set; clearedAt starts at MinValue, so everything is shown at first.
  /// </summary>
  readonly FileDoctorService service;readonly Func<AppProfile>profileProvider;readonly Action save;readonly ComboBox mode=new ComboBox();readonly TextBox archive=new TextBox();readonly DataGridView results=new DataGridView();readonly Label status=new Label();readonly ProgressBar progress=new ProgressBar();readonly NumericUpDown repairBitrate=new NumericUpDown{Minimum=64,Maximum=320,Increment=32,Width=70};readonly NumericUpDown silenceThreshold=new NumericUpDown{Minimum=-80,Maximum=-20,Width=65};readonly NumericUpDown minimumSilence=new NumericUpDown{Minimum=1,Maximum=30,Width=60};readonly ComboBox retention=new ComboBox();readonly NumericUpDown retentionValue=new NumericUpDown{Minimum=1,Maximum=3650,Width=70};readonly Label retentionValueLabel=new Label{AutoSize=true,Margin=new Padding(8,9,3,0)};bool loadingSettings;bool showAllHistory;int busy;DateTime clearedAt=DateTime.MinValue;Button showAll;
  const string IdleStatus="ANALYZE ONLY is the safe first-install default.";
  /// <summary>
  /// Service events can be raised off the UI thread, so each handler posts its work with
  /// BeginInvoke and skips it once the control is disposed. Build runs before RefreshHistory so the
  /// grid is configured before it is first bound. The constructor does not call ReloadSettings.
  /// </summary>
  public FileDoctorControl(FileDoctorService fileDoctor,Func<AppProfile>getProfile,Action saveProfile)
  {service=fileDoctor;profileProvider=getProfile;save=saveProfile;Dock=DockStyle.Fill;Build();RefreshHistory();service.ResultCompleted+=_=>{if(!IsDisposed)BeginInvoke((Action)RefreshHistory);};service.StatusChanged+=m=>{if(!IsDisposed)BeginInvoke(new Action(()=>status.Text=m));};service.ProgressChanged+=(f,p)=>{if(!IsDisposed)BeginInvoke(new Action(()=>{progress.Value=p;progress.Visible=true;status.Text="ANALYZING "+p+"%: "+f;}));};
 }
 /// <summary>
 /// Copies each File Doctor setting from the profile into its control. Unset values are replaced by
 /// defaults and clamped into the control's range, because a NumericUpDown rejects a Value outside
 /// Minimum..Maximum.
 /// </summary>
 public void ReloadSettings()
 {
  // Without this flag, every assignment below would raise a change handler that writes the same
  // value back and calls save. The finally block clears the flag even if a step throws.
  loadingSettings=true;
  try
  {
   // A stored mode that is not one of the three items is not assigned, so the current selection
   // stays as it is.
   string m=string.IsNullOrWhiteSpace(profileProvider().FileDoctorMode)?"ANALYZE ONLY":profileProvider().FileDoctorMode;if(mode.Items.Contains(m))mode.SelectedItem=m;archive.Text=ArchiveFolder();
   // A stored 0 means unset and becomes 192. A stored 500 is clamped to 320, and 40 is raised to
   // 64.
   repairBitrate.Value=Math.Max(repairBitrate.Minimum,Math.Min(repairBitrate.Maximum,profileProvider().FileDoctorRepairBitrate<=0?192:profileProvider().FileDoctorRepairBitrate));
   // Zero counts as unset and becomes -50. For example, -100 is raised to -80 and -10 is lowered
   // to -20.
   silenceThreshold.Value=Math.Max(silenceThreshold.Minimum,Math.Min(silenceThreshold.Maximum,profileProvider().FileDoctorSilenceThresholdDb==0?-50:profileProvider().FileDoctorSilenceThresholdDb));
   // Zero or a negative value becomes 3 seconds, and 45 is clamped to 30.
   minimumSilence.Value=Math.Max(minimumSilence.Minimum,Math.Min(minimumSilence.Maximum,profileProvider().FileDoctorMinimumSilenceSeconds<=0?3:profileProvider().FileDoctorMinimumSilenceSeconds));
   string retentionMode=string.IsNullOrWhiteSpace(profileProvider().FileDoctorArchiveRetention)?"KEEP FOREVER":profileProvider().FileDoctorArchiveRetention;
   // A blank or unrecognized retention mode falls back to KEEP FOREVER.
   retention.SelectedItem=retention.Items.Contains(retentionMode)?retentionMode:"KEEP FOREVER";
   // Zero or a negative value becomes 30, and 5000 is clamped to 3650.
   retentionValue.Value=Math.Max(retentionValue.Minimum,Math.Min(retentionValue.Maximum,profileProvider().FileDoctorArchiveRetentionValue<=0?30:profileProvider().FileDoctorArchiveRetentionValue));
   // This is called explicitly because SelectedIndexChanged fires only when the selection actually
   // changes. Without it, reloading an unchanged mode would leave the label and enabled state
   // stale.
   UpdateRetentionControls();
  }finally{loadingSettings=false;}
 }
 /// <summary>
 /// Creates the toolbar, status line, progress bar and grid, and wires every handler. The numeric
 /// controls and the retention list are not filled from the profile here; ReloadSettings does that.
 /// </summary>
 void Build()
 {
  FlowLayoutPanel top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=145,Padding=new Padding(8),WrapContents=true,AutoScroll=true};
  // When the user declines the AUTO REPAIR prompt, setting SelectedItem to ANALYZE ONLY raises
  // this handler again. That nested call saves ANALYZE ONLY, and the outer call then returns
  // without saving. The initial selection is made before the handler is attached, so building the
  // control does not save.
  top.Controls.Add(new Label{Text="MODE",AutoSize=true,Margin=new Padding(4,9,4,0)});mode.DropDownStyle=ComboBoxStyle.DropDownList;mode.Items.AddRange(new object[]{"OFF","ANALYZE ONLY","AUTO REPAIR"});mode.Width=140;mode.SelectedItem=string.IsNullOrWhiteSpace(profileProvider().FileDoctorMode)?"ANALYZE ONLY":profileProvider().FileDoctorMode;mode.SelectedIndexChanged+=(_,__)=>{if(loadingSettings)return;if(mode.Text=="AUTO REPAIR"&&MessageBox.Show(this,"AUTO REPAIR may replace only files that have been rebuilt, validated, and archived. Enable AUTO REPAIR?","FILE DOCTOR",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes){mode.SelectedItem="ANALYZE ONLY";return;}profileProvider().FileDoctorMode=mode.Text;save();};top.Controls.Add(mode);
  Button select=Button("SELECT FILES");select.Click+=(_,__)=>SelectFiles();top.Controls.Add(select);
  Button folder=Button("SELECT FOLDER");folder.Click+=(_,__)=>SelectFolder();top.Controls.Add(folder);
  // These async lambdas become async void event handlers, so the UI stays responsive while the
  // service works.
  Button run=Button("RUN NOW");run.Click+=async(_,__)=>await RunNow();top.Controls.Add(run);
  Button repair=Button("REPAIR SELECTED");repair.Click+=async(_,__)=>await RepairSelected();top.Controls.Add(repair);
  Button restore=Button("RESTORE ORIGINAL");restore.Click+=async(_,__)=>await RestoreSelected();top.Controls.Add(restore);
  Button open=Button("OPEN ARCHIVE");open.Click+=(_,__)=>OpenArchive();top.Controls.Add(open);
  Button clear=Button("CLEAR");clear.Click+=(_,__)=>ClearView();top.Controls.Add(clear);
  new ToolTip().SetToolTip(clear,"Clears this screen only. Files, repairs, archived originals, history and settings are not touched.");
  // SHOW ALL HISTORY appears only after CLEAR. It lifts the clearedAt filter until the next CLEAR.
  showAll=Button("SHOW ALL HISTORY");showAll.Visible=false;showAll.Click+=(_,__)=>{showAllHistory=true;showAll.Visible=false;RefreshHistory();status.Text="Showing all File Doctor history.";};top.Controls.Add(showAll);
  // The archive path box is read-only. It changes only through BROWSE, which first checks that the
  // folder is writable.
  archive.ReadOnly=true;archive.Width=440;archive.Text=ArchiveFolder();top.Controls.Add(new Label{Text="ARCHIVE",AutoSize=true,Margin=new Padding(4,9,4,0)});top.Controls.Add(archive);Button browseArchive=Button("BROWSE");browseArchive.Click+=(_,__)=>BrowseArchive();top.Controls.Add(browseArchive);
  top.Controls.Add(new Label{Text="REPAIR BITRATE",AutoSize=true,Margin=new Padding(8,9,3,0)});top.Controls.Add(repairBitrate);
  top.Controls.Add(new Label{Text="SILENCE THRESHOLD dB",AutoSize=true,Margin=new Padding(8,9,3,0)});top.Controls.Add(silenceThreshold);
  top.Controls.Add(new Label{Text="MIN SILENCE SEC",AutoSize=true,Margin=new Padding(8,9,3,0)});top.Controls.Add(minimumSilence);
  retention.DropDownStyle=ComboBoxStyle.DropDownList;retention.Items.AddRange(new object[]{"KEEP FOREVER","KEEP FOR DAYS","KEEP LAST ORIGINAL FILES"});retention.Width=175;top.Controls.Add(new Label{Text="ARCHIVE RETENTION",AutoSize=true,Margin=new Padding(8,9,3,0)});top.Controls.Add(retention);top.Controls.Add(retentionValueLabel);top.Controls.Add(retentionValue);
  // Each numeric handler stores the value as an int on the profile and saves it. It does nothing
  // while loadingSettings is set.
  repairBitrate.ValueChanged+=(_,__)=>{if(!loadingSettings){profileProvider().FileDoctorRepairBitrate=(int)repairBitrate.Value;save();}};
  silenceThreshold.ValueChanged+=(_,__)=>{if(!loadingSettings){profileProvider().FileDoctorSilenceThresholdDb=(int)silenceThreshold.Value;save();}};
  minimumSilence.ValueChanged+=(_,__)=>{if(!loadingSettings){profileProvider().FileDoctorMinimumSilenceSeconds=(int)minimumSilence.Value;save();}};
  // UpdateRetentionControls runs even during a load so the label and enabled state follow the
  // selection. Only the profile write is suppressed.
  retention.SelectedIndexChanged+=(_,__)=>{UpdateRetentionControls();if(!loadingSettings){profileProvider().FileDoctorArchiveRetention=retention.Text;save();}};
  retentionValue.ValueChanged+=(_,__)=>{if(!loadingSettings){profileProvider().FileDoctorArchiveRetentionValue=(int)retentionValue.Value;save();}};
  status.Dock=DockStyle.Top;status.Height=25;status.Text=IdleStatus;status.Padding=new Padding(8,4,0,0);
  // The 0..100 range matches the percentage passed to ProgressChanged, which is assigned directly
  // to Value.
  progress.Dock=DockStyle.Top;progress.Height=18;progress.Minimum=0;progress.Maximum=100;progress.Style=ProgressBarStyle.Continuous;
  // Full-row, read-only selection makes CurrentRow.DataBoundItem the FileDoctorResult that the
  // repair and restore actions act on.
  results.Dock=DockStyle.Fill;results.ReadOnly=true;results.AllowUserToAddRows=false;results.SelectionMode=DataGridViewSelectionMode.FullRowSelect;results.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;
  // WinForms docks controls in reverse order of addition. The toolbar therefore takes the top
  // edge, status and progress stack beneath it, and the grid, added first, fills what remains.
  Controls.Add(results);Controls.Add(progress);Controls.Add(status);Controls.Add(top);
 }
 static Button Button(string text){return new Button{Text=text,AutoSize=true,Height=29,FlatStyle=FlatStyle.Flat,Tag="themeButton"};}
 /// <summary>
 /// The value box is enabled for every mode except KEEP FOREVER. If nothing is selected, Text is
 /// empty, so the box is enabled and the label reads RETENTION VALUE.
 /// </summary>
 void UpdateRetentionControls(){bool restricted=retention.Text!="KEEP FOREVER";retentionValue.Enabled=restricted;retentionValueLabel.Text=retention.Text=="KEEP FOR DAYS"?"DAYS TO KEEP":retention.Text=="KEEP LAST ORIGINAL FILES"?"ORIGINALS TO KEEP":"RETENTION VALUE";retentionValueLabel.Enabled=restricted;}
 /// <summary>
 /// A blank profile setting falls back to a "File Doctor Archive" folder under
 /// AppEdition.DataFolder.
 /// </summary>
 string ArchiveFolder(){return string.IsNullOrWhiteSpace(profileProvider().FileDoctorArchiveFolder)?Path.Combine(AppEdition.DataFolder,"File Doctor Archive"):profileProvider().FileDoctorArchiveFolder;}
 /// <summary>
 /// Results are shown newest first. ToList gives the grid a concrete list to bind to.
 /// </summary>
 void RefreshHistory(){results.DataSource=service.History.Where(x=>showAllHistory||x.DateTime>clearedAt).OrderByDescending(x=>x.DateTime).ToList();}
 void ClearView()
 {
  // CLEAR is refused while any manual operation is still in flight.
  if(busy>0){MessageBox.Show(this,"File Doctor is still working on a file. CLEAR is available when it finishes.","FILE DOCTOR",MessageBoxButtons.OK,MessageBoxIcon.Information);return;}
  // Only the view changes. Entries stamped at or before this moment are filtered out of later
  // refreshes, and history written afterwards still appears.
  clearedAt=DateTime.Now;showAllHistory=false;showAll.Visible=true;results.DataSource=null;progress.Value=0;status.Text=IdleStatus+"  (Screen cleared. History and archived originals are kept.)";RefreshHistory();
 }
 /// <summary>
 /// Each chosen file is queued with a fixed reason. The status reports how many files were
 /// selected; the return value of Queue is not checked here.
 /// </summary>
 void SelectFiles(){using(OpenFileDialog d=new OpenFileDialog{Filter="Supported audio|*.mp3;*.wav;*.wma;*.aac;*.m4a;*.flac;*.aiff;*.aif;*.ogg;*.opus",Multiselect=true}){if(d.ShowDialog(this)!=DialogResult.OK)return;foreach(string f in d.FileNames)service.Queue(f,"Manual File Doctor selection");status.Text=d.FileNames.Length+" file(s) queued.";}}
 /// <summary>
 /// The extension set matches the file dialog filter, compared without regard to case. The
 /// recursive enumeration is fully materialised before anything is queued, so an unreadable
 /// subfolder stops the scan with a message before any file is queued.
 /// </summary>
 void SelectFolder(){using(FolderBrowserDialog d=new FolderBrowserDialog{Description="Select an audio folder to analyze"}){if(d.ShowDialog(this)!=DialogResult.OK)return;HashSet<string>exts=new HashSet<string>(new[]{".mp3",".wav",".wma",".aac",".m4a",".flac",".aiff",".aif",".ogg",".opus"},StringComparer.OrdinalIgnoreCase);string[]files;try{files=Directory.EnumerateFiles(d.SelectedPath,"*.*",SearchOption.AllDirectories).Where(x=>exts.Contains(Path.GetExtension(x))).ToArray();}catch(Exception x){MessageBox.Show(this,x.Message,"FILE DOCTOR",MessageBoxButtons.OK,MessageBoxIcon.Warning);return;}foreach(string f in files)service.Queue(f,"Manual folder scan");status.Text=files.Length+" file(s) queued.";}}
 /// <summary>
 /// If no row is current, or the row is not a history record, nothing happens. busy is raised
 /// before the await and lowered in finally so CLEAR stays blocked until the repair ends.
 /// </summary>
 async Task RepairSelected(){if(!(results.CurrentRow?.DataBoundItem is FileDoctorResult result))return;if(MessageBox.Show(this,"Repair the selected file? The original will be archived before any validated replacement is installed.","FILE DOCTOR",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;busy++;try{status.Text="Repairing in background...";await service.RepairAsync(result.FilePath,"Manual repair");status.Text="Repair operation completed.";}finally{busy--;}}
 /// <summary>
 /// This runs a single chosen file through RunNowAsync and then refreshes history. Any exception is
 /// shown in a warning box and the status line.
 /// </summary>
 async Task RunNow(){using(OpenFileDialog d=new OpenFileDialog{Filter="Supported audio|*.mp3;*.wav;*.wma;*.aac;*.m4a;*.flac;*.aiff;*.aif;*.ogg;*.opus",Multiselect=false}){if(d.ShowDialog(this)!=DialogResult.OK)return;busy++;try{status.Text="RUNNING NOW: "+Path.GetFileName(d.FileName);await service.RunNowAsync(d.FileName,"Manual Run Now");RefreshHistory();}catch(Exception x){status.Text="RUN NOW failed; original preserved.";MessageBox.Show(this,x.Message,"FILE DOCTOR",MessageBoxButtons.OK,MessageBoxIcon.Warning);}finally{busy--;}}}
 /// <summary>
 /// The archived copy must exist before the user is asked to confirm, so a missing archive never
 /// reaches RestoreOriginalAsync.
 /// </summary>
 async Task RestoreSelected(){if(!(results.CurrentRow?.DataBoundItem is FileDoctorResult result))return;if(string.IsNullOrWhiteSpace(result.ArchivePath)||!File.Exists(result.ArchivePath)){MessageBox.Show(this,"No archived original is available for this history item.","FILE DOCTOR");return;}if(MessageBox.Show(this,"Restore the archived original to its former path? The current file will also be preserved in the archive.","FILE DOCTOR",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;busy++;try{status.Text="Restoring archived original...";await service.RestoreOriginalAsync(result);status.Text="Archived original restored.";}catch(Exception x){status.Text="Restore failed; files were preserved.";MessageBox.Show(this,x.Message,"FILE DOCTOR",MessageBoxButtons.OK,MessageBoxIcon.Warning);}finally{busy--;}}
 /// <summary>
 /// The folder is accepted only if a uniquely named probe file can be written and deleted in it. On
 /// any failure the profile and path box keep their old value.
 /// </summary>
 void BrowseArchive(){using(FolderBrowserDialog d=new FolderBrowserDialog{SelectedPath=ArchiveFolder(),Description="Select File Doctor archive folder"}){if(d.ShowDialog(this)!=DialogResult.OK)return;try{Directory.CreateDirectory(d.SelectedPath);string test=Path.Combine(d.SelectedPath,".write-test-"+Guid.NewGuid().ToString("N"));File.WriteAllText(test,"test");File.Delete(test);profileProvider().FileDoctorArchiveFolder=d.SelectedPath;archive.Text=d.SelectedPath;save();}catch(Exception x){MessageBox.Show(this,"That folder is not writable.\r\n\r\n"+x.Message,"FILE DOCTOR",MessageBoxButtons.OK,MessageBoxIcon.Warning);}}}
 /// <summary>
 /// The folder is created first so the shell open has a target even before anything has been
 /// archived. UseShellExecute lets the shell open the folder path.
 /// </summary>
 void OpenArchive(){string folder=ArchiveFolder();Directory.CreateDirectory(folder);Process.Start(new ProcessStartInfo(folder){UseShellExecute=true});}
 }
/// <summary>
/// Imports one audio file, analyzes it through the service, and shows the result as read-only
/// properties.
/// </summary>
public sealed class AudioInspectorControl:UserControl
{
 /// <summary>
 /// selectedPath holds the imported file and is null after CLEAR. analyzing blocks a second Analyze
 /// and blocks CLEAR while an analysis is awaited.
 /// </summary>
 readonly FileDoctorService service;readonly PropertyGrid details=new PropertyGrid();readonly Label status=new Label();string selectedPath;bool analyzing;
 const string IdleStatus="Import an audio file for independent analysis.";
 /// <summary>
 /// SEND TO FILE DOCTOR treats a false return from Queue as File Doctor being in OFF mode. OPEN
 /// FILE LOCATION passes /select with the quoted path to explorer so the file is highlighted.
 /// </summary>
 public AudioInspectorControl(FileDoctorService fileDoctor){service=fileDoctor;Dock=DockStyle.Fill;FlowLayoutPanel top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=48,Padding=new Padding(8)};Button import=Button("IMPORT AUDIO FILE");import.Click+=async(_,__)=>await Import();Button analyze=Button("ANALYZE");analyze.Click+=async(_,__)=>await Analyze();Button doctor=Button("SEND TO FILE DOCTOR");doctor.Click+=(_,__)=>{if(!File.Exists(selectedPath)){status.Text="Import and analyze an audio file first.";return;}bool queued=service.Queue(selectedPath,"Audio Inspector");status.Text=queued?"SENT TO FILE DOCTOR: "+Path.GetFileName(selectedPath):"FILE DOCTOR IS OFF. Select ANALYZE ONLY or AUTO REPAIR first.";};Button open=Button("OPEN FILE LOCATION");open.Click+=(_,__)=>{if(File.Exists(selectedPath))Process.Start(new ProcessStartInfo("explorer.exe","/select,\""+selectedPath+"\""){UseShellExecute=true});};Button clear=Button("CLEAR");clear.Click+=(_,__)=>{if(analyzing){MessageBox.Show(this,"The file is still being analyzed. CLEAR is available when it finishes.","AUDIO INSPECTOR",MessageBoxButtons.OK,MessageBoxIcon.Information);return;}selectedPath=null;details.SelectedObject=null;status.Text=IdleStatus;};new ToolTip().SetToolTip(clear,"Clears this screen only. The audio file is not changed or deleted.");top.Controls.AddRange(new Control[]{import,analyze,doctor,open,clear});status.Dock=DockStyle.Top;status.Height=28;status.Padding=new Padding(10,5,0,0);status.Text=IdleStatus;details.Dock=DockStyle.Fill;details.HelpVisible=true;details.ToolbarVisible=false;Controls.Add(details);Controls.Add(status);Controls.Add(top);}
 static Button Button(string text){return new Button{Text=text,AutoSize=true,Height=29,FlatStyle=FlatStyle.Flat,Tag="themeButton"};}
 /// <summary>
 /// A successful pick replaces selectedPath and starts analysis straight away. A cancelled dialog
 /// keeps the previous file.
 /// </summary>
 async Task Import(){using(OpenFileDialog d=new OpenFileDialog{Filter="Supported audio|*.mp3;*.wav;*.wma;*.aac;*.m4a;*.flac;*.aiff;*.aif;*.ogg;*.opus",Multiselect=false}){if(d.ShowDialog(this)==DialogResult.OK){selectedPath=d.FileName;await Analyze();}}}
 /// <summary>
 /// This returns without effect if the file is gone or an analysis is already running. The finally
 /// block resets analyzing even when AnalyzeAsync throws.
 /// </summary>
 async Task Analyze(){if(!File.Exists(selectedPath)||analyzing)return;analyzing=true;try{status.Text="Analyzing in background...";FileDoctorResult result=await service.AnalyzeAsync(selectedPath,"Audio Inspector");details.SelectedObject=new InspectorView(result);status.Text=result.Classification+": "+result.Diagnosis;}finally{analyzing=false;}}
 /// <summary>
 /// The PropertyGrid shows these read-only properties. For example, 245.6 seconds displays as
 /// 00:04:05, and a leading silence of 1.5 displays as "1.50 seconds". Metadata reads INCOMPLETE
 /// when either artist or title is blank.
 /// </summary>
 sealed class InspectorView{readonly FileDoctorResult r;public InspectorView(FileDoctorResult result){r=result;}public string Filename=>Path.GetFileName(r.FilePath);public string FilePath=>r.FilePath;public string Artist=>r.Artist;public string Title=>r.Title;public string Album=>r.Album;public uint Year=>r.Year;public string Duration=>TimeSpan.FromSeconds(r.DurationSeconds).ToString("hh\\:mm\\:ss");public int SampleRate=>r.SampleRate;public int Channels=>r.Channels;public string FileSize=>r.FileSize.ToString("N0")+" bytes";public string LeadingSilence=>r.LeadingSilenceSeconds.ToString("0.00")+" seconds";public string TrailingSilence=>r.TrailingSilenceSeconds.ToString("0.00")+" seconds";public string LongestInternalSilence=>r.LongestInternalSilenceSeconds.ToString("0.00")+" seconds";public string MetadataCondition=>string.IsNullOrWhiteSpace(r.Artist)||string.IsNullOrWhiteSpace(r.Title)?"INCOMPLETE":"READABLE";public string DecoderCondition=>r.Validation;public string Classification=>r.Classification;public string Diagnosis=>r.Diagnosis;}
}
}
