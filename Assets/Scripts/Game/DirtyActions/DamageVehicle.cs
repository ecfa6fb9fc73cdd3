/*
 * Damage-vehicle dirty action asset with the same fields as the crash-vehicle one: description,
 * icon, texts, price factor, vehicle-count chance factor, chance bounds and min and max game days.
 */
using UnityEngine;

[CreateAssetMenu(fileName="DamageVehicle", menuName = "Dirty Actions/Damage Vehicle")]
public class DamageVehicle : BaseDirtyAction
{
    public string Description;
    public Sprite Icon;
    public string SuccessText;
    public string FailureText;
    public float PriceFactor = 0.5f;
    public float VehicleCountChanceFactor = 0.1f;
    public float MinChance = 0.05f;
    public float MaxChance = 0.5f;
    public float MinTimeGameDays = 4;
    public float MaxTimeGameDays = 4;
}
