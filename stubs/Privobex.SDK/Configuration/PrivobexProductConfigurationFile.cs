// Stand-in for the maker's SDK: Privobex.Configuration.PrivobexProductConfigurationFile and PrivobexProductCertificateConfiguration
// (written from their callers src/SharedConfig.cs and src/AlreFenConfig.cs): the product's XML configuration file, e.g.
// <AlreFenConfig>
//   <ConnectionString>...</ConnectionString>
//   <PostgresConnectionString Enabled="true">...</PostgresConnectionString>
//   <WebServer Enabled="true" Urls="http://*:8624/;https://*:8625/" IntegratedAuthentication="false" UseHttpsRedirection="false">
//     <Certificate CertFile="..." KeyFile="..." Password="..." AllowInvalid="false" Thumbprint="..." Subject="..." Store="My" Location="LocalMachine" />
//   </WebServer>
//   <Supervisor Enabled="false" />
//   <EncryptionKey>32 hexadecimal characters</EncryptionKey>
// </AlreFenConfig>
// Elements it does not know are kept when the file is saved.
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Privobex.Configuration;

public sealed class PrivobexProductConfigurationFile
{
    private readonly XDocument document;

    private PrivobexProductConfigurationFile(XDocument document)
    {
        this.document = document;
        var root = document.Root!;
        this.ConnectionString = Text(root.Element("ConnectionString"));
        var postgres = root.Element("PostgresConnectionString");
        this.PostgresConnectionString = Text(postgres);
        this.PostgresEnabled = Bool(postgres?.Attribute("Enabled"));
        var web = root.Element("WebServer");
        this.WebServerEnabled = Bool(web?.Attribute("Enabled"));
        this.WebServerUrls = ((string?)web?.Attribute("Urls"))?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        this.IntegratedAuthenticationEnabled = Bool(web?.Attribute("IntegratedAuthentication"));
        this.UseHttpsRedirection = Bool(web?.Attribute("UseHttpsRedirection"));
        if (web?.Element("Certificate") is { } cert)
        {
            this.WebServerCertificate = new PrivobexProductCertificateConfiguration
            {
                CertFile = (string?)cert.Attribute("CertFile"),
                KeyFile = (string?)cert.Attribute("KeyFile"),
                Password = (string?)cert.Attribute("Password"),
                AllowInvalid = Bool(cert.Attribute("AllowInvalid")) ?? false,
                Thumbprint = (string?)cert.Attribute("Thumbprint"),
                Subject = (string?)cert.Attribute("Subject"),
                Store = Enum.TryParse<StoreName>((string?)cert.Attribute("Store"), true, out var store) ? store : StoreName.My,
                Location = Enum.TryParse<StoreLocation>((string?)cert.Attribute("Location"), true, out var location) ? location : StoreLocation.LocalMachine
            };
        }
        this.SupervisorEnabled = Bool(root.Element("Supervisor")?.Attribute("Enabled"));
        this.EncryptionKey = Text(root.Element("EncryptionKey"));
    }

    public string? ConnectionString { get; set; }
    public string? PostgresConnectionString { get; set; }
    public bool? PostgresEnabled { get; set; }
    public bool? WebServerEnabled { get; set; }
    public string[]? WebServerUrls { get; set; }
    public PrivobexProductCertificateConfiguration? WebServerCertificate { get; set; }
    public bool? IntegratedAuthenticationEnabled { get; set; }
    public bool? UseHttpsRedirection { get; set; }
    public bool? SupervisorEnabled { get; set; }
    /// <summary>The encryption key as stored (pass it through AH.Unprotect).</summary>
    public string? EncryptionKey { get; set; }

    /// <summary>Reads the file; null when it does not exist.</summary>
    public static PrivobexProductConfigurationFile? Load(string path)
    {
        if (!File.Exists(path))
            return null;
        var document = XDocument.Load(path);
        if (document.Root == null)
            throw new InvalidDataException($"{path} has no root element.");
        return new PrivobexProductConfigurationFile(document);
    }

    public void Save(string path)
    {
        var root = this.document.Root!;
        SetElement(root, "ConnectionString", this.ConnectionString);
        var postgres = SetElement(root, "PostgresConnectionString", this.PostgresConnectionString);
        if (postgres != null || this.PostgresEnabled != null)
            (postgres ?? GetOrAdd(root, "PostgresConnectionString")).SetAttributeValue("Enabled", Format(this.PostgresEnabled));

        var web = GetOrAdd(root, "WebServer");
        web.SetAttributeValue("Enabled", Format(this.WebServerEnabled));
        web.SetAttributeValue("Urls", this.WebServerUrls == null ? null : string.Join(';', this.WebServerUrls));
        web.SetAttributeValue("IntegratedAuthentication", Format(this.IntegratedAuthenticationEnabled));
        web.SetAttributeValue("UseHttpsRedirection", Format(this.UseHttpsRedirection));
        web.Element("Certificate")?.Remove();
        if (this.WebServerCertificate is { } c)
        {
            web.Add(new XElement("Certificate",
                new XAttribute("AllowInvalid", Format(c.AllowInvalid)!),
                new XAttribute("Store", c.Store),
                new XAttribute("Location", c.Location),
                c.CertFile == null ? null : new XAttribute("CertFile", c.CertFile),
                c.KeyFile == null ? null : new XAttribute("KeyFile", c.KeyFile),
                c.Password == null ? null : new XAttribute("Password", c.Password),
                c.Thumbprint == null ? null : new XAttribute("Thumbprint", c.Thumbprint),
                c.Subject == null ? null : new XAttribute("Subject", c.Subject)));
        }
        if (!web.HasAttributes && !web.HasElements)
            web.Remove();

        if (this.SupervisorEnabled != null)
            GetOrAdd(root, "Supervisor").SetAttributeValue("Enabled", Format(this.SupervisorEnabled));
        else
            root.Element("Supervisor")?.Remove();
        SetElement(root, "EncryptionKey", this.EncryptionKey);

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temp = path + ".tmp";
        this.document.Save(temp);
        File.Move(temp, path, true);
    }

    private static string? Text(XElement? element) => string.IsNullOrWhiteSpace(element?.Value) ? null : element.Value.Trim();

    private static bool? Bool(XAttribute? attribute) => bool.TryParse((string?)attribute, out var b) ? b : null;

    private static string? Format(bool? value) => value == null ? null : value.Value ? "true" : "false";

    private static XElement GetOrAdd(XElement root, string name)
    {
        var element = root.Element(name);
        if (element == null)
            root.Add(element = new XElement(name));
        return element;
    }

    private static XElement? SetElement(XElement root, string name, string? value)
    {
        var element = root.Element(name);
        if (value == null)
        {
            if (element != null && !element.HasAttributes)
                element.Remove();
            else
                element?.SetValue(string.Empty);
            return root.Element(name);
        }
        element = GetOrAdd(root, name);
        element.Value = value;
        return element;
    }
}

/// <summary>Where the integrated web server's HTTPS certificate comes from: a file, or a store entry by thumbprint or subject.</summary>
public sealed class PrivobexProductCertificateConfiguration
{
    public string? CertFile { get; set; }
    public string? KeyFile { get; set; }
    public string? Password { get; set; }
    public bool AllowInvalid { get; set; }
    public string? Thumbprint { get; set; }
    public string? Subject { get; set; }
    public StoreName Store { get; set; } = StoreName.My;
    public StoreLocation Location { get; set; } = StoreLocation.LocalMachine;
}
