/*
 * Event settings for damage to one travel type's vehicles: daily chance and damage-based chance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleDamage", menuName = "Event/Vehicle Damage")]
public class VehicleDamageEventData : BaseEventData
{
    public float ChancePerDay;
    public float ChanceFromDamage;
    public TravelType TravelType;
}
