/*
 * Read-only identity of a package name row: a numeric id plus type, name and group text.
 */
namespace Privobex.AlreFen.Data;

public interface IPackageNameId
{
    int PackageName_Id { get; }
    string PackageType_Name { get; }
    string Package_Name { get; }
    string PackageGroup_Name { get; }
}
