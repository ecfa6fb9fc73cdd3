/*
 * BaseEventData subclass with no fields of its own, created as an editor asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleCrash", menuName = "Vehicle/Vehicle Crash")]
public class VehicleCrashData : BaseEventData {
}
