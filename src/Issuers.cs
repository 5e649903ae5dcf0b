/*
 * Maps issuer text to an icon name from a fixed member list and builds image paths for those
 * icons. Matching lower-cases the input, tries an exact match first, then takes the first member
 * contained in the text, and otherwise falls back to a fixed default entry. ImageSources and
 * ImagePath turn members into dir/member.png paths in list order.
 */
using System;
using System.Linq;
using GALVOTIX.Authenticator.ViewModels;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.Components;
using Newtonsoft.Json.Linq;
using System.Web;

namespace GALVOTIX.Authenticator;
/// <summary>
/// Interaction logic for Issuers
/// </summary>
public class Issuers {

    /// <summary>
    /// Order matters: the substring search takes the first hit, and icon list indexes follow this
    /// order. All entries are lowercase, which the lower-casing in FindMember relies on.
    /// </summary>
    public static readonly string[] Members = { "amazon", "angellist", "app_icon", "app_icon_round", "appnet", "appres", "atlassian", "autodesk", "aws", "bitbucket", "cert", "cert_push", "cert_qrs", "certchip", "coinbase", "dashlane", "digitalocean", "dreamhost", "dropbox", "evernote", "facebook", "fastmail", "github", "gitlab", "godaddy", "google", "guildwars", "help", "hover", "instagram", "joyent", "keepersecurity", "kickstarter", "lastpass", "linode", "microsoft", "notebook", "notebook_account", "notebook_account_linux", "notebook_account_macos", "notebook_account_galvotix", "notebook_account_windows", "notion", "npm", "okta", "onepassword", "galvotix", "galvotix_access", "paypal", "protonmail", "push", "qrs", "pypi", "reddit", "salesforce", "signalsciences", "slack", "snapchat", "sourceforge", "stripe", "teamviewer", "tresorit", "tumblr", "twitter", "uber", "unknown", "wordpress", "zoho" };

    /// <summary>
    /// A null issuer throws at ToLower. For example, "notebook_account_windows2" has no exact
    /// match, and the scan hits "notebook" before the longer notebook_account entries. An empty or
    /// unmatched issuer returns the default entry, never an empty string.
    /// </summary>
    public static string FindMember(string issuer)
    {
        string member = "";
        issuer = issuer.ToLower();
        foreach (var mem in Members) {
            if (issuer == mem) {
                member = mem;
                break;
            }
        }

        if( member == "" )
        {
            member = "galvotix";
            foreach (var mem in Members)
            {
                if (issuer.Contains(mem))
                {
                    member = mem;
                    break;
                }
            }
        }
        return member;
    }

    /// <summary>
    /// The icon name wins unless it resolves only to the default. For example, an empty icon gives
    /// the default, so the issuer is matched instead.
    /// </summary>
    public static string FindMember(string issuer, string icon) {
        var member = FindMember(icon);
        if( member != "galvotix" ) return member;
        return FindMember(issuer);
    }

    /// <summary>
    /// Exact, case-sensitive comparison, unlike FindMember.
    /// </summary>
    public static bool IsMember(string member) {
        foreach (var mem in Members)
        {
            if (mem == member)
            {
                return true;
            }
        }
        return false;
    }

    public static string[] ImageSources(string dir) {
        var sources = new string[Members.Length];
        int index = 0;
        foreach (var mem in Members)
        {
            // No current entry ends with ".png", so each one gets the suffix appended.
            if (mem.EndsWith(".png")) sources[index] = dir + "/" + mem;
            else                      sources[index] = dir + "/" + mem + ".png";
            index++;
        }
        return sources;
    }

    /// <summary>
    /// index must lie within Members; -1 or a value past the end throws IndexOutOfRangeException.
    /// </summary>
    public static string ImagePath(string dir, int index)
    {
        if (Members[index].EndsWith(".png")) return (dir + "/" + Members[index]);
        else                                 return (dir + "/" + Members[index] + ".png");
    }
}
