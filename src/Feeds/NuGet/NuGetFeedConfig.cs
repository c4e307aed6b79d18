using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Feed settings persisted for a NuGet feed; the two symbol-server properties are kept in step so
/// either can be read after setting the other.
/// </summary>
public sealed class NuGetFeedConfig : FeedConfig
{
    private bool symbolServerEnabled;
    private SymbolServerSupport symbolServerSupport;

    [Persistent]
    public bool SymbolServerEnabled
    {
        get => this.symbolServerEnabled;
        set
        {
            this.symbolServerEnabled = value;
            // Turning the flag on picks Legacy, so a previously chosen enabled mode is
            // replaced rather than kept.
            this.symbolServerSupport = value ? SymbolServerSupport.Legacy : SymbolServerSupport.Disabled;
        }
    }
    [Persistent]
    public SymbolServerSupport SymbolServerSupport
    {
        get => this.symbolServerSupport;
        set
        {
            // Any mode other than Disabled counts as enabled, keeping the boolean consistent with
            // the enum.
            this.symbolServerEnabled = value != SymbolServerSupport.Disabled;
            this.symbolServerSupport = value;
        }
    }
    [Persistent]
    public bool StripSymbolFiles { get; set; }
    /// <summary>
    /// Only meaningful together with StripSymbolFiles: StripSourceCode is their exclusive-or, e.g.
    /// strip files true and invert true gives false.
    /// </summary>
    [Persistent]
    public bool StripSourceCodeInvert { get; set; }
    /// <summary>
    /// True if the symbols source code should be stripped; this is <see cref="StripSymbolFiles"/>
    /// unless <see cref="StripSourceCodeInvert"/> is set, in which case it is the inverse.
    /// </summary>
    public bool StripSourceCode => this.StripSourceCodeInvert != this.StripSymbolFiles;
    [Persistent]
    public bool StripSignature { get; set; }
    /// <summary>
    /// Indicates whether to use the v3 API when proxying a feed.
    /// </summary>
    [Persistent]
    public bool UseApiV3 { get; set; }
    /// <summary>
    /// Disables the API v2 route for this feed.
    /// </summary>
    [Persistent]
    public bool DisableApiV2 { get; set; }
    [Persistent]
    public bool ProxyIcons { get; set; }
    [Persistent]
    public bool ExcludeAllDelistedPackages { get; set; }
    /// <summary>
    /// Indicates whether feed queries known to be deprecated in API V3 have been used on this feed.
    /// </summary>
    [Persistent]
    public bool V2DeprecatedQueriesUsed { get; set; }
    /// <summary>
    /// Indicates whether the deprecated API message should be hidden.
    /// </summary>
    [Persistent]
    public bool HideV2DeprecatedQueriesUsedMessage { get; set; }
    /// <summary>
    /// Ignore invalid API keys when connecting to a feed.
    /// </summary>
    [Persistent]
    public bool IgnoreInvalidApiKeys { get; set; }
}
