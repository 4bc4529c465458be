/*
 * Shows a modal editor for one scheduled event (SdlEvent) and writes the user's choices back into
 * that same object. The constructor builds the whole layout and then calls LoadEvent, which fills
 * every control from the event's string keys. LoadAdvanced and SaveAdvanced are mirror images for
 * the secondary options. Save validates the input, writes the keys back and sets DialogResult to
 * OK. The suggestion helpers compare start times against the other events in the passed schedule
 * and fill the hour, minute and weekday controls from the chosen slot. They also read a file's
 * duration through the Windows Shell, and none of this is written to the event.
 */
using System; using System.Windows.Forms; using System.IO; using System.Drawing; using System.Linq;
namespace RadioBossAssistant {
 internal sealed class EventForm : Form {
  /// <summary>
  /// The caller's event object, edited in place: Save calls ev.Set directly, so the caller sees the
  /// changes as soon as the dialog returns OK.
  /// </summary>
  readonly SdlEvent ev;
  /// <summary>
  /// Other events, read only by FindEmbeddedSuggestions to detect clashing start times. A null
  /// context becomes an empty list, so every slot is then open on every selected day.
  /// </summary>
  readonly System.Collections.Generic.List<SdlEvent> schedule;
  /// <summary>
  /// Position of ev inside schedule, skipped during clash checks. The default -1 matches no index,
  /// so no event is skipped.
  /// </summary>
  readonly int editingIndex;
  readonly TextBox source=new TextBox(), name=new TextBox(), group=new TextBox(), minute=new TextBox(), second=new TextBox(), fillers=new TextBox();
  readonly CheckedListBox hours=new CheckedListBox();
  readonly CheckBox enabled=new CheckBox(), immediate=new CheckBox(), enqueue=new CheckBox(), clear=new CheckBox(), overlay=new CheckBox(), useFillers=new CheckBox();
  readonly Button fillerBrowse=new Button();
  /// <summary>
  /// Index 0 is Sunday through 6 for Saturday, the same order as the characters of the "Days"
  /// string that LoadEvent reads and Save writes.
  /// </summary>
  readonly CheckBox[] days=new CheckBox[7];
  readonly ComboBox expirationMode=new ComboBox(), insertType=new ComboBox(), waitAction=new ComboBox();
  readonly DateTimePicker expirationDate=new DateTimePicker();
  readonly CheckBox durationOn=new CheckBox(), repeatOn=new CheckBox(), repeatLimitOn=new CheckBox(), maxWaitOn=new CheckBox(), startEarlier=new CheckBox(), shuffleOn=new CheckBox(), pauseOn=new CheckBox(), priorityRelay=new CheckBox();
  readonly NumericUpDown durationSeconds=new NumericUpDown(), repeatMinutes=new NumericUpDown(), repeatCount=new NumericUpDown(), waitMinutes=new NumericUpDown(), waitSeconds=new NumericUpDown(), overlayLevel=new NumericUpDown();
  readonly RadioButton hoursMode=new RadioButton(), singleMode=new RadioButton();
  readonly DateTimePicker singleTime=new DateTimePicker();
  readonly ComboBox suggestedTimes=new ComboBox();
  /// <summary>
  /// These two values only feed the suggestion search and are never written to the event.
  /// </summary>
  readonly NumericUpDown suggestedDuration=new NumericUpDown(), suggestedBuffer=new NumericUpDown();

  /// <summary>
  /// OK has no DialogResult of its own. Save sets it only after validation passes, while Cancel
  /// closes through its preset DialogResult.Cancel.
  /// </summary>
  public EventForm(SdlEvent e, System.Collections.Generic.List<SdlEvent> context=null, int currentIndex=-1){
   ev=e; schedule=context??new System.Collections.Generic.List<SdlEvent>(); editingIndex=currentIndex;
   Text="RB-ASSISTANT 1.3 — Scheduled Event"; Width=1040; Height=900; StartPosition=FormStartPosition.CenterParent; MinimumSize=new Size(940,780); Font=new Font("Segoe UI",9f); AutoScaleMode=AutoScaleMode.Dpi;
   // If icon extraction throws, the error is swallowed and the form keeps its default icon.
   try {Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);} catch {}
   // The rows are the file row (82 px), the time and options columns that take the remaining
   // height, task information (112 px) and the button bar (55 px).
   var table=new TableLayoutPanel{Dock=DockStyle.Fill, Padding=new Padding(12), ColumnCount=2, ColumnStyles={new ColumnStyle(SizeType.Percent,50),new ColumnStyle(SizeType.Percent,50)}, RowCount=4, RowStyles={new RowStyle(SizeType.Absolute,82),new RowStyle(SizeType.Percent,100),new RowStyle(SizeType.Absolute,112),new RowStyle(SizeType.Absolute,55)}};
   var fileGroup=new GroupBox{Text="Playlist / track filename or command",Dock=DockStyle.Fill};
   var row=new FlowLayoutPanel{Dock=DockStyle.Fill};
   source.Width=650; var browse=new Button{Text="Browse…"}; browse.Click+=Browse; var bat=new Button{Text="BAT file…"}; bat.Click+=Bat;
   row.Controls.Add(source); row.Controls.Add(browse); row.Controls.Add(bat); fileGroup.Controls.Add(row); table.SetColumnSpan(fileGroup,2); table.Controls.Add(fileGroup,0,0);
   var timeGroup=new GroupBox{Text="Time and day",Dock=DockStyle.Fill};
   var timePanel=new FlowLayoutPanel{FlowDirection=FlowDirection.TopDown,WrapContents=false,Dock=DockStyle.Fill,AutoScroll=true,Padding=new Padding(6)};
   hoursMode.Text="Hours"; singleMode.Text="Single time";
   // The two buttons sit in different rows, so each clears the other when it is checked.
   hoursMode.CheckedChanged+=(sx,ex)=>{if(hoursMode.Checked)singleMode.Checked=false;}; singleMode.CheckedChanged+=(sx,ex)=>{if(singleMode.Checked)hoursMode.Checked=false;};
   var minuteRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false,Controls={hoursMode,new Label{Text="Minutes",AutoSize=true,Padding=new Padding(20,4,0,0)}}}; minute.Width=58; minuteRow.Controls.Add(minute);
   minuteRow.Controls.Add(new Label{Text="Seconds",AutoSize=true,Padding=new Padding(12,4,0,0)}); second.Width=58; minuteRow.Controls.Add(second); timePanel.Controls.Add(minuteRow);
   // The items are added in hour order, so an item's index equals its hour. Save and
   // ApplyEmbeddedSuggestion rely on this to map CheckedIndices straight onto positions in the
   // 24-character Hours string.
   hours.Height=205; hours.Width=410; hours.MultiColumn=true; hours.ColumnWidth=62; for(int x=0;x<24;x++) hours.Items.Add(x.ToString("00")); timePanel.Controls.Add(hours);
   var spec=new FlowLayoutPanel{AutoSize=true,WrapContents=false,Controls={singleMode}};
   singleTime.Format=DateTimePickerFormat.Time; singleTime.ShowUpDown=true; singleTime.Width=110; spec.Controls.Add(singleTime); timePanel.Controls.Add(spec);
   var dayPanel=new FlowLayoutPanel(); string[] names={"Su","Mo","Tu","We","Th","Fr","Sa"};
   for(int x=0;x<7;x++){days[x]=new CheckBox{Text=names[x],AutoSize=true};dayPanel.Controls.Add(days[x]);} timePanel.Controls.Add(new Label{Text="Days of the week",AutoSize=true}); timePanel.Controls.Add(dayPanel);
   var estimateRow=new FlowLayoutPanel{AutoSize=true,WrapContents=true};
   suggestedDuration.Minimum=1; suggestedDuration.Maximum=720; suggestedDuration.Value=30; suggestedDuration.Width=58;
   suggestedBuffer.Minimum=0; suggestedBuffer.Maximum=120; suggestedBuffer.Value=10; suggestedBuffer.Width=52;
   // Passing true reports success or failure in a message box. LoadEvent and Browse call it with
   // false so they stay silent.
   var readLength=new Button{Text="Read from file",Width=95}; readLength.Click+=(sx,ex)=>ReadProgramLength(true);
   var findEmbedded=new Button{Text="Find open times",Width=110}; findEmbedded.Click+=FindEmbeddedSuggestions;
   estimateRow.Controls.Add(new Label{Text="Approx. program length (min)",AutoSize=true,Padding=new Padding(0,5,0,0)});
   estimateRow.Controls.Add(suggestedDuration); estimateRow.Controls.Add(readLength);
   estimateRow.Controls.Add(new Label{Text="Buffer",AutoSize=true,Padding=new Padding(8,5,0,0)}); estimateRow.Controls.Add(suggestedBuffer); estimateRow.Controls.Add(findEmbedded);
   timePanel.Controls.Add(estimateRow);
   // FindEmbeddedSuggestions sets SelectedIndex to 0 after filling the list, which fires this
   // handler and applies the best slot at once.
   suggestedTimes.DropDownStyle=ComboBoxStyle.DropDownList; suggestedTimes.Width=410; suggestedTimes.SelectedIndexChanged+=ApplyEmbeddedSuggestion;
   timeGroup.Controls.Add(timePanel); table.Controls.Add(timeGroup,0,1);
   var optionsGroup=new GroupBox{Text="Options",Dock=DockStyle.Fill}; var optionsPanel=new FlowLayoutPanel{FlowDirection=FlowDirection.TopDown,WrapContents=false,Dock=DockStyle.Fill,AutoScroll=true};
   enabled.Text="Enabled event"; immediate.Text="Run scheduled launch without waiting for current track"; enqueue.Text="Queue after scheduled tracks"; clear.Text="Clear / replace playlist"; overlay.Text="Overlay playback"; useFillers.Text="Insert sweeper"; optionsPanel.Controls.Add(enabled); optionsPanel.Controls.Add(immediate); optionsPanel.Controls.Add(enqueue); optionsPanel.Controls.Add(clear);
   // Index 1 is stored as DoNotMarkAsScheduled="1", and index 0 as "0".
   var typeRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; typeRow.Controls.Add(new Label{Text="Insert as",AutoSize=true,Padding=new Padding(0,5,0,0)}); insertType.DropDownStyle=ComboBoxStyle.DropDownList; insertType.Width=185; insertType.Items.AddRange(new object[]{"Scheduled tracks","Regular music tracks"}); typeRow.Controls.Add(insertType); optionsPanel.Controls.Add(typeRow);
   startEarlier.Text="Start earlier to make it end at Start Time"; shuffleOn.Text="Shuffle playlist before inserting"; optionsPanel.Controls.Add(startEarlier); optionsPanel.Controls.Add(shuffleOn); optionsPanel.Controls.Add(useFillers);
   optionsPanel.Controls.Add(new Label{Text="Sweeper folder",AutoSize=true});
   var fillerRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; fillers.Width=320; fillerBrowse.Text="Browse…"; fillerBrowse.Width=82; fillerBrowse.Click+=BrowseFillers; fillerRow.Controls.Add(fillers); fillerRow.Controls.Add(fillerBrowse); optionsPanel.Controls.Add(fillerRow);
   useFillers.CheckedChanged+=(sx,ex)=>UpdateFillerControls();
   optionsPanel.Controls.Add(overlay);
   var levelRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false};
   levelRow.Controls.Add(new Label{Text="Overlay playlist level",AutoSize=true,Padding=new Padding(0,5,0,0)});
   // Stored as the MuteLev key. LoadAdvanced uses 50 when the key is missing or not a number.
   overlayLevel.Minimum=0; overlayLevel.Maximum=100; overlayLevel.Width=58; levelRow.Controls.Add(overlayLevel);
   levelRow.Controls.Add(new Label{Text="%",AutoSize=true,Padding=new Padding(0,5,0,0)}); optionsPanel.Controls.Add(levelRow);
   pauseOn.Text="Pause playlist while event is playing"; priorityRelay.Text="Priority over relay"; optionsPanel.Controls.Add(pauseOn); optionsPanel.Controls.Add(priorityRelay);
   optionsPanel.Controls.Add(new Label{Text="Expiration and limits",AutoSize=true,Font=new Font("Segoe UI",9f,FontStyle.Bold),Padding=new Padding(0,10,0,0)});
   // The three entries map to the DelTaskUseDate/DelTask pair: 0 is off/off, 1 is on/off and 2 is
   // on/on.
   var expRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; expirationMode.DropDownStyle=ComboBoxStyle.DropDownList; expirationMode.Width=145; expirationMode.Items.AddRange(new object[]{"No expiration","Disable event","Delete event"}); expirationDate.Format=DateTimePickerFormat.Short; expirationDate.Width=105; expRow.Controls.Add(expirationMode); expRow.Controls.Add(expirationDate); optionsPanel.Controls.Add(expRow);
   // The value is in seconds, up to 86400, one full day.
   var lengthRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; durationOn.Text="Duration limit"; durationSeconds.Minimum=0; durationSeconds.Maximum=86400; durationSeconds.Width=72; lengthRow.Controls.Add(durationOn); lengthRow.Controls.Add(durationSeconds); lengthRow.Controls.Add(new Label{Text="sec",AutoSize=true,Padding=new Padding(0,5,0,0)}); optionsPanel.Controls.Add(lengthRow);
   optionsPanel.Controls.Add(new Label{Text="Repeat",AutoSize=true,Font=new Font("Segoe UI",9f,FontStyle.Bold),Padding=new Padding(0,8,0,0)});
   var repeatRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; repeatOn.Text="Repeat every"; repeatMinutes.Minimum=1; repeatMinutes.Maximum=1440; repeatMinutes.Width=58; repeatRow.Controls.Add(repeatOn); repeatRow.Controls.Add(repeatMinutes); repeatRow.Controls.Add(new Label{Text="min",AutoSize=true,Padding=new Padding(0,5,0,0)});
   repeatLimitOn.Text="no more than"; repeatCount.Minimum=1; repeatCount.Maximum=999; repeatCount.Width=52; repeatRow.Controls.Add(repeatLimitOn); repeatRow.Controls.Add(repeatCount); repeatRow.Controls.Add(new Label{Text="times",AutoSize=true,Padding=new Padding(0,5,0,0)}); optionsPanel.Controls.Add(repeatRow);
   optionsPanel.Controls.Add(new Label{Text="Waiting options",AutoSize=true,Font=new Font("Segoe UI",9f,FontStyle.Bold),Padding=new Padding(0,8,0,0)});
   // Minutes and seconds are stored together as one MaxTimeWaitSec total, so seconds stop at 59.
   var waitRow=new FlowLayoutPanel{AutoSize=true,WrapContents=false}; maxWaitOn.Text="Maximum queue wait"; waitMinutes.Minimum=0; waitMinutes.Maximum=1440; waitMinutes.Width=52; waitSeconds.Minimum=0; waitSeconds.Maximum=59; waitSeconds.Width=48; waitAction.DropDownStyle=ComboBoxStyle.DropDownList; waitAction.Width=80; waitAction.Items.AddRange(new object[]{"Delete","Play"});
   waitRow.Controls.Add(maxWaitOn); waitRow.Controls.Add(waitMinutes); waitRow.Controls.Add(new Label{Text="min",AutoSize=true,Padding=new Padding(0,5,0,0)}); waitRow.Controls.Add(waitSeconds); waitRow.Controls.Add(new Label{Text="sec",AutoSize=true,Padding=new Padding(0,5,0,0)}); waitRow.Controls.Add(waitAction); optionsPanel.Controls.Add(waitRow);
   optionsPanel.Controls.Add(new Label{Text="Suggested open time",AutoSize=true,Font=new Font("Segoe UI",9f,FontStyle.Bold),Padding=new Padding(0,12,0,0)});
   optionsPanel.Controls.Add(new Label{Text="Selecting a suggestion updates hours, minutes, seconds and available weekdays.",AutoSize=true});
   var bufferHelpToolTip=new ToolTip();
   string programLengthHelp="Approximate program length is used only to calculate suggested open times. It is not saved to the SDL and does not limit playback.";
   bufferHelpToolTip.SetToolTip(suggestedDuration,programLengthHelp);
   bufferHelpToolTip.SetToolTip(readLength,"Read the selected audio file's duration and round up to whole minutes. Not saved to the SDL.");
   const string bufferHelp="Buffer is extra safety time before and after a suggested program. Example: a 30-minute program with a 10-minute buffer protects 10 minutes before, the 30-minute program, and 10 minutes afterward. Buffer is used only for suggestions and is not written to the SDL.";
   bufferHelpToolTip.SetToolTip(suggestedBuffer,bufferHelp);
   var bufferHelpButton=new Button { Text="?", Width=28, Height=24 };
   bufferHelpButton.Click += (sx, ex) => MessageBox.Show(bufferHelp, "What does Buffer mean?", MessageBoxButtons.OK, MessageBoxIcon.Information);
   estimateRow.Controls.Add(bufferHelpButton); bufferHelpToolTip.SetToolTip(bufferHelpButton, bufferHelp);
   optionsPanel.Controls.Add(estimateRow); optionsPanel.Controls.Add(suggestedTimes);
   optionsGroup.Controls.Add(optionsPanel); table.Controls.Add(optionsGroup,1,1);
   var identity=new GroupBox{Text="Task information",Dock=DockStyle.Fill}; var identityTable=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,ColumnStyles={new ColumnStyle(SizeType.Absolute,90),new ColumnStyle(SizeType.Percent,100)},Controls={{new Label{Text="Task name",AutoSize=true},0,0}}};
   name.Dock=DockStyle.Top; identityTable.Controls.Add(name,1,0); identityTable.Controls.Add(new Label{Text="Group",AutoSize=true},0,1); group.Dock=DockStyle.Top; identityTable.Controls.Add(group,1,1); identity.Controls.Add(identityTable); table.SetColumnSpan(identity,2); table.Controls.Add(identity,0,2);
   // With RightToLeft flow, OK is added first and so sits at the far right, with Cancel to its
   // left.
   var buttons=new FlowLayoutPanel{FlowDirection=FlowDirection.RightToLeft,Dock=DockStyle.Fill}; var ok=new Button{Text="OK",Width=90}; var cancel=new Button{Text="Cancel",DialogResult=DialogResult.Cancel,Width=90}; buttons.Controls.Add(ok); buttons.Controls.Add(cancel); table.SetColumnSpan(buttons,2); table.Controls.Add(buttons,0,3);
   // AcceptButton makes Enter trigger Save, and CancelButton makes Escape close with Cancel.
   Controls.Add(table); AcceptButton=ok; CancelButton=cancel; ok.Click+=Save;
   LoadEvent();
  }
  /// <summary>
  /// Days is padded to seven characters, so "101" becomes "1010000" and checks Su and Tu. A shorter
  /// Hours string leaves the later hours unchecked. Any TimeType other than "1" selects single-time
  /// mode. An unparsable DateTime leaves the picker at its default, and only the time of day is
  /// kept. The silent length read at the end pre-fills the suggestion duration when source names an
  /// existing file.
  /// </summary>
  void LoadEvent(){source.Text=ev.Get("FileName"); name.Text=ev.Get("TaskName"); group.Text=ev.Get("GroupName"); enabled.Checked=ev.Bool("EnabledEvent"); immediate.Checked=ev.Bool("Immediately"); enqueue.Checked=ev.Bool("Enqueue"); clear.Checked=ev.Bool("ClearPlaylist"); overlay.Checked=ev.Bool("Above"); useFillers.Checked=ev.Bool("UseFillers"); fillers.Text=ev.Get("FillersSource"); UpdateFillerControls(); var d=ev.Get("Days","0000000").PadRight(7,'0'); for(int i=0;i<7;i++)days[i].Checked=d[i]=='1'; hoursMode.Checked=ev.Get("TimeType")=="1"; singleMode.Checked=!hoursMode.Checked; string h=ev.Get("Hours"); for(int i=0;i<24&&i<h.Length;i++)hours.SetItemChecked(i,h[i]=='1'); minute.Text=ev.Get("Minutes","0"); second.Text=ev.Get("Seconds","0"); DateTime dt; if(DateTime.TryParse(ev.Get("DateTime"),out dt))singleTime.Value=DateTime.Today.Add(dt.TimeOfDay); LoadAdvanced(); ReadProgramLength(false); }
  /// <summary>
  /// Returns the fallback when the key is missing or not an integer, so a missing value never
  /// throws.
  /// </summary>
  int IntValue(string key,int fallback=0){int v;return int.TryParse(ev.Get(key),out v)?v:fallback;}
  /// <summary>
  /// Setting NumericUpDown.Value outside Minimum..Maximum throws ArgumentOutOfRangeException, so
  /// stored values are clamped first. For example, RepeatPeriod 0 shows as 1, and DurationLimit
  /// 90000 shows as 86400.
  /// </summary>
  void SetNumeric(NumericUpDown box,int value){box.Value=Math.Max(box.Minimum,Math.Min(box.Maximum,value));}
  /// <summary>
  /// Expiration is set to 0 whenever DelTaskUseDate is off, whatever DelTask holds. The wait total
  /// is split, so 125 seconds shows as 2 min 5 sec. An unparsable DelTaskTime leaves the date
  /// picker unchanged.
  /// </summary>
  void LoadAdvanced(){ insertType.SelectedIndex=ev.Bool("DoNotMarkAsScheduled")?1:0; startEarlier.Checked=ev.Bool("StartEarlier"); shuffleOn.Checked=ev.Bool("Shuffle"); pauseOn.Checked=ev.Bool("PausePlaylist"); priorityRelay.Checked=ev.Bool("OverrideRelay"); SetNumeric(overlayLevel,IntValue("MuteLev",50)); expirationMode.SelectedIndex=ev.Bool("DelTaskUseDate")?(ev.Bool("DelTask")?2:1):0; DateTime exp; if(DateTime.TryParse(ev.Get("DelTaskTime"),out exp))expirationDate.Value=exp; durationOn.Checked=ev.Bool("IsDurationLimit"); SetNumeric(durationSeconds,IntValue("DurationLimit",0)); repeatOn.Checked=ev.Bool("Repeat"); SetNumeric(repeatMinutes,IntValue("RepeatPeriod",10)); repeatLimitOn.Checked=ev.Bool("RepeatLimit"); SetNumeric(repeatCount,IntValue("RepeatCount",1)); maxWaitOn.Checked=ev.Bool("MaxTimeWaitOn"); int waitTotal=IntValue("MaxTimeWaitSec",0); SetNumeric(waitMinutes,waitTotal/60); SetNumeric(waitSeconds,waitTotal%60); waitAction.SelectedIndex=ev.Get("WaitAction")=="1"?1:0; }
  /// <summary>
  /// Inverse of LoadAdvanced, with flags written as "1"/"0". DelTaskTime is written even under "No
  /// expiration". The wait is recombined, so 2 min 5 sec is stored as 125. Values clamped on load
  /// are saved in their clamped form.
  /// </summary>
  void SaveAdvanced(){ ev.Set("DoNotMarkAsScheduled",insertType.SelectedIndex==1?"1":"0"); ev.Set("StartEarlier",startEarlier.Checked?"1":"0"); ev.Set("Shuffle",shuffleOn.Checked?"1":"0"); ev.Set("PausePlaylist",pauseOn.Checked?"1":"0"); ev.Set("OverrideRelay",priorityRelay.Checked?"1":"0"); ev.Set("MuteLev",((int)overlayLevel.Value).ToString()); ev.Set("DelTaskUseDate",expirationMode.SelectedIndex>0?"1":"0"); ev.Set("DelTask",expirationMode.SelectedIndex==2?"1":"0"); ev.Set("DelTaskTime",expirationDate.Value.ToString("yyyy-MM-dd HH:mm:ss")); ev.Set("IsDurationLimit",durationOn.Checked?"1":"0"); ev.Set("DurationLimit",((int)durationSeconds.Value).ToString()); ev.Set("Repeat",repeatOn.Checked?"1":"0"); ev.Set("RepeatPeriod",((int)repeatMinutes.Value).ToString()); ev.Set("RepeatLimit",repeatLimitOn.Checked?"1":"0"); ev.Set("RepeatCount",((int)repeatCount.Value).ToString()); ev.Set("MaxTimeWaitOn",maxWaitOn.Checked?"1":"0"); ev.Set("MaxTimeWaitSec",((int)(waitMinutes.Value*60+waitSeconds.Value)).ToString()); ev.Set("WaitAction",waitAction.SelectedIndex==1?"1":"0"); }
  /// <summary>
  /// Runs on load and on every toggle, so the folder box and its Browse button are usable only
  /// while sweepers are on.
  /// </summary>
  void UpdateFillerControls(){ fillers.Enabled=useFillers.Checked; fillerBrowse.Enabled=useFillers.Checked; }
  /// <summary>
  /// The dialog opens at the typed folder only if it exists. Cancelling leaves the text as it was.
  /// </summary>
  void BrowseFillers(object sender,EventArgs e){using(var d=new FolderBrowserDialog{Description="Select the folder containing sweeper audio"}){if(Directory.Exists(fillers.Text))d.SelectedPath=fillers.Text;if(d.ShowDialog()==DialogResult.OK)fillers.Text=d.SelectedPath;}}
  /// <summary>
  /// One suggested slot. ToString supplies the combo box text: a slot at 14:30, open on Monday and
  /// Wednesday with Duration 30, reads "Mo We at 2:30 PM — open for 30 min", with the AM/PM marker
  /// taken from the current culture. Distance is kept only for sorting.
  /// </summary>
  sealed class EmbeddedSuggestion{public TimeSpan Time;public bool[] FreeDays;public int DayCount,Duration;public double Distance;public override string ToString(){string[] names={"Su","Mo","Tu","We","Th","Fr","Sa"};var daysOpen=new System.Collections.Generic.List<string>();for(int d=0;d<7;d++)if(FreeDays[d])daysOpen.Add(names[d]);return string.Join(" ",daysOpen.ToArray())+" at "+DateTime.Today.Add(Time).ToString("h:mm tt")+" — open for "+Duration+" min";}}
  /// <summary>
  /// Suggests start times on a 5-minute grid over the day, for the checked weekdays or all seven if
  /// none is checked. A slot is open on a day when no other enabled event for that day has a start
  /// time in [t-buffer, t+duration+buffer], counted around midnight. Example: t=600 (10:00), duration
  /// 30, buffer 10 blocks starts from 9:50 to 10:40 inclusive. The event being edited (editingIndex)
  /// is skipped so it never blocks its own slot. Only start times of other events are compared, not their lengths.
  /// Results put slots open on the most days first, then the ones nearest the current first checked
  /// hour and minute, capped at 30.
  /// </summary>
  void FindEmbeddedSuggestions(object sender,EventArgs args){ suggestedTimes.Items.Clear(); var selectedDays=new bool[7]; bool any=false; for(int i=0;i<7;i++){selectedDays[i]=days[i].Checked;any|=selectedDays[i];} if(!any)for(int i=0;i<7;i++)selectedDays[i]=true; int currentHour=0; foreach(int h in hours.CheckedIndices) { currentHour=h; break; } int curr; int.TryParse(minute.Text,out curr); double current=currentHour*60+Math.Max(0,Math.Min(59,curr)); int duration=(int)suggestedDuration.Value; int buffer=(int)suggestedBuffer.Value; var candidates=new System.Collections.Generic.List<EmbeddedSuggestion>(); for(int t=0;t<1440;t+=5) { var free=new bool[7]; int freeCount=0; for(int day=0;day<7;day++){ if(!selectedDays[day]) continue; bool dayFree=true; for(int e=0;e<schedule.Count;e++){ if(!dayFree)break; if(e==editingIndex || !schedule[e].Bool("EnabledEvent")) continue; var eventDays=schedule[e].Get("Days","0000000").PadRight(7,'0'); if(eventDays[day]!='1') continue; foreach(TimeSpan est in schedule[e].Times()){ double after=((est.TotalMinutes-t)%1440+1440)%1440; if(after>=1440-buffer || after<=duration+buffer){dayFree=false;break;} } } free[day]=dayFree; if(dayFree)freeCount++; } if(freeCount==0)continue; double distance=Math.Abs(t-current); distance=Math.Min(distance,1440-distance); candidates.Add(new EmbeddedSuggestion{Time=TimeSpan.FromMinutes(t),FreeDays=free,DayCount=freeCount,Distance=distance,Duration=duration}); } foreach(var item in candidates.OrderByDescending(x=>x.DayCount).ThenBy(x=>x.Distance).Take(30))suggestedTimes.Items.Add(item); if(suggestedTimes.Items.Count==0)MessageBox.Show("No open time was found with this duration and buffer. Try a shorter duration, smaller buffer, or different weekdays.","Suggested times"); else suggestedTimes.SelectedIndex=0; }
  /// <summary>
  /// Returns when nothing is selected, for example after the list is cleared. Otherwise it checks
  /// exactly one hour, so 14:30 leaves only 14 checked and sets minute "30" and second "0". It
  /// switches to hours mode, whose handler unchecks single-time, and replaces the weekday boxes
  /// with the days on which the slot was free.
  /// </summary>
  void ApplyEmbeddedSuggestion(object sender,EventArgs args){ var item=suggestedTimes.SelectedItem as EmbeddedSuggestion; if(item == null)return; for(int i=0;i<24;i++)hours.SetItemChecked(i,i==item.Time.Hours); minute.Text=item.Time.Minutes.ToString("00"); second.Text="0"; hoursMode.Checked=true; for(int d=0;d<7;d++)days[d].Checked=item.FreeDays[d]; }
  /// <summary>
  /// Validation returns before DialogResult is set to OK, so the dialog stays open. Every check runs
  /// before ev is written, so a refused and then cancelled edit leaves the event unchanged.
  /// UseDaysOfWeek is always written as "1".
  /// </summary>
  void Save(object s,EventArgs e){if(String.IsNullOrWhiteSpace(name.Text)){MessageBox.Show("Enter a task name.");DialogResult=DialogResult.None;return;}if(String.IsNullOrWhiteSpace(source.Text)){MessageBox.Show("Choose a file or enter a command.");DialogResult=DialogResult.None;return;}
// The hours mask starts as 24 '0' characters. m and sec stay 0 and are not used in single-time
// mode.
char[] h=new string('0',24).ToCharArray(); int m=0,sec=0;
// Checking hours 06 and 18 sets '1' at positions 6 and 18. An empty mask stops the save and keeps
// the dialog open.
if(hoursMode.Checked){foreach(int i in hours.CheckedIndices)h[i]='1';if(!h.Contains('1')){MessageBox.Show("Select at least one hour.");DialogResult=DialogResult.None;return;}
 // Only hours mode is range-checked here, because the single-time picker always holds a valid
 // time.
 if(!int.TryParse(minute.Text,out m)||m<0||m>59||!int.TryParse(second.Text,out sec)||sec<0||sec>59){MessageBox.Show("Minutes and seconds must be 0–59.");DialogResult=DialogResult.None;return;}}
// Days is rebuilt in Su..Sa order, so Mo and Fr give "0100010". Text fields are trimmed before
// storing.
ev.Set("FileName",source.Text.Trim());ev.Set("TaskName",name.Text.Trim());ev.Set("GroupName",group.Text.Trim());ev.Set("EnabledEvent",enabled.Checked?"1":"0");ev.Set("Immediately",immediate.Checked?"1":"0");ev.Set("Enqueue",enqueue.Checked?"1":"0");ev.Set("ClearPlaylist",clear.Checked?"1":"0");ev.Set("Above",overlay.Checked?"1":"0");ev.Set("UseFillers",useFillers.Checked?"1":"0");ev.Set("FillersSource",fillers.Text.Trim());ev.Set("Days",new string(days.Select(x=>x.Checked?'1':'0').ToArray()));ev.Set("UseDaysOfWeek","1");SaveAdvanced();
if(hoursMode.Checked){
 // Minutes are padded to two digits ("05"), while seconds are not ("5"). The DateTime key is left
 // as it was in this branch.
 ev.Set("Hours",new string(h));ev.Set("Minutes",m.ToString("00"));ev.Set("Seconds",sec.ToString());ev.Set("TimeType","1");}
else{DateTime dt=DateTime.Today.Add(singleTime.Value.TimeOfDay);ev.Set("DateTime",dt.ToString("yyyy-MM-dd HH:mm:ss"));ev.Set("Hours","");ev.Set("Minutes","");ev.Set("Seconds","");ev.Set("TimeType","0");}DialogResult=DialogResult.OK;}
  /// <summary>
  /// After a pick, the length is re-read silently so the suggestion duration follows the chosen
  /// file.
  /// </summary>
  void Browse(object s,EventArgs e){using(var d=new OpenFileDialog{Filter="Audio / playlist|*.mp3;*.wav;*.m3u;*.m3u8;*.ogg;*.flac|All files|*.*"})if(d.ShowDialog()==DialogResult.OK){source.Text=d.FileName;ReadProgramLength(false);}}
  /// <summary>
  /// Surrounding quotes are trimmed so a quoted path is still found. A "run \"…\"" command from Bat
  /// is not an existing file, so it returns here, and only the button path shows a message.
  /// </summary>
  void ReadProgramLength(bool showMessage){ string file=source.Text.Trim().Trim('"'); if(!File.Exists(file)) { if(showMessage)MessageBox.Show("Select an existing audio file first.","Program length"); return; }
   // The duration is read through the late-bound Shell.Application COM object.
   // System.Media.Duration is in 100-ns ticks, so 600,000,000 ticks make one minute, and the
   // result is rounded up: 30 min 1 s (18,010,000,000 ticks) becomes 31. Any failure along the
   // chain, such as a null folder or item, falls to the catch, and SetNumeric keeps the result
   // within 1..720.
   try { Type t=Type.GetTypeFromProgID("Shell.Application"); object shell=Activator.CreateInstance(t); object folder=t.InvokeMember("NameSpace",System.Reflection.BindingFlags.InvokeMethod,null,shell,new object[]{Path.GetDirectoryName(file)}); object item=folder.GetType().InvokeMember("ParseName",System.Reflection.BindingFlags.InvokeMethod,null,folder,new object[]{Path.GetFileName(file)}); object value=item.GetType().InvokeMember("ExtendedProperty",System.Reflection.BindingFlags.InvokeMethod,null,item,new object[]{"System.Media.Duration"}); long ticks=value==null?0:Convert.ToInt64(value); if(ticks<=0){ if(showMessage)MessageBox.Show("Windows could not read the duration of this file. Enter an approximate length manually.","Program length"); return; } int minutes=(int)Math.Ceiling(ticks/600000000.0); SetNumeric(suggestedDuration,minutes); if(showMessage)MessageBox.Show("Approximate program length set to "+minutes+" minute(s).\n\nThis value is used only for suggestions and is not saved to the SDL.","Program length"); }
   catch { if(showMessage)MessageBox.Show("Windows could not read the duration of this file. Enter an approximate length manually.","Program length"); }
  }
  /// <summary>
  /// The path is wrapped in quotes after "run" so spaces survive. The task name is replaced only
  /// when empty or "NEW EVENT", so picking nightly.bat gives "RUN NIGHTLY".
  /// </summary>
  void Bat(object s,EventArgs e){using(var d=new OpenFileDialog{Filter="Batch files (*.bat;*.cmd)|*.bat;*.cmd|All files|*.*"})if(d.ShowDialog()==DialogResult.OK){source.Text="run \""+d.FileName+"\"";if(name.Text==""||name.Text=="NEW EVENT")name.Text="RUN "+Path.GetFileNameWithoutExtension(d.FileName).ToUpperInvariant();}}
 }
}
