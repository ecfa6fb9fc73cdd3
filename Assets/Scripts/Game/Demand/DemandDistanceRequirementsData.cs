/*
 * Per-distance requirement asset: a maximum wait in real seconds, and for price per km, comfort
 * and speed a base min and max pair plus a range value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DistanceRequirements", menuName = "Demand/DistanceRequirements")]
public class DemandDistanceRequirementsData : ScriptableObject
{
    public float MaxWaitTimeRealSecs = 10;

    public float BasePricePerKmMin = 0.4f;
    public float BasePricePerKmMax = 0.5f;
    public float PricePerKmRange = 0.1f;

    public float BaseComfortMin = 0.8f;
    public float BaseComfortMax = 1.5f;
    public float ComfortRange = 0.3f;

    public float BaseSpeedMin = 70;
    public float BaseSpeedMax = 110;
    public float SpeedRange = 20;
}
