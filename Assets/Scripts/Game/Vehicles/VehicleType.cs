using UnityEngine;

[CreateAssetMenu( fileName = "Vehicle", menuName = "Vehicle/Vehicle" )]
public class VehicleType : ScriptableObject 
{
	public string Name;
	public string Description;
	/// <summary>
	/// Name has no default, while DisplayName falls back to "Vehicle".
	/// </summary>
	public string DisplayName = "Vehicle";

	public int Price;
	public int Capacity1;
	public int Capacity2;
	public int Speed;
	
	public float Comfort1;
	public float Comfort2;
	
	public float FuelConsumption;
	
	public float HP = 100;
	public float MinHP = 10;
    /// <summary>
    /// Both damage ranges default to 0.95 to 1.05, which is 5% either side of 1.
    /// </summary>
    public float DamageFactorMin = .95f;
    public float DamageFactorMax = 1.05f;
	public float VehicleDamageFactorMin = .95f;
	public float VehicleDamageFactorMax = 1.05f;

    public Sprite BigSprite;
	public Sprite SmallSprite;
	public TravelType TravelType;
	public bool Cargo;
	public int unlockMission = 0; // index of a mission; a value of 1 means it's enabled from the start
	public bool TutorialBus = false; // is a bus that is only needed for tutorial purpose

	public VehicleUpgrade[] upgrades;
}
