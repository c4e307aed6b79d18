/*
 * Read-only record of one symbol file and the package version holding it.
 */
namespace Privobex.AlreFen.Data
{
	public interface INuGetSymbols
	{
		byte[] Symbol_Id { get; }
		string SymbolFileName_Text { get; }
		int Symbol_Age { get; }
		string Package_Id { get; }
		string Package_Version_Text { get; }
		string Package_SymbolFilePath_Text { get; }
	}
}
