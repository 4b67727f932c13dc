/*
 * Holds the database path kept in the JSON app settings file.
 */
using System.Text.Json.Serialization;

namespace Esir.Core
{


	public class EsirAppSettings
	{
		public string DBPath { get; set; }
	}





}
