/*
 * Plain data holder for a country: its id, name, a disabled flag and two center points.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class BasicCountry
{
    public String id;

    public string name;

    public Vector2 countryCenter;
    public bool disabled;
    public Vector2 pcCountryCenter;

    public BasicCountry(string id)
    {
        this.id = id;
    }
    /// <summary>
    /// Leaves all fields at defaults, so id and name start null.
    /// </summary>
    public BasicCountry()
    {

    }
}
