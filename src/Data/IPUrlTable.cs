/*
 * Read-only package row: id, name, version, group, type and qualifier text.
 */
namespace Privobex.AlreFen.Data
{
	public interface IPUrlTable
	{
		int Package_Id { get; }
		string Package_Name { get; }
		string Package_Version { get; }
		string PackageGroup_Name { get; }
		string PackageType_Name { get; }
		string Qualifier_Text { get; }
	}
}
