/*
 * Demand event settings: monthly chance and notification lead time in months.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewRegulations", menuName = "Event/New Regulations")]
public class NewRegulationsEventData : DemandEventData
{
    public float ChancePerMonth;
    public int NotificationMonths;
}
