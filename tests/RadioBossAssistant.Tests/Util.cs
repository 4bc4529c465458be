using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace RadioBossAssistant.Tests {
// Shared setup: a private temp HOME / XDG_CONFIG_HOME (Mono's ApplicationData) before any form reads settings.ini,
// small event and .sdl builders, and reflection on the forms' private fields and handlers.
static class Util {
 public static readonly string Root = Path.Combine(Path.GetTempPath(), "rbtest-" + Guid.NewGuid().ToString("N"));
 public static string OkFile, OkDir; // exist and hold ':' so the Auditor treats them as paths, as on Windows
 static Util() {
  Directory.CreateDirectory(Root);
  EventHandler clean = (s, e) => { try { Directory.Delete(Root, true); } catch { } };
  AppDomain.CurrentDomain.DomainUnload += clean; AppDomain.CurrentDomain.ProcessExit += clean;
  Environment.SetEnvironmentVariable("HOME", Root);
  Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
  OkDir = Path.Combine(Root, "C:"); Directory.CreateDirectory(OkDir);
  OkFile = Path.Combine(OkDir, "song.mp3"); File.WriteAllText(OkFile, "");
 }
 public static string Settings => Path.Combine(Root, ".config", "RB-ASSISTANT", "settings.ini");
 public static string Dir() { var d = Path.Combine(Root, Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }
 public static string Write(string dir, string name, string text) { var p = Path.Combine(dir, name); File.WriteAllText(p, text, new UTF8Encoding(false)); return p; }
 /// "Name;Source;HH:MM[:SS];Key=Value;..." gives an hourly event on Mondays; {ok} and {dir} name an existing file / folder.
 public static SdlEvent Ev(string spec) {
  var p = spec.Replace("{ok}", OkFile).Replace("{dir}", OkDir).Split(';');
  var e = SdlEvent.NewDefault(); e.Set("TaskName", p[0]); e.Set("FileName", p[1]); e.Set("Days", "0100000");
  var t = TimeSpan.Parse(p[2]); var h = new string('0', 24).ToCharArray(); h[t.Hours] = '1';
  e.Set("Hours", new string(h)); e.Set("Minutes", t.Minutes.ToString("00")); e.Set("Seconds", t.Seconds.ToString());
  for (int i = 3; i < p.Length; i++) { var kv = p[i].Split(new[] { '=' }, 2); e.Set(kv[0], kv[1]); }
  return e;
 }
 public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
 public static T Pub<T>(object o, string name) => (T)o.GetType().GetField(name).GetValue(o);
 public static string[] Vals(SdlEvent e, params string[] keys) { var r = new string[keys.Length]; for (int i = 0; i < r.Length; i++) r[i] = e.Get(keys[i]); return r; }
 public static object Call(object o, string name, params object[] args) =>
  o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(o, args);
 public static object Handler(object o, string name) => Call(o, name, null, EventArgs.Empty);
}
}
