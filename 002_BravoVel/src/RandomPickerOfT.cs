using System.Collections.Generic;

/// <summary>
/// Weighted random choice among items; Pick gives default(T) when nothing was added.
/// </summary>
public class RandomPicker<T>
{
	private readonly List<T> items = new List<T>();
	private readonly RandomPicker picker;

	public RandomPicker() : this(CRand.Instance)
	{
	}

	public RandomPicker(IRand rand)
	{
		picker = new RandomPicker(rand);
	}

	public void Add(T item, float weight)
	{
		picker.AddPossibility(items.Count, weight);
		items.Add(item);
	}

	public T Pick()
	{
		int index = picker.Pick();
		return index < 0 ? default(T) : items[index];
	}
}
