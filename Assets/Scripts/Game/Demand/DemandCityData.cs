/*
 * Per-city-size demand settings asset: min and max demand counts and min and max incomes for
 * small, medium and large distances, plus ticket price, comfort and speed factors.
 */
using UnityEngine;

[CreateAssetMenu(fileName="City", menuName ="Demand/City")]
public class DemandCityData : ScriptableObject
{
    public float SmallDistanceDemandCountMin;
    public float SmallDistanceDemandCountMax;

    public float MediumDistanceDemandCountMin;
    public float MediumDistanceDemandCountMax;

    public float LargeDistanceDemandCountMin;
    public float LargeDistanceDemandCountMax;

    public int SmallDistanceIncomeMin;
    public int SmallDistanceIncomeMax;

    public int MediumDistanceIncomeMin;
    public int MediumDistanceIncomeMax;

    public int LargeDistanceIncomeMin;
    public int LargeDistanceIncomeMax;

    public float TicketPriceFactor;
    public float ComfortFactor;
    public float SpeedFactor;
}
