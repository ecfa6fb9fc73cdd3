/*
 * Event asset type that adds no fields to BaseEventData.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BrokenVehicle", menuName = "Vehicle/Broken Vehicle")]
public class BrokenVehicleData : BaseEventData
{

}
