/*
 * Holds three separate pieces: feed replication settings, a Lucene analyzer for Maven feeds, and a
 * user directory for external sign-on. The replication settings derive "active" flags from the
 * modes and tokens, and Validate reports the first problem it finds. The analyzer chooses a
 * tokenizer from the field name. The directory reads and writes external users and groups through
 * generated DB procedures and builds ExternalUserInfo and ExternalGroupInfo principals from the
 * rows. Group principals compare equal by directory id and case-insensitive name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Privobex.Extensibility.UserDirectories;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;
using Lucene.Net.Analysis;

namespace Privobex.AlreFen.Feeds
{
  public sealed class FeedReplicationConfiguration
  {
    [Persistent]
    public ClientReplicationMode ClientMode { get; set; }

    [Persistent]
    public ServerReplicationMode ServerMode { get; set; }

    [Persistent(Encrypted = true)]
    public string ClientToken { get; set; }

    [Persistent(Encrypted = true)]
    public string ServerToken { get; set; }

    [Persistent]
    public string SourceUrl { get; set; }

    /// <summary>
    /// True when either side is active, so a server-only configuration still counts.
    /// </summary>
    public bool Active => this.ActiveClient || this.ActiveServer;

    public bool ActiveClient
    {
      get
      {
        // Uses IsNullOrEmpty, while Validate uses IsNullOrWhiteSpace, so a token of only spaces
        // makes the client active but fails validation.
        return this.ClientMode != ClientReplicationMode.None && !string.IsNullOrEmpty(this.SourceUrl) && !string.IsNullOrEmpty(this.ClientToken);
      }
    }

    /// <summary>
    /// Needs a nonzero server mode and a non-empty token.
    /// </summary>
    public bool ActiveServer => this.ServerMode != 0 && !string.IsNullOrEmpty(this.ServerToken);

    /// <summary>
    /// Returns the first error message, checking client settings before server settings, or null
    /// when nothing fails.
    /// </summary>
    public string Validate()
    {
      if (this.ClientMode != ClientReplicationMode.None)
      {
        if (string.IsNullOrWhiteSpace(this.SourceUrl))
          return "Replication source URL is required.";
        try
        {
          // The Uri constructor throws on a relative or malformed string such as "feeds/x". The
          // bare catch turns any such exception into the "invalid" message.
          new Uri(this.SourceUrl);
        }
        catch
        {
          return "Replication source URL is invalid.";
        }
        if (string.IsNullOrWhiteSpace(this.ClientToken))
          return "Client authentication token is required.";
      }
      if (this.ServerMode != ServerReplicationMode.None && string.IsNullOrWhiteSpace(this.ServerToken))
        return "Server authentication is required.";
      return (string) null;
    }
  }
}

namespace Privobex.AlreFen.Feeds.Maven
{
  internal sealed class MavenLuceneAnalyzer : Analyzer
  {
    public override TokenStream TokenStream(string fieldName, TextReader reader)
    {
      // Field "c" keeps each whole line as one lowercased token, while other fields split on
      // non-alphanumerics. For "Foo-Bar 2", field "c" gives "foo-bar 2", but other fields give
      // "foo", "bar" and "2".
      return fieldName != "c" ? (TokenStream) new MavenLuceneAnalyzer.LetterOrDigitTokenizer(reader) : (TokenStream) new MavenLuceneAnalyzer.OldTokenizer(reader);
    }

    private sealed class OldTokenizer : CharTokenizer
    {
      public OldTokenizer(TextReader reader)
        : base(reader)
      {
      }

      /// <summary>
      /// Every character except newline belongs to a token, so spaces and punctuation stay inside
      /// the token.
      /// </summary>
      protected override bool IsTokenChar(char c) => c != '\n';

      protected override char Normalize(char c) => char.ToLower(c);
    }

    private sealed class LetterOrDigitTokenizer : CharTokenizer
    {
      public LetterOrDigitTokenizer(TextReader reader)
        : base(reader)
      {
      }

      protected override bool IsTokenChar(char c) => char.IsLetterOrDigit(c);

      protected override char Normalize(char c) => char.ToLower(c);
    }
  }
}

namespace Privobex.AlreFen.Extensions.UserDirectories
{
  /// <summary>
  /// A group principal whose identity is its directory id plus its name compared ignoring case. The
  /// display name takes no part in equality.
  /// </summary>
  public sealed class ExternalGroupInfo : 
    IUserDirectoryGroup,
    IUserDirectoryPrincipal,
    IEquatable<IUserDirectoryPrincipal>,
    IEquatable<IUserDirectoryGroup>
  {
    public ExternalGroupInfo(int userDirectoryId, string name, string displayName)
    {
      this.UserDirectoryId = userDirectoryId;
      this.Name = name;
      this.DisplayName = displayName;
    }

    public int UserDirectoryId { get; }

    public string Name { get; }

    public string DisplayName { get; }

    /// <summary>
    /// A group never reports membership in any other group.
    /// </summary>
    public bool IsMemberOfGroup(string groupName) => false;

    public bool Equals(IUserDirectoryPrincipal other)
    {
      return ExternalGroupInfo.Equals(this, other as ExternalGroupInfo);
    }

    public bool Equals(IUserDirectoryGroup other)
    {
      return ExternalGroupInfo.Equals(this, other as ExternalGroupInfo);
    }

    public override bool Equals(object obj) => ExternalGroupInfo.Equals(this, obj as ExternalGroupInfo);

    public override int GetHashCode()
    {
      // Hashes the name ignoring case, matching Equals, and treats a null name as empty. The id is
      // shifted left 8 bits and XORed in, so "Admins" in directory 1 and "ADMINS" in directory 1
      // hash alike.
      return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty) ^ this.UserDirectoryId << 8;
    }

    public static bool Equals(ExternalGroupInfo a, ExternalGroupInfo b)
    {
      // Reference comparison; this also covers the case where both are null.
      if (a == b)
        return true;
      return a != null && b != null && a.UserDirectoryId == b.UserDirectoryId && string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }
  }

  [DisplayName("External")]
  [Description("This directory is used for external identity providers to enable single sign-on using SAML")]
  public sealed class ExternalDirectory : UserDirectory
  {
    public ExternalDirectory()
    {
    }

    public ExternalDirectory(int userDirectoryId) => this.UserDirectoryId = userDirectoryId;

    public int UserDirectoryId { get; internal set; }

    /// <summary>
    /// Writes under the directory id carried by the user, not this directory's id.
    /// </summary>
    public void EnsureUser(ExternalUserInfo user)
    {
      int userDirectoryId = user.UserDirectoryId;
      string name = user.Name;
      string displayName = user.DisplayName;
      string emailAddress = user.EmailAddress;
      DB.ExternalUsers_CreateOrUpdateUser(new int?(userDirectoryId), name, displayName, emailAddress);
    }

    public IEnumerable<ExternalUserInfo> EnumerateUsers()
    {
      // Uses the shared default context, and the Select is deferred, so rows are read only when
      // the caller enumerates.
      return DB.Context.Default.ExternalUsers_GetUsers(new int?(this.UserDirectoryId)).Select<ExternalUsers, ExternalUserInfo>((Func<ExternalUsers, ExternalUserInfo>) (u => new ExternalUserInfo(this.UserDirectoryId, u.ExternalUser_Name, u.ExternalUser_Display_Name, u.ExternalUser_Email_Address)));
    }

    public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
    {
      // The final ToList runs both queries while this context is still open. Returning the lazy
      // sequence would enumerate after disposal.
      using (DB.Context context = new DB.Context())
      {
        IEnumerable<ExternalUserInfo> first = context.ExternalUsers_GetUsers(new int?(this.UserDirectoryId)).Where<ExternalUsers>((Func<ExternalUsers, bool>) (u =>
        {
          // A user matches when the term appears in the name, display name or email, ignoring
          // case. A null display name or email is skipped. An empty term matches every user, since
          // IndexOf of an empty string returns 0.
          if (u.ExternalUser_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) <= -1)
          {
            string externalUserDisplayName = u.ExternalUser_Display_Name;
            if ((externalUserDisplayName != null ? (externalUserDisplayName.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) > -1 ? 1 : 0) : 0) == 0)
            {
              string emailAddress = u.ExternalUser_Email_Address;
              return emailAddress != null && emailAddress.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) > -1;
            }
          }
          return true;
        })).Select<ExternalUsers, ExternalUserInfo>((Func<ExternalUsers, ExternalUserInfo>) (u => new ExternalUserInfo(this.UserDirectoryId, u.ExternalUser_Name, u.ExternalUser_Display_Name, u.ExternalUser_Email_Address)));
        // Groups are matched on name only.
        IEnumerable<ExternalGroupInfo> second = context.ExternalGroups_GetGroups(new int?(this.UserDirectoryId)).Where<ExternalGroups>((Func<ExternalGroups, bool>) (u => u.ExternalGroup_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) > -1)).Select<ExternalGroups, ExternalGroupInfo>((Func<ExternalGroups, ExternalGroupInfo>) (u => new ExternalGroupInfo(this.UserDirectoryId, u.ExternalGroup_Name, u.ExternalGroup_Display_Name)));
        // Users come first, then groups.
        return (IEnumerable<IUserDirectoryPrincipal>) ((IEnumerable<IUserDirectoryPrincipal>) first.Concat<IUserDirectoryPrincipal>((IEnumerable<IUserDirectoryPrincipal>) second)).ToList<IUserDirectoryPrincipal>();
      }
    }

    public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName)
    {
      // Passes null for the user filter, so the group name alone selects the rows. Enumeration is
      // deferred, as in EnumerateUsers.
      return DB.Context.Default.ExternalUserGroups_GetUserGroups(new int?(this.UserDirectoryId), null, groupName).Select<ExternalUserGroups_Extended, ExternalUserInfo>((Func<ExternalUserGroups_Extended, ExternalUserInfo>) (ug => new ExternalUserInfo(this.UserDirectoryId, ug.ExternalUser_Name, ug.ExternalUser_Display_Name, ug.ExternalUser_Email_Address)));
    }

    /// <summary>
    /// Always returns null, so this directory never authenticates with a password.
    /// </summary>
    public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password) => (IUserDirectoryUser) null;

    [Obsolete]
    public override IUserDirectoryPrincipal TryGetPrincipal(string principalName)
    {
      using (DB.Context context = new DB.Context())
      {
        // Requires an exact name match, ignoring case.
        IEnumerable<ExternalUserInfo> first = context.ExternalUsers_GetUsers(new int?(this.UserDirectoryId)).Where<ExternalUsers>((Func<ExternalUsers, bool>) (u => u.ExternalUser_Name.Equals(principalName, StringComparison.OrdinalIgnoreCase))).Select<ExternalUsers, ExternalUserInfo>((Func<ExternalUsers, ExternalUserInfo>) (u => new ExternalUserInfo(this.UserDirectoryId, u.ExternalUser_Name, u.ExternalUser_Display_Name, u.ExternalUser_Email_Address)));
        // The group principal takes its directory id from the row rather than from this directory.
        IEnumerable<ExternalGroupInfo> second = context.ExternalGroups_GetGroups(new int?(this.UserDirectoryId)).Where<ExternalGroups>((Func<ExternalGroups, bool>) (u => u.ExternalGroup_Name.Equals(principalName, StringComparison.OrdinalIgnoreCase))).Select<ExternalGroups, ExternalGroupInfo>((Func<ExternalGroups, ExternalGroupInfo>) (u => new ExternalGroupInfo(u.UserDirectory_Id, u.ExternalGroup_Name, u.ExternalGroup_Display_Name)));
        // A user takes precedence over a group with the same name. The result is null when neither
        // exists. FirstOrDefault runs before the context is disposed.
        return ((IEnumerable<IUserDirectoryPrincipal>) first.Concat<IUserDirectoryPrincipal>((IEnumerable<IUserDirectoryPrincipal>) second)).FirstOrDefault<IUserDirectoryPrincipal>();
      }
    }
  }
}
