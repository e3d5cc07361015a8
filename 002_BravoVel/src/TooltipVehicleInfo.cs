using UnityEngine;

/// <summary>
/// Tracker for that customises the actual content of a tooltip#
/// </summary>
public class TooltipVehicleInfo : TooltipObject
{
    public GameObject vehicle;

    public void Update() 
    {
        // Runs every frame. If the component or either endpoint is missing, the variables keep
        // their last values.
        VehicleObject vehicle = this.vehicle.GetComponent<VehicleObject>();
		if (vehicle != null && vehicle.source != null && vehicle.destination != null)
		{
			var source = vehicle.source;
			var destination = vehicle.destination;
			// This is the name of the GameObject that carries the VehicleObject.
			Variables["name"]        = vehicle.name;
			Variables["source"]      = source.name;
			Variables["destination"] = destination.name;
		}
    }
}
