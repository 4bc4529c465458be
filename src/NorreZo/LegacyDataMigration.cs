using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;

namespace NorreZo
{
  internal static class LegacyDataMigration
  {
    private const string MarkerName = "migrated-from-norrezo.txt";

    public static void Run()
    {
      try
      {
        string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string oldDir = Path.Combine(roaming, "NORREZO");
        string newDir = Path.Combine(roaming, "BrabeRix");
        // Migration runs only once: an existing BrabeRix folder, or a missing old folder, leaves
        // everything as is.
        if (Directory.Exists(newDir) || !Directory.Exists(oldDir)) return;

        // Never leave an apparently complete BrabeRix folder behind after an interrupted copy.
        string stagingDir = newDir + ".migrating";
        // A staging folder left over from an interrupted run is wiped so no partial copy is merged
        // in.
        if (Directory.Exists(stagingDir)) Directory.Delete(stagingDir, true);
        CopyTree(oldDir, stagingDir, true);
        UpdateProfile(Path.Combine(stagingDir, "profile.xml"));
        File.WriteAllText(Path.Combine(stagingDir, MarkerName),
          "Settings copied from " + oldDir + " on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine +
          "The original folder from the earlier version was left unchanged." + Environment.NewLine, Encoding.UTF8);
        // Moving the staging folder as the last step means BrabeRix only appears once the copy,
        // profile edit and marker have all succeeded.
        Directory.Move(stagingDir, newDir);
      }
      catch { /* The old copy stays untouched if migration is interrupted. */ }
    }

    private static void CopyTree(string source, string target, bool isTop)
    {
      Directory.CreateDirectory(target);
      foreach (string file in Directory.GetFiles(source))
      {
        string name = Path.GetFileName(file);
        // Watchdog files and the Logs and File Doctor Archive folders are skipped only at the top
        // level; same-named items deeper down are copied.
        if (isTop && name.StartsWith("watchdog", StringComparison.OrdinalIgnoreCase)) continue;
        File.Copy(file, Path.Combine(target, name), true);
      }
      foreach (string dir in Directory.GetDirectories(source))
      {
        string name = Path.GetFileName(dir);
        // Top-level logs and File Doctor archives are skipped; everything else is copied.
        if (isTop && (name.Equals("Logs", StringComparison.OrdinalIgnoreCase) || name.Equals("File Doctor Archive", StringComparison.OrdinalIgnoreCase))) continue;
        CopyTree(dir, Path.Combine(target, name), false);
      }
    }

    private static void UpdateProfile(string profilePath)
    {
      if (!File.Exists(profilePath)) return;
      string xml = File.ReadAllText(profilePath);
      string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      // Existing non-empty paths and prefixes are kept; only empty or self-closing elements get
      // the new defaults.
      xml = FillIfEmpty(xml, "MetadataTextPath", Path.Combine(documents, "NorreZo_Now_Playing.txt"));
      xml = FillIfEmpty(xml, "RecordingFolder", Path.Combine(documents, "NORREZO Recordings"));
      xml = FillIfEmpty(xml, "RecordingPrefix", "NORREZO");
      // Every theme name, including an empty one, is replaced by the BrabeRix Studio theme.
      xml = Regex.Replace(xml, "<ThemeName>[^<]*</ThemeName>|<ThemeName\\s*/>", "<ThemeName>BrabeRix Studio</ThemeName>");
      // Singleline lets the lazy match span line breaks, so a multi-line colour block becomes one
      // empty element.
      xml = Regex.Replace(xml, "<HeaderNavigationColors>.*?</HeaderNavigationColors>", "<HeaderNavigationColors />", RegexOptions.Singleline);
      File.WriteAllText(profilePath, xml, new UTF8Encoding(true));
    }

    private static string FillIfEmpty(string xml, string element, string value)
    {
      // The value is XML-escaped because it is inserted into the document as raw text.
      string escaped = SecurityElement.Escape(value);
      return Regex.Replace(xml, "<" + element + "\\s*/>|<" + element + "></" + element + ">", "<" + element + ">" + escaped + "</" + element + ">");
    }
  }
}
