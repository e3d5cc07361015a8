/*
 * Marker attribute with no members that may be placed only on methods.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class GameEventFunction : Attribute
{
}
