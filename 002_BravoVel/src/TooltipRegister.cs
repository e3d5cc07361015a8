/*
 * Empty, obsolete marker component with no behaviour.
 */
using System;
using UnityEngine;

[Obsolete("This is now default behaviour for tooltips.")]
public class TooltipRegister : MonoBehaviour
{
}
