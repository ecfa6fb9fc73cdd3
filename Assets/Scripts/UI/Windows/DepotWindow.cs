/*
 * Drives a depot's management window: it shows the depot's vehicles in a grid of slots, its
 * capacity, maintenance and upkeep figures, and handles upgrading or selling the depot and
 * drag-and-drop of vehicles and vehicle types. Setup assigns the depot, and Initialize then fills
 * the slot grid and subscribes to depot, world and language events, which Shutdown removes again.
 * Vehicle slots are filled in order from index 0, and vehicleCount records how many are occupied.
 * Every open window is kept in a static list so the static tutorial-arrow switches can reach all
 * of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DepotWindow : InitBehaviour
{
    [SerializeField]
    private ItemDepot uiItemDepotPrototype;
    [SerializeField]
    private MovingText uiTitle;
    [SerializeField]
    private Text uiUpkeepCost;
    [SerializeField]
    private Text uiUpkeepCostUpg;
    [SerializeField]
    private Text uiCapacity;
    [SerializeField]
    private Text uiCapacityUpg;
    [SerializeField]
    private Text uiMaintenance;
    [SerializeField]
    private Text uiMaintenanceUpg;
    [SerializeField]
    private Transform uiVehicleList;
    [SerializeField]
    private Text uiBottomBarText;
    [SerializeField]
    private Image uiBottomBarMoneyIcon;
    [SerializeField]
    private IconButton uiUpgradeCapacity;
    [SerializeField]
    private IconButton uiUpgradeMaintenance;
    [SerializeField]
    private IconButton uiSell;
    [SerializeField]
    private Sprite roadDepotIcon;
    [SerializeField]
    private Sprite railDepotIcon;
    [SerializeField]
    private Sprite hangarIcon;
    [SerializeField]
    private Image uiWindowIcon;

    /// <summary>
    /// Assigned only through Setup; Initialize and every handler dereference it.
    /// </summary>
    public Depot Depot { get; private set; }
    /// <summary>
    /// Number of leading slots that hold a vehicle; AddVehicle fills the slot at this index, so
    /// slots 0 to vehicleCount-1 are always the occupied ones.
    /// </summary>
    private int vehicleCount;

    /// <summary>
    /// Windows that have run Initialize and not yet Shutdown; read by the static tutorial-arrow
    /// setters.
    /// </summary>
    private static List<DepotWindow> instances = new List<DepotWindow>();
    public static IReadOnlyList<DepotWindow> Instances { get { return instances; } }

    /// <summary>
    /// Remembered so vehicles added to a window after the tutorial switch was set still get the
    /// right arrow state.
    /// </summary>
    private static bool returnToConnectionTutorialArrowVisible = false;
    private static bool overhaulTutorialArrowVisible = false;

    void Start()
    {
        base.Start();
        uiUpgradeCapacity.OnHighlight += CapacityUpgradeInfo;
        uiUpgradeMaintenance.OnHighlight += MaintenanceUpgradeInfo;
        uiSell.OnHighlight += SellInfo;
    }

    public void Setup(Depot depot)
    {
        // The depot is assigned between PreInit and PostInit, and Initialize relies on it being
        // set.
        PreInit();
        Depot = depot;
        PostInit();
    }

    protected override void Initialize()
    {
        uiBottomBarText.text = "";
        uiBottomBarMoneyIcon.gameObject.SetActive(false);

        UpdateTitle();

        switch (Depot.TravelType)
        {
            case TravelType.Road:
                uiWindowIcon.sprite = roadDepotIcon;
                break;
            case TravelType.Rail:
                uiWindowIcon.sprite = railDepotIcon;
                break;
            case TravelType.Air:
                uiWindowIcon.sprite = hangarIcon;
                break;
        }

        // Slot count for a fully upgraded depot; level 1 gives BaseCapacity, e.g. max level 3, 2
        // per upgrade, base 4 gives (3-1)*2+4 = 8 slots.
        int maxCapacity = (Depot.Data.MaxUpgradeCapacityLevel - 1) * Depot.Data.CapacityPerUpgrade + Depot.Data.BaseCapacity; // maximal possible Depot capacity
        // Existing children are reused, so reopening only instantiates the slots still missing.
        while (uiVehicleList.childCount < maxCapacity)
        {
            Instantiate(uiItemDepotPrototype, uiVehicleList);
        }

        for (int i = 0; i < maxCapacity; i++)
        {
            uiVehicleList.GetChild(i).GetComponent<ItemDepot>().SetMode(i < Depot.Capacity ? ItemDepot.Mode.Empty : ItemDepot.Mode.Disabled); // show empty slots within current Depot capacity, and disabled others
        }

        // Vehicles already parked are placed before the OnVehicleAdded subscription, so none is
        // added twice.
        foreach (Vehicle vehicle in Depot.Vehicles)
        {
            AddVehicle(vehicle); // fill Depot with already existing vehicles
        }

        Depot.OnUpgradeCapacity += UpdateCapacityUI;
        Depot.OnUpgradeMaintenance += UpdateMaintenanceUI;
        Depot.OnVehicleAdded += AddVehicle;
        Depot.OnVehicleRemoved += RemoveVehicle;
        UpdateCapacityUI(Depot.CapacityLevel);
        UpdateMaintenanceUI(Depot.MaintenanceLevel);

        CapacityUpgradeInfo(false);
        MaintenanceUpgradeInfo(false);

        World.Instance.OnDepotRemoved += CloseIfRemoved;
        instances.Add(this);

        TextDatabase.OnCurrentLanguageChanged += UpdateTitle;

        // A depot can be sold only outside the tutorial and while it holds no vehicles.
        uiSell.interactable = !World.Instance.IsTutorial && vehicleCount == 0;
    }

    protected override void Shutdown()
    {
        Depot.OnUpgradeCapacity -= UpdateCapacityUI;
        Depot.OnUpgradeMaintenance -= UpdateMaintenanceUI;
        Depot.OnVehicleAdded -= AddVehicle;
        Depot.OnVehicleRemoved -= RemoveVehicle;
        World.Instance.OnDepotRemoved -= CloseIfRemoved;
        // Reset so a later Setup starts filling slots from index 0 again.
        vehicleCount = 0;
        instances.Remove(this);
        TextDatabase.OnCurrentLanguageChanged -= UpdateTitle;
    }

    private void UpdateTitle()
    {
        uiTitle.Text = TextDatabase.Translate(Depot.Station.Name);
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(Depot.Station.Position);
    }

    public void Drop(DropArea.DropEventData data)
    {
        // Setting accept while data.drop is false still marks the window as a valid target during
        // hovering; a vehicle or type of another travel type leaves accept untouched.
        if (data.obj is Vehicle)
        {
            Vehicle vehicle = data.obj as Vehicle;
            if (vehicle.TravelType == Depot.TravelType)
            {
                data.accept = true;
                if (data.drop)
                {
                    WorldView.Instance.SendVehicleToDepot(vehicle, Depot);
                }
            }
        }
        else if (data.obj is VehicleType)
        {
            VehicleType vehicleType = data.obj as VehicleType;
            if (vehicleType.TravelType == Depot.TravelType)
            {
                data.accept = true;
                if (data.drop)
                {
                    WorldView.Instance.BuyVehicle(vehicleType, Depot);
                }
            }
        }
    }

    public void SellDepot()
    {
        HUD.Instance.ShowSellDepotMessageBox(Depot);
    }

    public void UpgradeCapacity()
    {
        // A false result is reported to the player as lack of money.
        if (!World.Instance.UpgradeDepotCapacity(Depot))
            HUD.Instance.ShowNoMoneyError();
    }

    public void UpgradeMaintenance()
    {
        if (!World.Instance.UpgradeDepotMaintenance(Depot))
            HUD.Instance.ShowNoMoneyError();
    }

    /// <summary>
    /// Highlight handler of the capacity button: true shows the upgrade price in the bottom bar and
    /// the capacity and upkeep increases, false clears them.
    /// </summary>
    private void CapacityUpgradeInfo(bool b)
    {
        if (b)
        {
            uiBottomBarText.text = Depot.Data.CapacityUpgradeCost.ToString("N0");
            uiBottomBarMoneyIcon.gameObject.SetActive(true);

            uiCapacityUpg.text = $"+{Depot.Data.CapacityPerUpgrade}";
            // uiUpkeepCostUpg is shared with the maintenance preview, so whichever button is
            // highlighted writes it.
            uiUpkeepCostUpg.text = $"+{Depot.Data.UpkeepCostPerCapacityLevel}";
        }
        else
        {
            uiBottomBarText.text = "";
            uiBottomBarMoneyIcon.gameObject.SetActive(false);

            uiCapacityUpg.text = "";
            uiUpkeepCostUpg.text = "";
        }
    }

    private void MaintenanceUpgradeInfo(bool b)
    {
        if (b)
        {
            uiBottomBarText.text = Depot.Data.MaintenanceUpgradeCost.ToString("N0");
            uiBottomBarMoneyIcon.gameObject.SetActive(true);

            uiMaintenanceUpg.text = $"+{Depot.Data.RepairHpPerDayUpgrade}";
            uiUpkeepCostUpg.text = $"+{Depot.Data.UpkeepCostPerMaintenanceLevel}";
        }
        else
        {
            uiBottomBarText.text = "";
            uiBottomBarMoneyIcon.gameObject.SetActive(false);

            uiMaintenanceUpg.text = "";
            uiUpkeepCostUpg.text = "";
        }
    }

    private void SellInfo(bool b)
    {
        if (b)
        {
            // Shows what selling the depot would pay while the sell button is highlighted.
            uiBottomBarText.text = Depot.SellingCost.ToString("N0");
            uiBottomBarMoneyIcon.gameObject.SetActive(true);
        }
        else
        {
            uiBottomBarText.text = "";
            uiBottomBarMoneyIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The level argument is not read; figures come straight from Depot.
    /// </summary>
    private void UpdateCapacityUI(int level)
    {
        uiCapacity.text = $"{Depot.Vehicles.Count}/{Depot.Capacity}";
        uiUpkeepCost.text = Depot.UpkeepCost.ToString();
        // Upgrading also needs the game settings to allow depot upgrades.
        uiUpgradeCapacity.interactable = Depot.CapacityUpgradeAvailable && World.Instance.GameSettings.allowedDepotUpgrades;
        
        // Only the free slots up to the current capacity are switched to Empty; slots beyond it
        // keep the Disabled mode set in Initialize.
        for (int i = vehicleCount; i < Depot.Capacity; i++)
        {
            uiVehicleList.GetChild(i).GetComponent<ItemDepot>().SetMode(ItemDepot.Mode.Empty);
        }
    }

    private void UpdateMaintenanceUI(int level)
    {
        uiMaintenance.text = $"{Depot.MaintenanceSpeed:N1}";
        uiUpkeepCost.text = Depot.UpkeepCost.ToString();
        uiUpgradeMaintenance.interactable = Depot.MaintenanceUpgradeAvailable && World.Instance.GameSettings.allowedDepotUpgrades;
    }

    private void AddVehicle(Vehicle vehicle)
    {
        // Takes the first free slot, so it assumes the depot never holds more vehicles than the
        // slot grid has children.
        ItemDepot itemDepot = uiVehicleList.GetChild(vehicleCount).GetComponent<ItemDepot>();
        itemDepot.Setup(vehicle, Depot, uiBottomBarText, uiBottomBarMoneyIcon);
        itemDepot.SetMode(ItemDepot.Mode.Vehicle);

        // Arrows follow the current static tutorial flags, but only for vehicles that meet the
        // same conditions the static setters check.
        if (vehicle.CurrentHP == vehicle.CurrentFullHP)
        {
            itemDepot.SetReturnToConnectionTutorialArrowVisible(returnToConnectionTutorialArrowVisible);
        }

        if (vehicle.CurrentFullHP / vehicle.MaxFullHP <= 0.75f)
        {
            itemDepot.SetOverhaulTutorialArrowVisible(overhaulTutorialArrowVisible);
        }

        vehicleCount++;
        UpdateCapacityUI(Depot.CapacityLevel);
        uiSell.interactable = !World.Instance.IsTutorial && vehicleCount == 0;
    }

    private void RemoveVehicle(Vehicle vehicle)
    {
        for (int i = 0; i < uiVehicleList.childCount; i++)
        {
            ItemDepot itemDepot = uiVehicleList.GetChild(i).GetComponent<ItemDepot>();
            if (itemDepot.Vehicle == vehicle)
            {
                // Unity destroys objects at the end of the frame, so the slot is reparented first
                // to leave the list at once and keep later child indices correct.
                itemDepot.transform.SetParent(transform);
                Destroy(itemDepot.gameObject);
                vehicleCount--;
                // A replacement is appended at the end so the grid keeps maxCapacity slots; e.g.
                // capacity 4 of 6 slots with 3 vehicles, removing the one in slot 1 shifts the
                // others to slots 0 and 1, and UpdateCapacityUI then marks slots 2 and 3 Empty.
                itemDepot = Instantiate(uiItemDepotPrototype, uiVehicleList);
                itemDepot.SetMode(Depot.CapacityLevel == Depot.Data.MaxUpgradeCapacityLevel ? ItemDepot.Mode.Empty : ItemDepot.Mode.Disabled);
                break;
            }
        }
        
        UpdateCapacityUI(Depot.CapacityLevel);
        uiSell.interactable = !World.Instance.IsTutorial && vehicleCount == 0;
    }

    private void CloseIfRemoved(Depot depot)
    {
        // Other depots' removal events are ignored.
        if (depot == Depot)
            Destroy(gameObject);
    }

    /// <summary>
    /// Applies to every open window; turning on shows the arrow only on slots whose vehicle is
    /// fully repaired, turning off hides it on all slots.
    /// </summary>
    public static void SetReturnToConnectionTutorialArrowVisible(bool v)
    {
        returnToConnectionTutorialArrowVisible = v;
        foreach (DepotWindow window in instances)
        {
            for (int i = 0; i < window.uiVehicleList.childCount; i++)
            {
                ItemDepot itemDepot = window.uiVehicleList.GetChild(i).GetComponent<ItemDepot>();
                if (v)
                {
                    if (itemDepot.Vehicle != null && itemDepot.Vehicle.CurrentHP == itemDepot.Vehicle.CurrentFullHP)
                    {
                        itemDepot.SetReturnToConnectionTutorialArrowVisible(true);
                    }
                }
                else
                {
                    itemDepot.SetReturnToConnectionTutorialArrowVisible(false);
                }
            }
        }
    }

    /// <summary>
    /// Turning on shows the overhaul arrow only where the vehicle's repairable maximum is at most
    /// 75% of its full maximum HP; turning off hides it everywhere.
    /// </summary>
    public static void SetOverhaulTutorialArrowVisible(bool v)
    {
        overhaulTutorialArrowVisible = v;
        foreach (DepotWindow window in instances)
        {
            for (int i = 0; i < window.uiVehicleList.childCount; i++)
            {
                ItemDepot itemDepot = window.uiVehicleList.GetChild(i).GetComponent<ItemDepot>();
                if (v)
                {
                    if (itemDepot.Vehicle != null && itemDepot.Vehicle.CurrentFullHP / itemDepot.Vehicle.MaxFullHP <= 0.75f)
                    {
                        itemDepot.SetOverhaulTutorialArrowVisible(true);
                    }
                }
                else
                {
                    itemDepot.SetOverhaulTutorialArrowVisible(false);
                }
            }
        }
    }
}
