/*
 * Bit flags that combine with bitwise OR; Default (zero) sets none.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet
{
    [Flags]
    public enum FrameworkIdentifierParseFlags
	{
		Default = 0,
 
		AllowAnyVersion = 1
	}
}
