/*
 * Demand settings asset: base ticket price per km, comfort and speed as min and max pairs with
 * ranges, a maximum real-time wait, base income bounds, and comfort and speed weights; no field
 * has a default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DynamicDemand", menuName = "Demand/Dynamic Demand")]
public class DynamicDemandData : ScriptableObject
{
    public float MinBaseTicketPricePerKm;
    public float MaxBaseTicketPricePerKm;
    public float TicketPricePerKmRange;

    public float MinBaseComfort;
    public float MaxBaseComfort;
    public float ComfortRange;

    public float MinBaseSpeed;
    public float MaxBaseSpeed;
    public float SpeedRange;

    public float MaxWaitTimeRealSecs;

    public float MinBaseIncome;
    public float MaxBaseIncome;

    public float ComfortWeight;
    public float SpeedWeight;
}
