using UnityEngine;

[CreateAssetMenu( fileName = "Hub", menuName = "Hub" )]
public class HubData : ScriptableObject
{
	public int BaseCost = 10000;			// Cost to build a hub for base capacity
	public int BaseUpkeepCost = 1000;		// Upkeep cost to run a hub for base capacity for one month
	public int BaseCapacity = 2;			// Capacity of the base hub in vehicles

	public int CapacityUpgradeCost = 5000;	// Cost per additional capacity level per vehicle to be hosted at the hub

	public int UpkeepCostPerCapacityLevel = 500;	// Upkeep cost per capacity level

	/// <summary>
	/// With these defaults, base capacity 2 plus 3 upgrades of 2 gives 8 vehicles.
	/// </summary>
	public int CapacityPerUpgrade = 2;	// +2 vehicles capacity per upgrade
	public int MaxUpgradeCapacityLevel = 3; // max 3 upgrade steps

	public float MaxDistance = 2.0f;    // maximum distance a hub can be away from a player's city

	public float IncomeFactor = .9f;    // a hub must be this much the amount of money to be bought
}
