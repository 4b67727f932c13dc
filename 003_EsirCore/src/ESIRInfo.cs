/*
 * Exposes a fixed ESIR number string as a static property.
 */
namespace Esir.Core
{
	public static class EsirInfo
	{
		public static string EsirNumber => "626/1.0";
	}
}
