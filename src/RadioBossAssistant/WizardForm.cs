/*
 * Modal dialog that writes one chosen action into an SdlEvent through Set: FileName and TaskName
 * always, plus Immediately or ClearPlaylist for some actions. Next sets DialogResult to OK only
 * once the needed choice is complete, which closes the form. If a folder or file dialog is
 * cancelled, the wizard stays open.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RadioBossAssistant {
internal sealed class WizardForm:Form{
 readonly SdlEvent ev;
 /// <summary>
 /// These buttons share one panel, so checking one clears the others; track starts checked.
 /// </summary>
 readonly RadioButton track=new RadioButton(),bat=new RadioButton(),connect=new RadioButton(),disconnect=new RadioButton(),random=new RadioButton();
 public WizardForm(SdlEvent e){ev=e;Text="Scheduler Wizard";Width=470;Height=360;StartPosition=FormStartPosition.CenterParent;var panel=new FlowLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(18),FlowDirection=FlowDirection.TopDown,WrapContents=false,
 Controls={new Label{Text="Select action:",Font=new System.Drawing.Font("Segoe UI",10,System.Drawing.FontStyle.Bold),AutoSize=true}}};
 track.Text="Play a track or playlist";
track.Checked=true;
 bat.Text="Run a BAT or CMD file";
 connect.Text="Connect broadcaster";
 disconnect.Text="Disconnect broadcaster";
 random.Text="Select a random playlist from a folder";
 foreach(Control c in new Control[]{track,bat,connect,disconnect,random}){c.AutoSize=true;panel.Controls.Add(c);}
 // CancelButton lets Esc close the dialog with Cancel.
 var ok=new Button{Text="Next >",Width=90};var cancel=new Button{Text="Cancel",DialogResult=DialogResult.Cancel,Width=90};panel.Controls.Add(ok);panel.Controls.Add(cancel);ok.Click+=Next;Controls.Add(panel);CancelButton=cancel;}
 void Next(object s,EventArgs e){
  // Connect and Disconnect need no file and finish immediately with fixed values.
  if(connect.Checked){ev.Set("FileName","Connect");ev.Set("TaskName","CONNECT");DialogResult=DialogResult.OK;return;}
  if(disconnect.Checked){ev.Set("FileName","Disconnect");ev.Set("TaskName","DISCONNECT");ev.Set("Immediately","1");DialogResult=DialogResult.OK;return;}
  if(random.Checked){using(FolderBrowserDialog d=new FolderBrowserDialog()){if(d.ShowDialog()==DialogResult.OK){ev.Set("FileName","getrandomplaylist "+d.SelectedPath);ev.Set("TaskName","RANDOM PLAYLIST");ev.Set("ClearPlaylist","1");DialogResult=DialogResult.OK;}}return;}
// A BAT path is wrapped as run "path" so spaces survive. TaskName comes from the file name:
// morning news.mp3 gives MORNING NEWS, and start.cmd gives RUN START.
using(OpenFileDialog o=new OpenFileDialog()){o.Filter=bat.Checked?"Batch files|*.bat;*.cmd":"Audio / playlist|*.mp3;*.wav;*.m3u;*.m3u8;*.ogg;*.flac|All files|*.*";if(o.ShowDialog()==DialogResult.OK){ev.Set("FileName",bat.Checked?"run \""+o.FileName+"\"":o.FileName);ev.Set("TaskName",(bat.Checked?"RUN ":"")+Path.GetFileNameWithoutExtension(o.FileName).ToUpperInvariant());DialogResult=DialogResult.OK;}}}}
}
