/*
 * Read-only identity of one package version: name id and version id, type, name and group text,
 * the version string and a qualifier text.
 */
namespace Privobex.AlreFen.Data;

public interface IPackageVersionId
{
    int PackageName_Id { get; }
    int PackageVersion_Id { get; }
    string PackageType_Name { get; }
    string Package_Name { get; }
    string PackageGroup_Name { get; }
    string Package_Version { get; }
    string Qualifier_Text { get; }
}
