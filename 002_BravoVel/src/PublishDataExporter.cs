/*
 * Formats a PublishData as a publish: header followed by one-space key:value lines for visibility,
 * publish id, the published flag and the image counter text, returned as one string.
 */
using System.IO;

public static class PublishDataExporter
{
    public static string StartExport(PublishData publish)
	{
		string outString = string.Empty;
		using(StringWriter sw = new StringWriter())
		{
			sw.WriteLine("publish:");
			sw.WriteLine(" visibility:{0}", publish.visibility);
			sw.WriteLine(" publish_id:{0}", publish.publishId);
            sw.WriteLine(" has_published:{0}", publish.hasPublished);
			sw.WriteLine(" image_counter_text:{0}", publish.imageCounterText);
			outString = sw.ToString();
		}
		return outString;
	}
}
