/*
 * Runs the manager office panel for one travel type. Before an office exists it shows a buy
 * prompt. Once the player's OnManagerSet reports a manager of this type, UpdateOffice switches to
 * the office view and fills AllManagers with the default repair and overhaul thresholds. It keeps
 * one SlotManagerVehicle per assigned vehicle through the manager's add and remove events, and
 * AllManagers maps 0–100 percent scroll values to 0–1 thresholds sent to World. Vehicles can also
 * be assigned by drag and drop or all at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllManagers : MonoBehaviour
{
    [SerializeField] private Scroll uiRepairScroll;
    [SerializeField] private Scroll uiOverhaulScroll;
    [SerializeField] private Text uiRepairText;
    [SerializeField] private Text uiOverhaulText;
    [SerializeField] private Image uiRepairImage;
    [SerializeField] private Image uiOverhaulImage;

    private Manager manager;

    public void Setup(Manager manager)
    {
        this.manager = manager;
        // Scroll values are percentages, e.g. a threshold of 0.25 becomes 25; the setters below
        // are called directly so the texts, fills and World thresholds follow the manager's
        // values.
        uiRepairScroll.CurrentValue = manager.RepairThreshold * 100f;
        uiOverhaulScroll.CurrentValue = manager.OverhaulThreshold * 100f;
        SetRepairValue(manager.RepairThreshold * 100f);
        SetOverhaulValue(manager.OverhaulThreshold * 100f);
    }

    public void SetRepairValue(float value)
    {
        uiRepairText.text = string.Format("{0:N0}%", value);
        uiRepairImage.fillAmount = value * 0.01f;

        World.Instance.SetManagerDefaultRepairThreshold(manager, value * 0.01f);
    }

    public void SetOverhaulValue(float value)
    {
        uiOverhaulText.text = string.Format("{0:N0}%", value);
        // The overhaul fill is inverted: 30% gives a fill of 0.7, while the repair fill for 30% is
        // 0.3.
        uiOverhaulImage.fillAmount = 1 - value * 0.01f;

        World.Instance.SetManagerDefaultOverhaulThreshold(manager, value * 0.01f);
    }
}

public class ManagersPanel : MonoBehaviour
{
    [SerializeField] private TravelType travelType;
    [SerializeField] private SlotManagerVehicle slotManagerVehiclePrototype;
    [SerializeField] private Transform uiContent;
    [SerializeField] private GameObject uiBuyOffice;
    [SerializeField] private GameObject uiOfficeContent;
    [SerializeField] private GameObject uiBuyManagerTutorialArrow;
    [SerializeField] private IconToggle uiAutoAssign;
    [SerializeField] private AllManagers uiAllManagers;
    [SerializeField] private Text uiLicenceText;


    private Manager manager;

    private SlotManagerVehicle emptySlot;

    private void Start()
    {
        // The empty slot is created first; AddVehicle moves it back to the end after each new row.
        emptySlot = Instantiate(slotManagerVehiclePrototype, uiContent);
        emptySlot.Setup(travelType);

        var player = WorldView.Instance.Player;
        player.OnManagerSet += UpdateOffice;
        UpdateOffice(player.GetManager(travelType));
        // With no manager for this type yet, the toggle starts off.
        uiAutoAssign.isOn = player.GetManager(travelType)?.AutoAssign ?? false;

        UpdateLicenceTexts();
        TextDatabase.OnCurrentLanguageChanged += UpdateLicenceTexts;
    }

    private void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateLicenceTexts;
    }

    private void UpdateLicenceTexts()
    {
        string licence;
        switch (travelType)
        {
            default:
            // Any other travel type falls through to the road text key.
            case TravelType.Road:
                licence = "managers_panel.rent_office_text.road"; break;
            case TravelType.Rail:
                licence = "managers_panel.rent_office_text.rail"; break;
            case TravelType.Air:
                licence = "managers_panel.rent_office_text.air"; break;
        }

        // The {value} placeholder is replaced with the office price in N0 format, e.g. 150000
        // shows as 150,000 under en-US; this re-runs whenever the language changes.
        uiLicenceText.text = TextDatabase.Translate(licence).Replace("{value}", GameData.Data.GetManagerData(travelType).OfficePrice.ToString("N0"));
    }

    private void UpdateOffice(Manager manager)
    {
        // Ignores null and managers of other travel types, since each panel subscribes to the same
        // player event.
        if (manager != null && manager.TravelType == travelType)
        {
            this.manager = manager;

            uiAllManagers.Setup(manager);

            manager.OnVehicleAdded += AddVehicle;
            manager.OnVehicleRemoved += RemoveVehicle;
            uiBuyOffice.SetActive(false);
            uiOfficeContent.SetActive(true);

            Tutorial.Instance?.ManagersOfficeBought();

            // Existing vehicles keep their own thresholds, whereas AddVehicle gives new ones the
            // manager's defaults.
            foreach (Vehicle v in manager.Vehicles)
                Instantiate(slotManagerVehiclePrototype, uiContent).Setup(v, v.RepairThreshold, v.OverhaulThreshold);
        }
    }

    private void AddVehicle(Vehicle vehicle)
    {
        Instantiate(slotManagerVehiclePrototype, uiContent).Setup(vehicle, manager.RepairThreshold, manager.OverhaulThreshold);
        emptySlot.transform.SetAsLastSibling();
        Tutorial.Instance?.VehicleAssignedToManager();
    }

    private void RemoveVehicle(Vehicle vehicle)
    {
        // The child count is read once, and the loop stops at the first slot whose Vehicle
        // matches, so at most one row is destroyed.
        for (int i = 0, c = uiContent.childCount; i < c; ++i)
            if (uiContent.GetChild(i).GetComponent<SlotManagerVehicle>().Vehicle == vehicle)
            {
                Destroy(uiContent.GetChild(i).gameObject);
                break;
            }
    }

    public void BuyOffice()
    {
        WorldView.Instance.BuyManagerOffice(travelType);
    }

    public void SetAutoAssign(bool b)
    {
        World.Instance.SetAutoAssign(WorldView.Instance.Player, travelType, b);
    }

    public void AssignAll()
    {
        if (manager == null)
            return;

        // Only vehicles with no manager and of this panel's travel type are assigned.
        foreach (Vehicle vehicle in WorldView.Instance.Player.Vehicles)
            if (vehicle.Manager == null && vehicle.TravelType == travelType)
                World.Instance.AssignVehicleToManager(manager, vehicle);
    }

    public void Drop(DropArea.DropEventData data)
    {
        if (data.obj is Vehicle)
        {
            var vehicle = data.obj as Vehicle;
            if (vehicle.TravelType == travelType)
            {
                // accept is set for any vehicle of this type so a hover can be accepted; the
                // assignment happens only when data.drop is true.
                data.accept = true;
                if (data.drop)
                    WorldView.Instance.AssignVehicleToManager(manager, vehicle);
            }
        }
    }

    public void SetBuyOfficeTutorialArrowVisible(bool visible)
    {
        uiBuyManagerTutorialArrow?.SetActive(visible);
    }
}
