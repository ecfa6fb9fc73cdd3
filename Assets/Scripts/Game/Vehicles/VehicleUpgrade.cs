/*
 * Editor-created asset for one entry of a VehicleType's upgrades array: name, description, price,
 * sprite, and capacity, speed, comfort, fuel and HP values.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "VehicleUpgrade", menuName = "Vehicle/Vehicle Upgrade" )]
public class VehicleUpgrade : ScriptableObject
{
	public string Name;
	public string Description;
	
	public int Price;
	public int Capacity1;
	public int Capacity2;
	public int Speed;
	public float Comfort1;
	public float Comfort2;
	public float FuelConsumption;
	public float HP;
	
	public Sprite Sprite;
}
