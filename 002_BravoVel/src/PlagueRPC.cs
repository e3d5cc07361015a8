/*
 * Attribute with no members or usage limits, applied only as a marker.
 */
using System;

public class PlagueRPC : Attribute
{
}
