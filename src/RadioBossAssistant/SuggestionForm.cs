using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RadioBossAssistant {
internal sealed class SuggestionForm:Form{
 readonly List<SdlEvent> all; readonly int selected; readonly SdlEvent target; readonly ListBox list=new ListBox(); readonly NumericUpDown duration=new NumericUpDown(),buffer=new NumericUpDown(); readonly DateTimePicker preferred=new DateTimePicker();
 public SuggestionForm(List<SdlEvent> events,int index){all=events;selected=index;target=events[index];Text="Suggested Times — "+target.Name;Width=720;Height=520;StartPosition=FormStartPosition.CenterParent;var top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=72,Padding=new Padding(8)};
 // Starts from the event's first time, or noon when it has none.
 preferred.Format=DateTimePickerFormat.Time;preferred.ShowUpDown=true;preferred.Width=95;preferred.Value=DateTime.Today.Add(target.Times().Count>0?target.Times()[0]:new TimeSpan(12,0,0));
 duration.Minimum=1;duration.Maximum=720;duration.Value=30;duration.Width=65;buffer.Minimum=0;buffer.Maximum=120;buffer.Value=10;buffer.Width=55;var recalc=new Button{Text="Find times",Width=90};recalc.Click+=(s,e)=>Rebuild();
 top.Controls.Add(new Label{Text="Preferred",AutoSize=true,Padding=new Padding(0,7,0,0)});top.Controls.Add(preferred);top.Controls.Add(new Label{Text="Estimated duration (min)",AutoSize=true,Padding=new Padding(8,7,0,0)});top.Controls.Add(duration);top.Controls.Add(new Label{Text="Buffer",AutoSize=true,Padding=new Padding(8,7,0,0)});top.Controls.Add(buffer);top.Controls.Add(recalc);list.Dock=DockStyle.Fill;
 var bottom=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=70,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(8)};var apply=new Button{Text="Apply time",Width=100};var close=new Button{Text="Close",Width=90};apply.Click+=Apply;close.Click+=(s,e)=>Close();
 bottom.Controls.Add(close);bottom.Controls.Add(apply);bottom.Controls.Add(new Label{Text="Suggestions avoid other SDL launches for the estimated duration plus buffer. Queue behavior still matters.",AutoSize=true,Padding=new Padding(0,7,20,0)});Controls.Add(list);Controls.Add(bottom);Controls.Add(top);Rebuild();}
 /// <summary>
 /// Scans every five minutes of the day. A slot is rejected when any other enabled event sharing at
 /// least one day launches between buffer minutes before it and duration plus buffer minutes after
 /// it, counted around midnight. With duration 30 and buffer 10, a slot at 600 is blocked by launches
 /// from 590 to 640, and a slot at 1420 by launches from 1410 to 20. The
 /// score is the distance from the preferred time, wrapped around midnight, so 23:55 is 10 minutes
 /// from 00:05. It rides after a '|' in Detail for sorting and is stripped before display, keeping
 /// only the 30 closest slots.
 /// </summary>
 void Rebuild(){list.Items.Clear();string days=target.Get("Days","0000000").PadRight(7,'0');double pref=preferred.Value.TimeOfDay.TotalMinutes,length=(double)duration.Value,margin=(double)buffer.Value;var results=new List<Choice>();for(int t=0;t<1440;t+=5){bool ok=true;double near=9999;for(int i=0;i<all.Count&&ok;i++){if(i==selected||!all[i].Bool("EnabledEvent"))continue;string d=all[i].Get("Days","0000000").PadRight(7,'0');bool same=false;for(int j=0;j<7;j++)if(days[j]=='1'&&d[j]=='1')same=true;if(!same)continue;foreach(TimeSpan other in all[i].Times()){double after=((other.TotalMinutes-t)%1440+1440)%1440;near=Math.Min(near,Math.Min(after,1440-after));if(after>=1440-margin||after<=length+margin){ok=false;break;}}}if(ok){double score=Math.Abs(t-pref);score=Math.Min(score,1440-score);results.Add(new Choice{Time=TimeSpan.FromMinutes(t),Detail="clear for "+duration.Value+" min; nearest launch "+(near==9999?"none":near.ToString("0")+" min away")+"|"+score.ToString("0000.0")});}}foreach(Choice c in results.OrderBy(x=>double.Parse(x.Detail.Split('|')[1])).Take(30)){c.Detail=c.Detail.Split('|')[0];list.Items.Add(c);}if(list.Items.Count==0)list.Items.Add("No conflict-free slot found with these settings.");}
 /// <summary>
 /// The list may hold the plain "no slot" string, which is not a Choice and is treated as no
 /// selection.
 /// </summary>
 void Apply(object sender,EventArgs e){var c=list.SelectedItem as Choice;if(c==null){MessageBox.Show("Select a suggested time first.");return;}
 // Writes a one-hot 24-character hour mask with a single '1' at the chosen hour, plus the minute
 // and zero seconds. TimeType "1" is set alongside these fields so the single time applies.
 char[] h=new string('0',24).ToCharArray();h[c.Time.Hours]='1';target.Set("Hours",new string(h));target.Set("Minutes",c.Time.Minutes.ToString("00"));target.Set("Seconds","0");target.Set("TimeType","1");DialogResult=DialogResult.OK;Close();}
 /// <summary>
 /// Detail has already had its score suffix removed when this is shown.
 /// </summary>
 sealed class Choice{public TimeSpan Time;public string Detail;public override string ToString(){DateTime t=DateTime.Today.Add(Time);return t.ToString("h:mm tt")+" — "+Detail;}}}
}
