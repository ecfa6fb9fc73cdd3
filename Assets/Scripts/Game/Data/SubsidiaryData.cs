/*
 * Editor-created asset of subsidiary settings, one per travel type, picked by
 * GameData.GetSubsidiaryData: price, action period, demand spending limits, vehicle cap, upkeep
 * and upgrade steps.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Subsidiary", menuName = "Subsidiary" )]
public class SubsidiaryData : ScriptableObject {
    public int Price = 100000;
    public float ActionPeriod = 2.0f;
    public int MaxDemandPrice = 5000;
    public int DemandBudget = 50000;
    public int MaxVehicleCount = 10;
    public int Upkeep = 2000;
    public int UpgradePrice = 10000;
    public int UpgradeVehicles = 5;
    public int UpgradeUpkeep = 1000;
    public int MaxUpgradeCount = 5;
}
