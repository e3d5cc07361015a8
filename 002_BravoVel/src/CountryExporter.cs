/*
 * Turns a list of Country objects into a plain-text block. StartExport creates a StringWriter,
 * builds the ordered key templates from CreateCountryStats and passes both to CountryWrite, which
 * prints one indented key:value section per country. Templates and writes are paired by index, so
 * the order in CreateCountryStats is the order of keys in the output.
 */
using System.Collections.Generic;
using System.IO;

public static class CountryExporter
{
	public static string StartExport(List<Country> countries)
	{
		string result = string.Empty;
		using (StringWriter stringWriter = new StringWriter())
		{
			// ToString is read inside the using block, so the text is captured before the writer
			// is disposed. An empty list still yields the closing line that holds one space.
			CountryWrite(stringWriter, countries, CreateCountryStats());
			result = stringWriter.ToString();
		}
		return result;
	}

	/// <summary>
	/// Each entry is a composite format string whose {0} receives one field. CountryWrite reads the
	/// entries by fixed indexes 0 to 16, so inserting or reordering entries here shifts which value
	/// lands under which key.
	/// </summary>
	private static List<string> CreateCountryStats()
	{
		List<string> list = new List<string>();
		list.Add(" name:{0}");
		list.Add(" airport:{0}");
		list.Add(" original_population:{0}");
		list.Add(" medical_budget:{0}");
		list.Add(" importance:{0}");
		list.Add(" wealthy:{0}");
		list.Add(" poverty:{0}");
		list.Add(" urban:{0}");
		list.Add(" rural:{0}");
		list.Add(" hot:{0}");
		list.Add(" cold:{0}");
		list.Add(" humid:{0}");
		list.Add(" arid:{0}");
		list.Add(" country_description:{0}");
		list.Add(" base_population_density:{0}");
		list.Add(" airport_pos:{0}");
		list.Add(" fort_pos:{0}");
		return list;
	}

	private static void CountryWrite(StringWriter sw, List<Country> countries, List<string> countryStats)
	{
		foreach (Country country in countries)
		{
			sw.WriteLine(" ");
			// Each section starts with a line holding one space, then the id followed by a colon.
			// The field lines after it each begin with a space, so a country named France gives "
			// name:France".
			sw.WriteLine(country.id + ":");
			sw.WriteLine(countryStats[0], country.name);
			// Booleans are written as "1" or "0" rather than True or False. Numbers and strings go
			// through the format string's default formatting.
			sw.WriteLine(countryStats[1], country.airport ? "1" : "0");
			sw.WriteLine(countryStats[2], country.originalPopulation);
			sw.WriteLine(countryStats[3], country.medicalBudget);
			sw.WriteLine(countryStats[4], country.importance);
			sw.WriteLine(countryStats[5], country.wealthy ? "1" : "0");
			sw.WriteLine(countryStats[6], country.poverty ? "1" : "0");
			sw.WriteLine(countryStats[7], country.urban ? "1" : "0");
			sw.WriteLine(countryStats[8], country.rural ? "1" : "0");
			sw.WriteLine(countryStats[9], country.hot ? "1" : "0");
			sw.WriteLine(countryStats[10], country.cold ? "1" : "0");
			sw.WriteLine(countryStats[11], country.humid ? "1" : "0");
			sw.WriteLine(countryStats[12], country.arid ? "1" : "0");
			sw.WriteLine(countryStats[13], country.countryDescription);
			sw.WriteLine(countryStats[14], country.basePopulationDensity);
			sw.WriteLine(countryStats[15], country.airportPos);
			sw.WriteLine(countryStats[16], country.fortPos);
		}
		// One final line holding one space closes the block. It is written even when the list is
		// empty.
		sw.WriteLine(" ");
	}
}
