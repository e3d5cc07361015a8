using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Implements the Vector3SerializationSurrogate object.
/// </summary>
public sealed class Vector3SerializationSurrogate : ISerializationSurrogate
{
    /// <summary>
    /// Method called to serialize a Vector3 object.
    /// </summary>
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
        // The keys written here must match the ones read in SetObjectData.
        Vector3 v3 = (Vector3)obj;
        info.AddValue("x", v3.x);
        info.AddValue("y", v3.y);
        info.AddValue("z", v3.z);
    }

    /// <summary>
    /// Method called to deserialize a Vector3 object.
    /// </summary>
    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // Vector3 is a struct, so unboxing gives a copy; the filled copy is what must be returned,
        // and obj itself is left unchanged.
        Vector3 v3 = (Vector3)obj;
        v3.x = (float)info.GetValue("x", typeof(float));
        v3.y = (float)info.GetValue("y", typeof(float));
        v3.z = (float)info.GetValue("z", typeof(float));
        return v3;
    }
}
