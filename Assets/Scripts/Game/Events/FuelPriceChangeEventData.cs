/*
 * Fuel price change event asset: daily chance, min and max duration and notification days, and min
 * and max change factors.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FuelPriceChange", menuName = "Event/Fuel Price Change")]
public class FuelPriceChangeEventData : BaseEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public int MinNotificationDays;
    public int MaxNotificationDays;
    public float MinChangeFactor;
    public float MaxChangeFactor;
}
