/*
 * Drives one slot in the depot window's vehicle grid, switching between an empty, disabled or
 * occupied look and, when a vehicle is assigned, showing its picture, stats, HP bars, price and
 * the repair, overhaul, sell and return actions. Setup hands it the vehicle, the depot and the
 * window's shared bottom-bar price text and money icon, which the slot writes to while its
 * overhaul or sell button is highlighted. Initialize subscribes to the vehicle's events only when
 * a vehicle is present, and Shutdown removes the same subscriptions. Update refreshes HP bars and
 * button states every frame, overriding some of the values the event handlers set.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemDepot : InitBehaviour
{
    [SerializeField]
    private MovingText uiTitle;
    [SerializeField]
    private Image uiImage;
    [SerializeField]
    private DriverImage uiDriverImage;
    [SerializeField]
    private HpBar uiHp;
    [SerializeField]
    private HpBar uiIrreparableHp;

    [SerializeField]
    private Stars uiComfort2;
    [SerializeField]
    private Stars uiComfort1;
    [SerializeField]
    private Text uiCapacity2;
    [SerializeField]
    private Text uiCapacity1;
    [SerializeField]
    private Text uiSpeed;
    [SerializeField]
    private Text uiConsumption;
    [SerializeField]
    private Text uiTotalHP;
    [SerializeField]
    private Text uiPrice;

    [SerializeField]
    private IconButton uiSellButton;
    [SerializeField]
    private GameObject uiOverlay;
    [SerializeField]
    private GameObject uiRepair;
    [SerializeField]
    private GameObject uiOverhaul;
    [SerializeField]
    private GameObject uiSubsidiary;
    [SerializeField]
    private GameObject uiComfort2Icon;
    [SerializeField]
    private GameObject uiComfort1Icon;
    [SerializeField]
    private GameObject uiCapacityCargoIcon;
    [SerializeField]
    private GameObject uiCapacity2Icon;
    [SerializeField]
    private GameObject uiCapacity1Icon;
    [SerializeField]
    private GameObject uiEmpty;
    [SerializeField]
    private GameObject uiDisabled;
    [SerializeField]
    private GameObject uiVehicle;
    [SerializeField]
    private IconButton uiOverhaulButton;
    [SerializeField]
    private IconButton uiReturnToConnection;

    [SerializeField]
    private GameObject uiReturnToConnectionTutorialArrow;
    [SerializeField]
    private GameObject uiOverhaulTutorialArrow;

    public Vehicle Vehicle { get; private set; }
    public Depot Depot { get; private set; }

    /// <summary>
    /// Shared with the owning window and its other slots; this slot writes it only through its
    /// highlight and price handlers.
    /// </summary>
    private Text priceText;
    private Image moneyIcon;

    /// <summary>
    /// Records which button is highlighted, so a price change rewrites the bottom bar with the
    /// matching figure.
    /// </summary>
    private BottomTextType bottomTextType = BottomTextType.None;

    public void Setup(Vehicle vehicle, Depot depot, Text priceText, Image moneyIcon)
    {
        PreInit();
        Vehicle = vehicle;
        Depot = depot;
        this.priceText = priceText;
        this.moneyIcon = moneyIcon;
        PostInit();
    }

    /// <summary>
    /// Exactly one of the three child objects ends up active for the given mode.
    /// </summary>
    public void SetMode(Mode mode)
    {
        uiEmpty.SetActive(mode == Mode.Empty);
        uiDisabled.SetActive(mode == Mode.Disabled);
        uiVehicle.SetActive(mode == Mode.Vehicle);
    }

    protected override void Initialize()
    {
        // A slot without a vehicle only clears its title and subscribes to nothing, matching the
        // null check in Shutdown.
        if (Vehicle != null)
        {
            VehicleType vehicleType = Vehicle.VehicleType;
            uiImage.sprite = vehicleType.SmallSprite;
            uiImage.SetNativeSize();
            uiDriverImage.Setup(Vehicle.DriverFace);

            uiComfort2.gameObject.SetActive(!vehicleType.Cargo);
            uiComfort2Icon.SetActive(!vehicleType.Cargo);
            // The first-class comfort row and the Capacity1 icon appear only on passenger vehicles
            // whose type has a nonzero Capacity1.
            uiComfort1.gameObject.SetActive(!vehicleType.Cargo && vehicleType.Capacity1 > 0);
            uiComfort1Icon.SetActive(!vehicleType.Cargo && vehicleType.Capacity1 > 0);
            uiCapacityCargoIcon.SetActive(vehicleType.Cargo);
            uiCapacity2Icon.SetActive(!vehicleType.Cargo && vehicleType.Capacity2 > 0);
            uiCapacity1Icon.SetActive(!vehicleType.Cargo && vehicleType.Capacity1 > 0);

            UpdateVehiclePrice(Vehicle.CurrentPrice);
            UpdateParams(0, false);
            UpdateName(Vehicle.Name);
            RefreshState(Vehicle.GetState);
            UpdateReturnToLastConnection(Vehicle.CurrentConnection);

            UpdateSubsidiary(Vehicle.Subsidiary);

            // In the tutorial, selling and overhauling through the slot are blocked.
            if (World.Instance.IsTutorial)
            {
                uiSellButton.interactable = false;
                uiOverhaulButton.interactable = false;
            }

            Vehicle.OnStateChanged += RefreshState;
            uiOverhaulButton.OnHighlight += UpdateOverhaulBottomText;
            uiSellButton.OnHighlight += UpdateSellBottomText;
            Vehicle.OnUpgradedChanged += UpdateParams;

            Vehicle.OnCurrentConnectionChanged += UpdateReturnToLastConnection;
            Vehicle.OnCurrentPriceChanged += UpdateVehiclePrice;

            Vehicle.OnSubsidiaryChanged += UpdateSubsidiary;
            
            Vehicle.OnNameChanged += UpdateName;
        }
        else
        {
            uiTitle.Text = "";
        }
    }

    protected override void Shutdown()
    {
        if (Vehicle != null)
        {
            Vehicle.OnStateChanged -= RefreshState;
            uiOverhaulButton.OnHighlight -= UpdateOverhaulBottomText;
            uiSellButton.OnHighlight -= UpdateSellBottomText;
            Vehicle.OnUpgradedChanged -= UpdateParams;

            Vehicle.OnCurrentConnectionChanged -= UpdateReturnToLastConnection;
            Vehicle.OnCurrentPriceChanged -= UpdateVehiclePrice;

            Vehicle.OnSubsidiaryChanged -= UpdateSubsidiary;

            Vehicle.OnNameChanged -= UpdateName;
        }
    }

    private void UpdateName(string name)
    {
        uiTitle.Text = name;
    }

    private void UpdateReturnToLastConnection(Connection connection)
    {
        // Returning needs both a known connection and no subsidiary; UpdateSubsidiary applies the
        // same rule from the other input.
        uiReturnToConnection.interactable = connection != null && Vehicle.Subsidiary == null;
    }

    private void UpdateOverhaulBottomText(bool b)
    {
        bottomTextType = b ? BottomTextType.Overhaul : BottomTextType.None;
        // The overhaul price is computed by the depot for this vehicle each time the button is
        // highlighted.
        priceText.text = b ? Depot.CalcOverhaulPrice(Vehicle).ToString("N0") : "";
        moneyIcon.gameObject.SetActive(b);
    }

    private void UpdateSellBottomText(bool b)
    {
        bottomTextType = b ? BottomTextType.Sell : BottomTextType.None;
        priceText.text = b ? Vehicle.CurrentPrice.ToString("N0") : "";
        moneyIcon.gameObject.SetActive(b);
    }

    private void UpdateVehiclePrice(int price)
    {
        uiPrice.text = price.ToString("N0");

        // Keeps the bottom bar in step with the new price according to the highlighted button.
        switch (bottomTextType)
        {
            case BottomTextType.None:
                priceText.text = Vehicle.CurrentPrice.ToString("N0");
                break;

            case BottomTextType.Overhaul:
                priceText.text = Depot.CalcOverhaulPrice(Vehicle).ToString("N0");
                break;

            case BottomTextType.Sell:
                priceText.text = Vehicle.CurrentPrice.ToString("N0");
                break;
        }
    }

    private void UpdateSubsidiary(Subsidiary subsidiary)
    {
        uiReturnToConnection.interactable = Vehicle.CurrentConnection != null && subsidiary == null;
        // Vehicles belonging to a subsidiary cannot be overhauled; Update recomputes this button
        // every frame anyway.
        uiOverhaulButton.interactable = !World.Instance.IsTutorial && subsidiary == null;

        uiSubsidiary.SetActive(subsidiary != null);
    }

    /// <summary>
    /// Both arguments are ignored; every stat is rebuilt from the vehicle compared with its type.
    /// </summary>
    private void UpdateParams(int upgradeIndex, bool active)
    {
        VehicleType vehicleType = Vehicle.VehicleType;

        uiComfort2.SetStarCount(vehicleType.Comfort2, Vehicle.Comfort2);
        uiComfort1.SetStarCount(vehicleType.Comfort1, Vehicle.Comfort1);

        // Shows the type's base value followed by the difference in the upgrade colour, e.g. base
        // 40 and actual 46 give 40 with +6; a negative difference already carries its minus sign,
        // so no plus is added.
        int cap2Diff = Vehicle.Capacity2 - vehicleType.Capacity2;
        if (cap2Diff > 0)
        {
            uiCapacity2.text = $"{vehicleType.Capacity2}<color={PlayerColors.UpgradeColor}>+{cap2Diff}</color>";
        }
        else if (cap2Diff < 0)
        {
            uiCapacity2.text = $"{vehicleType.Capacity2}<color={PlayerColors.UpgradeColor}>{cap2Diff}</color>";
        }
        else
        {
            // An unchanged capacity of zero is shown as blank.
            if(Vehicle.Capacity2 > 0)
                uiCapacity2.text = vehicleType.Capacity2.ToString();
            else
                uiCapacity2.text = "";
        }

        int cap1Diff = Vehicle.Capacity1 - vehicleType.Capacity1;
        if (cap1Diff > 0)
        {
            uiCapacity1.text = $"{vehicleType.Capacity1}<color={PlayerColors.UpgradeColor}>+{cap1Diff}</color>";
        }
        else if (cap1Diff < 0)
        {
            uiCapacity1.text = $"{vehicleType.Capacity1}<color={PlayerColors.UpgradeColor}>{cap1Diff}</color>";
        }
        else
        {
            if(Vehicle.Capacity1 > 0)
                uiCapacity1.text = vehicleType.Capacity1.ToString();
            else
                uiCapacity1.text = "";
        }

        int speedDiff = Vehicle.Speed - vehicleType.Speed;
        if (speedDiff > 0)
        {
            uiSpeed.text = $"{vehicleType.Speed}<color={PlayerColors.UpgradeColor}>+{speedDiff}</color>";
        }
        else if (speedDiff < 0)
        {
            uiSpeed.text = $"{vehicleType.Speed}<color={PlayerColors.UpgradeColor}>{speedDiff}</color>";
        }
        else
        {
            uiSpeed.text = Vehicle.Speed.ToString();
        }

        float consumptionDiff = Vehicle.FuelConsumption - vehicleType.FuelConsumption;
        if (consumptionDiff > 0)
        {
            uiConsumption.text = $"{vehicleType.FuelConsumption}<color={PlayerColors.UpgradeColor}>+{consumptionDiff}</color>";
        }
        else if (consumptionDiff < 0)
        {
            uiConsumption.text = $"{vehicleType.FuelConsumption}<color={PlayerColors.UpgradeColor}>{consumptionDiff}</color>";
        }
        else
        {
            uiConsumption.text = Vehicle.FuelConsumption.ToString();
        }

        float hpDiff = Vehicle.MaxFullHP - vehicleType.HP;
        if (hpDiff > 0)
        {
            uiTotalHP.text = $"{vehicleType.HP}<color={PlayerColors.UpgradeColor}>+{hpDiff}</color>";
        }
        else if (hpDiff < 0)
        {
            uiTotalHP.text = $"{vehicleType.HP}<color={PlayerColors.UpgradeColor}>{hpDiff}</color>";
        }
        else
        {
            // The unchanged HP value is formatted with thousands separators, unlike the coloured
            // variants.
            uiTotalHP.text = vehicleType.HP.ToString("N0");
        }
    }

    public void ReturnToConnection()
    {
        Connection connection = Vehicle.CurrentConnection;
        if (connection != null)
        {
            // In career mission 0, a vehicle that is not fully repaired cannot be sent back and
            // gets an error message instead.
            if (World.Instance.CareerMode && World.Instance.MissionIndex == 0 && Vehicle.CurrentHP < Vehicle.CurrentFullHP)
            {
                HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.vehicle_not_fixed"));
            }
            else
            {
                WorldView.Instance.SendVehicleToConnection(Vehicle, connection);
            }
        }
    }

    public void Overhaul()
    {
        if (!World.Instance.Overhaul(Depot, Vehicle))
        {
            HUD.Instance.ShowNoMoneyError();
        }
        else
        {
            // Only a successful overhaul is reported to the tutorial, if one exists.
            Tutorial.Instance?.OverhaulStarted();
        }
    }

    public void Sell()
    {
        if (Vehicle.CanSell)
            HUD.Instance.ShowSellVehicleMessageBox(Vehicle);
    }

    /// <summary>
    /// The drag item is filled only when the vehicle may leave: career mission 0 needs full repair,
    /// and subsidiary vehicles are never handed over.
    /// </summary>
    public void DragVehicle(DragItem.Item item)
    {
        if (World.Instance.CareerMode && World.Instance.MissionIndex == 0 && Vehicle.CurrentHP < Vehicle.CurrentFullHP)
        {
            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.vehicle_not_fixed"));
        }
        else if (Vehicle.Subsidiary == null)
        {
            item.item = Vehicle;
        }
    }

    private void RefreshState(BaseVehicle.State state)
    {
        // Dims the slot whenever the vehicle's state does not place it in this depot.
        uiOverlay.SetActive(state.GetDepot != Depot);
    }

    private void Update()
    {
        if (Vehicle != null)
        {
            // E.g. max 100, repairable max 80 and current 60 give an HP bar of 0.6 and an
            // irreparable bar of 1 - 0.8 = 0.2.
            uiHp.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
            uiIrreparableHp.Value = 1 - (Vehicle.CurrentFullHP / Vehicle.MaxFullHP);

            // Overhaul is offered only when the vehicle is not already queued, has lost repairable
            // maximum HP, is outside the tutorial and has no subsidiary.
            uiOverhaulButton.interactable = !Depot.OverhaulList.Contains(Vehicle) && Vehicle.CurrentFullHP < Vehicle.MaxFullHP && !World.Instance.IsTutorial && Vehicle.Subsidiary == null;
            uiOverhaul.SetActive(Depot.OverhaulList.Contains(Vehicle) && Vehicle.GetDepot == Depot);
            // The repair marker shows during an overhaul here or while the depot is repairing this
            // vehicle.
            uiRepair.SetActive(uiOverhaul.activeSelf || Depot.CurrentlyRepairing == Vehicle);

            if (World.Instance.IsTutorial)
            {
                // In the tutorial this per-frame rule replaces the connection and subsidiary rule,
                // allowing a return only at full repair.
                uiReturnToConnection.interactable = Vehicle.CurrentHP == Vehicle.CurrentFullHP;
            }
        }
    }

    public void SetReturnToConnectionTutorialArrowVisible(bool v)
    {
        uiReturnToConnectionTutorialArrow.SetActive(v);
    }

    public void SetOverhaulTutorialArrowVisible(bool v)
    {
        uiOverhaulTutorialArrow.SetActive(v);
    }

    /// <summary>
    /// Visual state of a slot, chosen by the window from its capacity and occupancy.
    /// </summary>
    public enum Mode
    {
        Empty, Disabled, Vehicle
    }

    /// <summary>
    /// Which button currently drives the shared bottom-bar price text.
    /// </summary>
    public enum BottomTextType
    {
        None, Overhaul, Sell
    }
}
