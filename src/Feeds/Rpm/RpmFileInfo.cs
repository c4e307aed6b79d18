/*
 * Describes one file inside an RPM package: its name and path, plus flags and a mode.
 */
namespace Privobex.AlreFen.Feeds.Rpm;

public sealed class RpmFileInfo
{
    internal RpmFileInfo(string name, string path, uint flags, uint mode)
    {
        this.Name = name;
        this.Path = path;
        this.Flags = flags;
        this.Mode = mode;
    }
    /// <summary>
    /// Used for entries known only by full name. Path is empty, Flags is zero, and Mode carries
    /// only the directory type bit or nothing.
    /// </summary>
    internal RpmFileInfo(string fullName, bool dir)
    {
        this.Name = fullName;
        this.Path = string.Empty;
        this.Mode = (uint)(dir ? 0x4000 : 0);
    }

    public string Name { get; }
    public string Path { get; }
    public uint Flags { get; }
    public uint Mode { get; }

    /// <summary>
    /// Masks Mode to its file type bits; 0x4000 is the directory type set by the second
    /// constructor.
    /// </summary>
    public bool IsDirectory => (this.Mode & 0xF000) == 0x4000;

    /// <summary>
    /// Joined with no separator added, so with the second constructor FullName equals Name.
    /// </summary>
    public string FullName => this.Path + this.Name;
    public override string ToString() => this.FullName;
}
