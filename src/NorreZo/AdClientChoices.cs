/*
 * Builds sorted, de-duplicated lists of client names for ads and maps typed names onto billing
 * clients. Build and FilterList sort clients by trimmed name, ignoring case, and keep the first
 * name for each BillingMath.NameKey. Build also appends the leftover other names. Match is the
 * shared lookup behind Build, PlayMatches and BillingName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreZo
{
  // Client name choices for ads: billing clients that are active or in use come first, then
  // other names that match no billing client.
  public static class AdClientChoices
  {
    /// <summary>
    /// Null arguments count as empty. One seen set spans both loops, so an other name whose key was
    /// already taken by a billing name is dropped. An inactive client is listed only if one of its
    /// ClientKeys equals the key of an in-use name.
    /// </summary>
    public static List<string> Build(IEnumerable<BillingClient> billingClients, IEnumerable<string> otherNames, IEnumerable<string> inUse)
    {
      List<BillingClient> billing = (billingClients ?? Enumerable.Empty<BillingClient>()).Where(delegate(BillingClient c) { return c != null && !string.IsNullOrWhiteSpace(c.Name); }).ToList();
      HashSet<string> used = new HashSet<string>((inUse ?? Enumerable.Empty<string>()).Select(BillingMath.NameKey), StringComparer.Ordinal);
      List<string> names = new List<string>();
      HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
      foreach (BillingClient client in billing.Where(delegate(BillingClient c) { return c.Active || BillingMath.ClientKeys(c).Overlaps(used); }).OrderBy(delegate(BillingClient c) { return c.Name.Trim(); }, StringComparer.OrdinalIgnoreCase))
      {
        string canonical = BillingMath.NameKey(client.Name);
        // A name with an empty key is skipped. On a duplicate key the first name in sort order
        // wins.
        if (canonical.Length > 0 && seen.Add(canonical)) names.Add(client.Name.Trim());
      }
      foreach (string name in (otherNames ?? Enumerable.Empty<string>()).Where(delegate(string x) { return !string.IsNullOrWhiteSpace(x); }).Select(delegate(string x) { return x.Trim(); }).OrderBy(delegate(string x) { return x; }, StringComparer.OrdinalIgnoreCase))
      {
        // A name matching any billing client, active or not, is left to the billing list.
        if (Match(billing, name) != null) continue;
        string canonical = BillingMath.NameKey(name);
        if (canonical.Length > 0 && seen.Add(canonical)) names.Add(name);
      }
      return names;
    }

    /// <summary>
    /// Returns null for a name with an empty key, or when no client's ClientKeys contains that key.
    /// Among the matches, the first active client in input order wins, else the first match.
    /// </summary>
    public static BillingClient Match(IEnumerable<BillingClient> billingClients, string name)
    {
      string key = BillingMath.NameKey(name);
      if (key.Length == 0) return null;
      List<BillingClient> matches = (billingClients ?? Enumerable.Empty<BillingClient>()).Where(delegate(BillingClient c) { return c != null && !string.IsNullOrWhiteSpace(c.Name) && BillingMath.ClientKeys(c).Contains(key); }).ToList();
      return matches.FirstOrDefault(delegate(BillingClient c) { return c.Active; }) ?? matches.FirstOrDefault();
    }

    public static List<string> FilterList(IEnumerable<BillingClient> billingClients)
    {
      List<string> names = new List<string>();
      HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
      foreach (BillingClient client in (billingClients ?? Enumerable.Empty<BillingClient>()).Where(delegate(BillingClient c) { return c != null && !string.IsNullOrWhiteSpace(c.Name); }).OrderBy(delegate(BillingClient c) { return c.Name.Trim(); }, StringComparer.OrdinalIgnoreCase))
      {
        string canonical = BillingMath.NameKey(client.Name);
        if (canonical.Length > 0 && seen.Add(canonical)) names.Add(client.Name.Trim());
      }
      return names;
    }

    public static bool PlayMatches(IEnumerable<BillingClient> billingClients, string playClient, string picked)
    {
      if (string.IsNullOrWhiteSpace(playClient) || string.IsNullOrWhiteSpace(picked)) return false;
      // Trimmed names that are equal, ignoring case, match without a lookup. Otherwise the picked
      // name must resolve to a client whose keys include the play's key.
      if (string.Equals(playClient.Trim(), picked.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
      BillingClient match = Match(billingClients, picked);
      return match != null && BillingMath.ClientKeys(match).Contains(BillingMath.NameKey(playClient));
    }

    public static string BillingName(IEnumerable<BillingClient> billingClients, string name)
    {
      BillingClient match = Match(billingClients, name);
      // An unmatched name comes back trimmed, and null becomes an empty string.
      return match == null ? (name ?? "").Trim() : match.Name.Trim();
    }
  }
}
