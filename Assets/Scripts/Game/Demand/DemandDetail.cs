/*
 * Asset with a duration in days, a price, and multipliers by city size, distance and group; every
 * multiplier defaults to 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName="DemandDetail", menuName ="Demand/Demand Detail")]
public class DemandDetail : ScriptableObject
{
    public int DurationDays;
    public int Price;

    public float SmallCityFactor = 1;
    public float MediumCityFactor = 1;
    public float LargeCityFactor = 1;

    public float ShortDistanceFactor = 1;
    public float MediumDistanceFactor = 1;
    public float LongDistanceFactor = 1;

    public float PoorFactor = 1;
    public float RichFactor = 1;
    public float CargoFactor = 1;
}
