/// <summary>
/// A popup queued by the model (World.popupMessages) for the interface to show: icon, title, date
/// and text, with the diseases and countries the text's parameters refer to.
/// </summary>
public class PopupMessage
{
	public enum PopupType
	{
		Default,
		Warning
	}

	public string icon;
	public ParameterisedString title;
	public string date;
	public ParameterisedString message;
	public Disease[] diseases;
	public Country[] countries;
	public PopupType popupType;

	public PopupMessage(string icon, ParameterisedString title, string date, ParameterisedString message, Disease disease, Country country = null, PopupType popupType = PopupType.Default)
		: this(icon, title, date, message, disease == null ? new Disease[0] : new Disease[] { disease }, country == null ? new Country[0] : new Country[] { country }, popupType)
	{
	}

	public PopupMessage(string icon, ParameterisedString title, string date, ParameterisedString message, Disease[] diseases, Country[] countries, PopupType popupType = PopupType.Default)
	{
		this.icon = icon;
		this.title = title;
		this.date = date;
		this.message = message;
		this.diseases = diseases ?? new Disease[0];
		this.countries = countries ?? new Country[0];
		this.popupType = popupType;
	}
}
