/*
 * Writes the chosen air routes under air_routes and the sea routes under ocean_routes. Each route
 * is a one-space line of source id, comma, destination id, colon and frequency.
 */
using System.Collections.Generic;
using System.IO;

public static class RouteExporter
{
    public static string StartExport(List<TravelRoute> selectedAirRoutes, List<TravelRoute> selectedSeaRoutes)
    {
        string outString = string.Empty;
        using( StringWriter sw = new StringWriter() )
        {
			RouteWrite(sw, selectedAirRoutes, selectedSeaRoutes);
			outString = sw.ToString();
        }
        return outString;
    }

    private static void RouteWrite(StringWriter sw, List<TravelRoute> selectedAirRoutes, List<TravelRoute> selectedSeaRoutes)
    {
        sw.WriteLine("air_routes:");
        foreach (TravelRoute route in selectedAirRoutes)
        {
            // Example: source id 4, destination id 7 and frequency 2 give the line " 4,7:2".
            sw.Write(" " + route.source.id);
            sw.Write(",");
            sw.Write(route.destination.id);
            sw.Write(":");
                sw.WriteLine(route.frequency);
        }
        // A line holding a single space separates the two sections.
        sw.WriteLine(" ");
        sw.WriteLine("ocean_routes:");
        foreach (TravelRoute route in selectedSeaRoutes)
        {
            sw.Write(" " + route.source.id);
            sw.Write(",");
            sw.Write(route.destination.id);
            sw.Write(":");
            sw.WriteLine(route.frequency);
        }
    }

}
