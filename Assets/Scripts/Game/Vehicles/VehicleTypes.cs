/*
 * Editor-created asset that GameData.Vehicles points at: the vehicle type list plus broken-vehicle
 * and crash data.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Vehicles", menuName = "Vehicle/Vehicles" )]
public class VehicleTypes : ScriptableObject 
{
	public VehicleType[] Vehicles;
	public BrokenVehicleData VehicleBrokenData;
	public VehicleCrashData VehicleCrashData;
}
