/*
 * Shows the sprite of one vehicle upgrade and keeps this object active only while that upgrade is
 * active, by following the vehicle's OnUpgradedChanged event from Initialize until Shutdown.
 */
using UnityEngine.UI;
using UnityEngine;

public class ItemUpgradeView : InitBehaviour
{
    public Vehicle Vehicle { get; private set; }
    public int UpgradeIndex { get; private set; }

    public void Setup(Vehicle vehicle, int upgradeIndex)
    {
        PreInit();

        Vehicle = vehicle;
        UpgradeIndex = upgradeIndex;

        PostInit();
    }

    protected override void Initialize()
    {
        if (Vehicle == null)
            return;

        Vehicle.OnUpgradedChanged += UpdateUpgrade;

        GetComponent<Image>().sprite = Vehicle.GetUpgrade(UpgradeIndex).Sprite;
        UpdateUpgrade(UpgradeIndex, Vehicle.IsUpgradeActive(UpgradeIndex));
    }

    protected override void Shutdown()
    {
        if (Vehicle == null)
            return;

        Vehicle.OnUpgradedChanged -= UpdateUpgrade;
    }

    void UpdateUpgrade(int upgradeIndex, bool active)
    {
        // The event reports every upgrade index, so changes to other upgrades are ignored.
        if (upgradeIndex == UpgradeIndex)
            gameObject.SetActive(active);
    }
}
