/*
 * Serialization surrogate that saves a UnityEngine Color as four float entries keyed b, a, r and
 * g, and restores each channel by the same key.
 */
using System.Runtime.Serialization;
using UnityEngine;

public sealed class ColorSerializationSurrogate : ISerializationSurrogate
{
	public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
	{
		Color color = (Color)obj;
		info.AddValue("b", color.b);
		info.AddValue("a", color.a);
		info.AddValue("r", color.r);
		info.AddValue("g", color.g);
	}

	public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
	{
		Color color = (Color)obj;
		color.b = (float)info.GetValue("b", color.b.GetType());
		color.a = (float)info.GetValue("a", color.a.GetType());
		color.r = (float)info.GetValue("r", color.r.GetType());
		color.g = (float)info.GetValue("g", color.g.GetType());
		// The caller of the surrogate takes this returned Color as the restored object, not obj.
		return color;
	}
}
