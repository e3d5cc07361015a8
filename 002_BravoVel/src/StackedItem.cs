// Format types for trade off items with cost

internal class StackedItem
{
	/// <summary>
	/// Running total and value range for one trade-off item with a cost.
	/// </summary>
	public float total;
	public string format;
	public int coolness;
	public int pickCount;
	public float maxVal;
	public float minVal;
	public bool isNegative;
}
