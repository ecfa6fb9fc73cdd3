/*
 * Shows one vehicle upgrade as a list item: its icon, translated name and description, stat
 * bonuses, price hint, and either a buy button or a mark once bought. Setup stores the vehicle,
 * the upgrade index and a shared price label between the base class's PreInit and PostInit calls.
 * Initialize fills the item and subscribes to the vehicle's upgrade and state events and to
 * language changes, and Shutdown removes the same handlers. Upgrade buys through WorldView and
 * reports to analytics, while hovering writes the price into the shared label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemVehicleUpgrade : InitBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    //Настройка
    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private Text uiName;

    [SerializeField]
    private Text uiDesc;

    [SerializeField]
    private GameObject uiUpgradeButton;

    [SerializeField]
    private GameObject uiMark;

    [SerializeField]
    private Image uiBackground;

    [SerializeField]
    private GameObject uiSlotCapacity1;

    [SerializeField]
    private GameObject uiSlotCapacity2;

    [SerializeField]
    private GameObject uiSlotCargo;

    [SerializeField]
    private GameObject uiSlotSpeed;

    [SerializeField]
    private GameObject uiSlotComfort1;

    [SerializeField]
    private GameObject uiSlotComfort2;

    [SerializeField]
    private GameObject uiSlotFuelConsumption;

    [SerializeField]
    private GameObject uiSlotHP;

    [SerializeField]
    private Text uiCapacity1;

    [SerializeField]
    private Text uiCapacity2;

    [SerializeField]
    private Text uiCargo;

    [SerializeField]
    private Text uiSpeed;

    [SerializeField]
    private Stars uiComfort1;

    [SerializeField]
    private Stars uiComfort2;

    [SerializeField]
    private Text uiFuelConsumption;

    [SerializeField]
    private Text uiHP;

    [SerializeField]
    private Sprite normalBackground;

    [SerializeField]
    private Sprite highlightedBackground;

    [SerializeField]
    private Sprite disabledBackground;

    [SerializeField]
    private Text uiHint;

    /// <summary>
    /// Label shared with other items and supplied by Setup; hovering fills it and leaving clears
    /// it.
    /// </summary>
    public Text priceText;

    //Состояние
    public Vehicle Vehicle { get; private set; }

    public int UpgradeIndex { get; private set; }

    //Команды
    public void Setup(Vehicle vehicle, int upgradeIndex, Text priceText)
    {
        PreInit();

        this.Vehicle = vehicle;
        this.UpgradeIndex = upgradeIndex;
        this.priceText = priceText;

        PostInit();
    }

    //Runtime
    protected override void Initialize()
    {
        VehicleUpgrade upgrade = Vehicle.GetUpgrade(UpgradeIndex);

        uiIcon.sprite = upgrade.Sprite;
        uiIcon.SetNativeSize();

        this.UpdateTexts();

        // N0 rounds to a whole number and groups thousands by the current culture, so a Capacity1
        // of 1500 shows as "+1,500" in English cultures.
        this.uiCapacity1.text = string.Format("+{0:N0}", upgrade.Capacity1);
        this.uiCapacity2.text = string.Format("+{0:N0}", upgrade.Capacity2);
        this.uiCargo.text = string.Format("+{0:N0}", upgrade.Capacity2);
        this.uiSpeed.text = string.Format("+{0:N0}", upgrade.Speed);
        // The stars get the base comfort and the base plus the bonus, e.g. base 2 with bonus 1
        // passes 2 and 3.
        this.uiComfort1.SetStarCount(Vehicle.VehicleType.Comfort1, Vehicle.VehicleType.Comfort1 + upgrade.Comfort1);
        this.uiComfort2.SetStarCount(Vehicle.VehicleType.Comfort2, Vehicle.VehicleType.Comfort2 + upgrade.Comfort2);
        this.uiFuelConsumption.text = string.Format("{0:N0}", upgrade.FuelConsumption);
        this.uiHP.text = string.Format("{0:N0}", upgrade.HP);

        bool active = Vehicle.IsUpgradeActive(UpgradeIndex);

        uiUpgradeButton.SetActive(!active);
        // The button is visible only while the upgrade is inactive, and clickable only when the
        // vehicle is not crashed and the game settings allow upgrades; UpdateState repeats this
        // rule.
        uiUpgradeButton.GetComponent<Button>().interactable = !(Vehicle.GetState is Vehicle.CrashedState) && World.Instance.GameSettings.allowedVehicleUpgrades;

        uiMark.SetActive(active);

        // When upgrades are disallowed, the disabled sprite wins regardless of whether the upgrade
        // is active.
        if (World.Instance.GameSettings.allowedVehicleUpgrades)
        {
            uiBackground.sprite = active ? highlightedBackground : normalBackground;
        }
        else
        {
            uiBackground.sprite = disabledBackground;
        }

        // A slot is hidden when its bonus is zero.
        uiSlotCapacity1.SetActive(upgrade.Capacity1 != 0);
        // Capacity2 goes to the passenger slot or the cargo slot depending on the type's Cargo
        // flag, never both.
        uiSlotCapacity2.SetActive(upgrade.Capacity2 != 0 && !Vehicle.VehicleType.Cargo);
        uiSlotCargo.SetActive(upgrade.Capacity2 != 0 && Vehicle.VehicleType.Cargo);
        uiSlotSpeed.SetActive(upgrade.Speed != 0);
        uiSlotComfort1.SetActive(upgrade.Comfort1 != 0);
        uiSlotComfort2.SetActive(upgrade.Comfort2 != 0);
        uiSlotFuelConsumption.SetActive(upgrade.FuelConsumption != 0);
        uiSlotHP.SetActive(upgrade.HP != 0);

        // Set once here; unlike the name and description, it is not refreshed on a language
        // change.
        uiHint.text = Vehicle.GetUpgrade(UpgradeIndex).Price.ToString("N0");

        // Each subscription here has a matching removal in Shutdown, so the vehicle and
        // TextDatabase stop calling this item after it shuts down.
        Vehicle.OnUpgradedChanged += UpdateUpgrade;

        Vehicle.OnStateChanged += UpdateState;

        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    protected override void Shutdown()
    {
        Vehicle.OnUpgradedChanged -= UpdateUpgrade;

        Vehicle.OnStateChanged -= UpdateState;

        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    private void UpdateTexts()
    {
        VehicleUpgrade upgrade = Vehicle.GetUpgrade(UpgradeIndex);

        this.uiName.text = TextDatabase.Translate(upgrade.Name);
        this.uiDesc.text = TextDatabase.Translate(upgrade.Description);
    }

    private void UpdateState(BaseVehicle.State state)
    {
        // The passed state is not used; the current state is read again from Vehicle.
        uiUpgradeButton.GetComponent<Button>().interactable = !(Vehicle.GetState is Vehicle.CrashedState) && World.Instance.GameSettings.allowedVehicleUpgrades;
    }

    private void UpdateUpgrade(int index, bool active)
    {
        // The vehicle raises this event for every one of its upgrades, so changes to other indices
        // are ignored.
        if (index != UpgradeIndex)
        {
            return;
        }
        
        uiUpgradeButton.SetActive(!active);
        uiMark.SetActive(active);

        if (World.Instance.GameSettings.allowedVehicleUpgrades)
        {
            uiBackground.sprite = active ? highlightedBackground : normalBackground;
        }
        else
        {
            uiBackground.sprite = disabledBackground;
        }
    }

    //Методы
    public void Upgrade()
    {
        // A false result is treated as a lack of money. On success this method leaves the item's
        // look alone; that change comes through UpdateUpgrade.
        bool result = WorldView.Instance.BuyVehicleUpgrade(Vehicle, UpgradeIndex);
        if (!result)
        {
            HUD.Instance.ShowNoMoneyError();
            return;
        }
        HUD.Instance.HideHint(false);

            //Аналитика
        Analytics.VehicleUpgraded(Vehicle.VehicleType.Name, Vehicle.VehicleType.TravelType, uiName.text, 
            WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        priceText.text = Vehicle.GetUpgrade(UpgradeIndex).Price.ToString("N0");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving clears the shared label to an empty string.
        priceText.text = "";
    }
}
