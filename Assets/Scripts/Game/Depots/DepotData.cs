/*
 * Holds depot tuning: base cost, upkeep, capacity, repair and overhaul rates and a
 * repaired-vehicle icon sprite, two upgrade tracks (capacity and maintenance) each with a cost,
 * per-level upkeep, per-upgrade gain and maximum level, and overhaul price per HP with a power
 * value.
 */
using UnityEngine;

/// <summary>
/// Depot data scriptable object.
/// </summary>
[CreateAssetMenu(fileName = "Depot", menuName = "Depot")]
public class DepotData : ScriptableObject
{
    public int BaseCost = 10000;
    public int BaseUpkeepCost = 1000;
    public int BaseCapacity = 2;
    public int BaseRepairHpPerDay = 5;
    public float BaseOverhaulHpPerDay = 1;
    public Sprite VehicleRepairedIcon;

    public int CapacityUpgradeCost = 5000;
    public int UpkeepCostPerCapacityLevel = 500;
    public int CapacityPerUpgrade = 2;
    public int MaxUpgradeCapacityLevel = 3;

    public int MaintenanceUpgradeCost = 5000;
    public int UpkeepCostPerMaintenanceLevel = 500;
    public float RepairHpPerDayUpgrade = 5;
    public float OverhaulHpPerDayUpgrade = 0.5f;
    public int MaxUpgradeMaintenanceLevel = 3;

    public int OverhaulPricePerHp = 100;
    public float OverhaulPricePow = 0.9f;
}
