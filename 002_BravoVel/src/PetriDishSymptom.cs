/// <summary>
/// One symptom of the petri dish display, read from the petri dish data file: the tech whose
/// evolution shows it, the tier it belongs to and the graphic drawn for it.
/// </summary>
public class PetriDishSymptom
{
	public string id;
	public string techId;
	public int tier;
	public string graphic;
}
