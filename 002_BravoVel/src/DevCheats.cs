/*
 * Holds inspector debug-display toggles plus one static flag shared by all code.
 */
using UnityEngine;

public class DevCheats : MonoBehaviour
{

	public bool showInfoWindow = false;
	public bool showDiseaseSliders = false;
    public bool showDiseaseX = false;

    internal static bool cheatsEnabled = false;

}
