/*
 * Shows one vehicle's details in a tabbed window and keeps them current. Setup assigns the
 * vehicle, then Initialize fills every panel and subscribes to change events on the vehicle, the
 * world and the text database, and Shutdown removes those same handlers. Most vehicle events lead
 * to UpdateValues, which rebuilds the passenger rows and recomputes capacity, balance and feedback
 * bars from scratch, while Update refreshes the health bars and ownership time every frame. Price
 * edits from the input fields and arrow buttons are sent to World, and the fields are redrawn when
 * the vehicle raises its price events. A static list of open windows lets one call toggle the
 * feedback tutorial arrow on all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VehicleWindow : InitBehaviour
{
    /// <summary>
    /// Prototypes cloned at runtime: one per passenger destination row, one per feedback entry and
    /// one per upgrade slot.
    /// </summary>
    [SerializeField] private ItemPassengersVehicle itemPassengersVehiclePrototype;
    [SerializeField] private FeedbackText feedbackTextPrototype;
    [SerializeField] private ItemVehicleUpgrade itemVehicleUpgradePrototype;

    [SerializeField] private MovingText uiTitle;
    [SerializeField] private HpBar uiHpBar;
    [SerializeField] private HpBar uiIrreparableHpBar;
    [SerializeField] private TabToggle uiOverviewTabToggle;
    [SerializeField] private TabToggle uiPassengersTabToggle;
    [SerializeField] private TabToggle uiStatisticsTabToggle;
    [SerializeField] private TabToggle uiFeedbackTabToggle;
    [SerializeField] private TabToggle uiUpgradesTabToggle;
    [SerializeField] private Text uiSpeed;
    /// <summary>
    /// The numeric suffixes follow the vehicle's two classes: 2 is economy, the "poor" price box
    /// and, on cargo vehicles, the cargo hold; 1 is first class and the "rich" price box.
    /// </summary>
    [SerializeField] private Stars uiComfort2;
    [SerializeField] private Stars uiComfort1;
    [SerializeField] private Text uiBalanceLastMonth;
    [SerializeField] private Text uiBalanceTotal;
    [SerializeField] private Text uiCapacity2;
    [SerializeField] private Text uiCapacity1;
    [SerializeField] private Text uiCapacityCargo;
    [SerializeField] private Image uiVehicle;
    [SerializeField] private DriverImage uiDriverImage;
    [SerializeField] private Text uiDestination;
    [SerializeField] private Text uiConsumption;
    [SerializeField] private Text uiTimeOwned;
    [SerializeField] private RectTransform uiPassengers;
    [SerializeField] private Image uiWindowIcon;
    /// <summary>
    /// Initialize picks one of these by the vehicle's TravelType. A travel type other than Road,
    /// Rail or Air leaves the icon unchanged.
    /// </summary>
    [SerializeField] private Sprite busIcon;
    [SerializeField] private Sprite trainIcon;
    [SerializeField] private Sprite planeIcon;
    [SerializeField] private Transform uiUpgrardeList;
    [SerializeField] private Text uiUpgrardePrice;
    [SerializeField] private GameObject uiEconomyClass;
    [SerializeField] private GameObject uiFirstClass;
    [SerializeField] private GameObject uiCargo;
    [SerializeField] private TabToggle uiUpgradeTab;
    [SerializeField] private GameObject uiFeedbackTabTutorialArrow;
    [SerializeField] private GameObject uiIconPeople2;
    [SerializeField] private GameObject uiIconPeople1;
    [SerializeField] private GameObject uiIconCargo;
    [SerializeField] private GameObject uiComfortColumn;
    [SerializeField] private GameObject uiBackgroundPrice2;
    [SerializeField] private GameObject uiBackgroundPrice1;
    [SerializeField] private GameObject uiBackgroundSpeed2;
    [SerializeField] private GameObject uiBackgroundSpeed1;
    [SerializeField] private GameObject uiBackgroundComfort2;
    [SerializeField] private GameObject uiBackgroundComfort1;
    /// <summary>
    /// Fill images whose amount and green-yellow-red tint are set by SetFeedbackBar.
    /// </summary>
    [SerializeField] private Image uifbPrice2;
    [SerializeField] private Image uifbPrice1;
    [SerializeField] private Image uifbSpeed2;
    [SerializeField] private Image uifbSpeed1;
    [SerializeField] private Image uifbComfort2;
    [SerializeField] private Image uifbComfort1;
    [SerializeField] private GameObject uiSimpleFeedback;
    [SerializeField] private GameObject uiFeedbackList;
    [SerializeField] private Transform uiFeedbackListContent;
    /// <summary>
    /// Initialize and SetPriceChangeAllowed show each box only for a matching cargo flag and a
    /// non-zero class capacity, and only while priceChangeAllowed is true.
    /// </summary>
    [SerializeField] private GameObject uiPriceBoxPoor;
    [SerializeField] private GameObject uiPriceBoxRich;
    [SerializeField] private GameObject uiPriceBoxCargo;
    [SerializeField] private GameObject uiTicketPrice;
    [SerializeField] private GameObject uiCargoPrice;
    [SerializeField] private InputField uiPricePoor;
    [SerializeField] private InputField uiPriceRich;
    [SerializeField] private InputField uiPriceCargo;
    [SerializeField] private Button uiPricePoorUp;
    [SerializeField] private Button uiPricePoorDown;
    [SerializeField] private Button uiPriceRichUp;
    [SerializeField] private Button uiPriceRichDown;
    [SerializeField] private Button uiPriceCargoUp;
    [SerializeField] private Button uiPriceCargoDown;

    /// <summary>
    /// Feedback entries in arrival order, because AddFeedback appends. Index 0 is therefore the
    /// oldest entry, which RemoveOldestFeedback destroys.
    /// </summary>
    private List<FeedbackText> feedbacks = new List<FeedbackText>();
    /// <summary>
    /// When false, the price boxes are hidden and their inputs and buttons are disabled. Initialize
    /// sets it to false through SetPriceChangeAllowed while the world is a tutorial.
    /// </summary>
    private bool priceChangeAllowed = true;

    public Vehicle Vehicle { get; private set; }

    /// <summary>
    /// Each initialized window is added at the end of Initialize and removed in Shutdown. The list
    /// backs VehicleWindowCount and the tutorial arrow toggle.
    /// </summary>
    private static List<VehicleWindow> instances = new List<VehicleWindow>();
    public static int VehicleWindowCount { get { return instances.Count; } }
    /// <summary>
    /// Static so that a window opened after SetFeedbackTabTutorialArrowVisible starts with the same
    /// arrow state as the ones already open.
    /// </summary>
    private static bool feedbackTabTutorialArrowVisible = false;



    /// <summary>
    /// The vehicle is assigned between the two base calls. Initialize returns at once while Vehicle
    /// is null, so the window shows no vehicle data until Setup has supplied one.
    /// </summary>
    public void Setup(Vehicle vehicle)
    {
        PreInit();
        Vehicle = vehicle;
        uiUpgrardePrice.text = "";
        PostInit();
    }

    protected override void Initialize()
    {
        if (this.Vehicle == null)
            return;

        switch (this.Vehicle.TravelType)
        {
            case TravelType.Road:
                uiWindowIcon.sprite = busIcon;
                break;
            case TravelType.Rail:
                uiWindowIcon.sprite = trainIcon;
                break;
            case TravelType.Air:
                uiWindowIcon.sprite = planeIcon;
                break;
        }

        uiTitle.Text = this.Vehicle.Name;
        uiDriverImage.Setup(this.Vehicle.DriverFace);
        uiVehicle.sprite = this.Vehicle.VehicleType.BigSprite;
        // Native size first gives the image the sprite's pixel dimensions, and preserveAspect then
        // keeps later layout scaling from distorting it.
        uiVehicle.SetNativeSize();
        uiVehicle.preserveAspect = true;
        UpdateHpBar();
        // UpdateParams ignores its arguments, so 0 and false simply run the same refresh an
        // upgrade event triggers, which ends in UpdateValues.
        UpdateParams(0, false);
        UpdateNextStop(this.Vehicle.NextStation);

        // Reuses existing upgrade items, creates the missing ones and destroys the surplus. With 5
        // upgrades and 3 children, items 0–2 are set up again and 3–4 are instantiated. With 2
        // upgrades and 4 children, items 0–1 are set up and children 3 then 2 are destroyed.
        int upgradesCount = this.Vehicle.UpgradeCount;
        int existingUpgradesCount = uiUpgrardeList.childCount;
        for (int i = 0; i < Mathf.Min(upgradesCount, existingUpgradesCount); i++)
        {
            uiUpgrardeList.GetChild(i).GetComponent<ItemVehicleUpgrade>().Setup(this.Vehicle, i, this.uiUpgrardePrice);
        }
        for (int i = existingUpgradesCount; i < upgradesCount; i++)
        {
            Instantiate(itemVehicleUpgradePrototype, uiUpgrardeList).Setup(this.Vehicle, i, this.uiUpgrardePrice);
        }
        // Runs from the last child down so that each index still refers to the intended surplus
        // child.
        for (int i = existingUpgradesCount - 1; i >= upgradesCount; i--)
        {
            Destroy(uiUpgrardeList.GetChild(i).gameObject);
        }

        // Each subscription made here has a matching removal in Shutdown. Any handler added here
        // needs its removal there as well, or the vehicle keeps calling a destroyed window.
        this.Vehicle.OnPassengersChange += UpdateValues;
        this.Vehicle.OnNextStationChanged += UpdateNextStop;
        this.Vehicle.OnVisibilityChanged += DestroyIfNotVisible;
        this.Vehicle.OnUpgradedChanged += UpdateParams;
        this.Vehicle.OnLastMonthBalanceChanged += UpdateLastMonthBalance;
        this.Vehicle.OnNameChanged += UpdateName;
        // Passenger icons depend on whether the vehicle is cargo; the slot-2 cargo icon replaces
        // the economy icon. Class backgrounds appear only for classes with capacity.
        this.uiIconPeople2.SetActive(this.Vehicle.Capacity2 > 0 && !this.Vehicle.VehicleType.Cargo);
        this.uiIconPeople1.SetActive(this.Vehicle.Capacity1 > 0);
        this.uiIconCargo.SetActive(this.Vehicle.Capacity2 > 0 && this.Vehicle.VehicleType.Cargo);
        this.uiComfortColumn.SetActive(!this.Vehicle.VehicleType.Cargo);
        this.uiBackgroundPrice2.SetActive(this.Vehicle.Capacity2 > 0);
        this.uiBackgroundSpeed2.SetActive(this.Vehicle.Capacity2 > 0);
        this.uiBackgroundComfort2.SetActive(this.Vehicle.Capacity2 > 0);    
        this.uiBackgroundPrice1.SetActive(this.Vehicle.Capacity1 > 0);
        this.uiBackgroundSpeed1.SetActive(this.Vehicle.Capacity1 > 0);
        this.uiBackgroundComfort1.SetActive(this.Vehicle.Capacity1 > 0);

        // Subscribes first, then pushes the current prices once so the fields are filled before
        // any price change arrives.
        this.Vehicle.OnPricePerKm2Changed += UpdatePrice2;
        this.Vehicle.OnPricePerKm1Changed += UpdatePrice1;
        UpdatePrice2(this.Vehicle.PricePerKm2);
        UpdatePrice1(this.Vehicle.PricePerKm1);
        UpdateSubsidiary(this.Vehicle.Subsidiary);

        UpdateTexts();
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
        World.Instance.OnVehicleRemoved += DestroyWindow;

        // Picks up the shared arrow state in case it was switched on before this window opened.
        uiFeedbackTabTutorialArrow.SetActive(feedbackTabTutorialArrowVisible);

        // At Easy difficulty or below only the simple feedback bars are shown; above Easy only the
        // itemized feedback list is shown. Both are still filled.
        uiSimpleFeedback.SetActive(World.Instance.GameSettings.difficulty <= GameSettings.Difficulty.Easy);
        uiFeedbackList.SetActive(World.Instance.GameSettings.difficulty > GameSettings.Difficulty.Easy);
        // The vehicle's existing feedback is copied into the list before subscribing, so later
        // entries arrive only through OnFeedbackAdded.
        foreach (Vehicle.Feedback fb in this.Vehicle.Feedbacks)
            AddFeedback(fb);
        this.Vehicle.OnFeedbackAdded += AddFeedback;
        this.Vehicle.OnOldestFeedbackRemoved += RemoveOldestFeedback;
        this.Vehicle.OnSubsidiaryChanged += UpdateSubsidiary;

        // Slot 2 drives the poor box on passenger vehicles and the cargo box on cargo vehicles;
        // slot 1 drives the rich box only on passenger vehicles.
        uiPriceBoxPoor.SetActive(!this.Vehicle.VehicleType.Cargo && this.Vehicle.Capacity2 > 0 && priceChangeAllowed);
        uiPriceBoxRich.SetActive(!this.Vehicle.VehicleType.Cargo && this.Vehicle.Capacity1 > 0 && priceChangeAllowed);
        uiPriceBoxCargo.SetActive(this.Vehicle.VehicleType.Cargo && this.Vehicle.Capacity2 > 0 && priceChangeAllowed);
        uiTicketPrice.SetActive(!this.Vehicle.VehicleType.Cargo && priceChangeAllowed);
        uiCargoPrice.SetActive(this.Vehicle.VehicleType.Cargo && priceChangeAllowed);

        // Runs after the boxes above so that hiding and disabling the price controls overrides the
        // visibility just set.
        if (World.Instance.IsTutorial)
        {
            SetPriceChangeAllowed(false);
        }

        // Registered last, once every field is set up, so SetFeedbackTabTutorialArrowVisible only
        // reaches fully initialized windows.
        instances.Add(this);
    }

    protected override void Shutdown()
    {
        // The feedback entries are destroyed here because they are parented to the list content
        // and would otherwise remain in it.
        foreach (FeedbackText fb in feedbacks)
            Destroy(fb.gameObject);
        feedbacks.Clear();
        this.Vehicle.OnPassengersChange -= UpdateValues;
        this.Vehicle.OnNextStationChanged -= UpdateNextStop;
        this.Vehicle.OnVisibilityChanged -= DestroyIfNotVisible;
        this.Vehicle.OnUpgradedChanged -= UpdateParams;
        this.Vehicle.OnLastMonthBalanceChanged -= UpdateLastMonthBalance;
        this.Vehicle.OnNameChanged -= UpdateName;
        this.Vehicle.OnFeedbackAdded -= AddFeedback;
        this.Vehicle.OnOldestFeedbackRemoved -= RemoveOldestFeedback;
        this.Vehicle.OnSubsidiaryChanged -= UpdateSubsidiary;
        this.Vehicle.OnPricePerKm2Changed -= UpdatePrice2;
        this.Vehicle.OnPricePerKm1Changed -= UpdatePrice1;
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
        World.Instance.OnVehicleRemoved -= DestroyWindow;
        instances.Remove(this);
    }

    /// <summary>
    /// The next-stop name is the only text this window translates, so a language change only needs
    /// that refresh.
    /// </summary>
    private void UpdateTexts()
    {
        UpdateNextStop(this.Vehicle.NextStation);
    }

    /// <summary>
    /// Ignores its argument and reads Vehicle.Subsidiary directly. Price controls are interactable
    /// only while price changes are allowed and the vehicle has no subsidiary.
    /// </summary>
    private void UpdateSubsidiary(Subsidiary subsidiary)
    {
        uiPricePoor.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceRich.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceCargo.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPricePoorUp.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPricePoorDown.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceRichUp.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceRichDown.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceCargoUp.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
        uiPriceCargoDown.interactable = priceChangeAllowed && this.Vehicle.Subsidiary == null;
    }

    private void UpdateParams(int upgradeIndex, bool active)
    {
        // Shows the base type speed with the upgrade difference appended in the upgrade colour.
        // With base 80 and current 95 the text is "80+15 km/h"; for a negative difference the
        // minus sign comes from the number itself.
        int speedDiff = this.Vehicle.Speed - this.Vehicle.VehicleType.Speed;
        if (speedDiff > 0) {
            uiSpeed.text = string.Format("{0}<color={1}>+{2}</color> km/h", this.Vehicle.VehicleType.Speed, PlayerColors.UpgradeColor, speedDiff);
        } else if(speedDiff < 0) {
            uiSpeed.text = string.Format("{0}<color={1}>{2}</color> km/h", this.Vehicle.VehicleType.Speed, PlayerColors.UpgradeColor, speedDiff);
        }
        else {
            uiSpeed.text = string.Format("{0} km/h", this.Vehicle.VehicleType.Speed);
        }

        // Each star row receives both the type's base comfort and the vehicle's current comfort.
        uiComfort2.SetStarCount(this.Vehicle.VehicleType.Comfort2, this.Vehicle.Comfort2);
        uiComfort1.SetStarCount(this.Vehicle.VehicleType.Comfort1, this.Vehicle.Comfort1);
        uiConsumption.text = string.Format("{0}", this.Vehicle.VehicleType.FuelConsumption);
        UpdateValues();
    }

    /// <summary>
    /// The balance argument is ignored, because UpdateValues reads both balances from the vehicle.
    /// </summary>
    private void UpdateLastMonthBalance(long balance)
    {
        UpdateValues();
    }

    /// <summary>
    /// Rebuilds every value-dependent widget from the vehicle's current state. It is called on
    /// passenger changes, upgrades and monthly balance changes.
    /// </summary>
    private void UpdateValues()
    {
        // Old rows are destroyed before new ones are created, so each call replaces the passenger
        // rows instead of adding to them.
        for (int i = uiPassengers.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(uiPassengers.transform.GetChild(i).gameObject);
        }

        // Each tuple holds a class-1 count, a class-2 count and a destination station. A class-1
        // entry merges only into a tuple whose class-1 count is positive, and a class-2 entry only
        // into one whose class-2 count is positive. As a result, a station can have up to two
        // rows, one per class. For example, class-1 passengers (3, A) and (2, A) plus class-2
        // passengers (5, A) give the rows (5, 0, A) and (0, 5, A).
        List<(int, int, Station)> destinations = new List<(int, int, Station)>();
        foreach (Vehicle.Passenger passenger in this.Vehicle.Passengers1)
        {
            bool added = false;
            for (int i = 0; i < destinations.Count; i++)
            {
                var destination = destinations[i];
                if (destination.Item1 > 0 && destination.Item3 == passenger.destination)
                {
                    destination.Item1 += passenger.count;
                    // The tuple is a value type, so the modified copy must be written back into
                    // the list.
                    destinations[i] = destination;
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                destinations.Add((passenger.count, 0, passenger.destination));
            }
        }
        foreach (Vehicle.Passenger passenger in this.Vehicle.Passengers2)
        {
            bool added = false;
            for (int i = 0; i < destinations.Count; i++)
            {
                var destination = destinations[i];
                if (destination.Item2 > 0 && destination.Item3 == passenger.destination)
                {
                    destination.Item2 += passenger.count;
                    destinations[i] = destination;
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                destinations.Add((0, passenger.count, passenger.destination));
            }
        }
        foreach (var destination in destinations)
        {
            // Passing false keeps the row's local layout values under the new parent instead of
            // its world position.
            ItemPassengersVehicle item = Instantiate(itemPassengersVehiclePrototype, uiPassengers.transform, false);
            item.Setup(destination.Item1, destination.Item2, destination.Item3, this.Vehicle.VehicleType.Cargo);
        }

        // "N0" prints grouped thousands with no decimals using the current culture. In en-US,
        // 1234567 becomes "1,234,567".
        uiBalanceLastMonth.text = this.Vehicle.BalanceLastMonth.ToString("N0");
        uiBalanceTotal.text = this.Vehicle.BalanceTotal.ToString("N0");

        // Shows passengers aboard against the type's base capacity, with the upgrade difference
        // appended. With 12 aboard, a base of 40 and a capacity of 50, the text is "12/40+10".
        int cap2Diff = this.Vehicle.Capacity2 - this.Vehicle.VehicleType.Capacity2;
        if (cap2Diff > 0)
        {
            uiCapacity2.text = string.Format("{0}/{1}<color={3}>+{2}</color>", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2, cap2Diff, PlayerColors.UpgradeColor);
        }
        else if (cap2Diff < 0)
        {
            uiCapacity2.text = string.Format("{0}/{1}<color={3}>{2}</color>", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2, cap2Diff, PlayerColors.UpgradeColor);
        }
        else
        {
            uiCapacity2.text = string.Format("{0}/{1}", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2);
        }

        int cap1Diff = this.Vehicle.Capacity1 - this.Vehicle.VehicleType.Capacity1;
        if (cap1Diff > 0)
        {
            uiCapacity1.text = string.Format("{0}/{1}<color={3}>+{2}</color>", this.Vehicle.Passenger1Count, this.Vehicle.VehicleType.Capacity1, cap1Diff, PlayerColors.UpgradeColor);
        }
        else if (cap1Diff < 0)
        {
            uiCapacity1.text = string.Format("{0}/{1}<color={3}>{2}</color>", this.Vehicle.Passenger1Count, this.Vehicle.VehicleType.Capacity1, cap1Diff, PlayerColors.UpgradeColor);
        }
        else
        {
            uiCapacity1.text = string.Format("{0}/{1}", this.Vehicle.Passenger1Count, this.Vehicle.VehicleType.Capacity1);
        }

        // Cargo vehicles reuse slot 2 for their hold, so the cargo label repeats the slot-2
        // calculation.
        if (this.Vehicle.VehicleType.Cargo)
        {
            cap2Diff = this.Vehicle.Capacity2 - this.Vehicle.VehicleType.Capacity2;
            if (cap2Diff > 0)
            {
                uiCapacityCargo.text = string.Format("{0}/{1}<color={3}>+{2}</color>", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2, cap2Diff, PlayerColors.UpgradeColor);
            }
            else if (cap2Diff < 0)
            {
                uiCapacityCargo.text = string.Format("{0}/{1}<color={3}>{2}</color>", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2, cap2Diff, PlayerColors.UpgradeColor);
            }
            else
            {
                uiCapacityCargo.text = string.Format("{0}/{1}", this.Vehicle.Passenger2Count, this.Vehicle.VehicleType.Capacity2);
            }
        }

        uiEconomyClass.SetActive(!this.Vehicle.VehicleType.Cargo && this.Vehicle.Capacity2 > 0);
        uiFirstClass.SetActive(!this.Vehicle.VehicleType.Cargo && this.Vehicle.Capacity1 > 0);
        uiCargo.SetActive(this.Vehicle.VehicleType.Cargo);

        // Price, speed and comfort feedback are shown per class as bars.
        this.SetFeedbackBar(this.uifbPrice2, this.Vehicle.FeedbackPrice2);
        this.SetFeedbackBar(this.uifbPrice1, this.Vehicle.FeedbackPrice1);
        this.SetFeedbackBar(this.uifbSpeed2, this.Vehicle.FeedbackSpeed2);
        this.SetFeedbackBar(this.uifbSpeed1, this.Vehicle.FeedbackSpeed1);
        this.SetFeedbackBar(this.uifbComfort2, this.Vehicle.FeedbackComfort2);
        this.SetFeedbackBar(this.uifbComfort1, this.Vehicle.FeedbackComfort1);
    }

    /// <summary>
    /// The count check makes a removal event that arrives while the list is empty do nothing.
    /// </summary>
    private void RemoveOldestFeedback()
    {
        if(feedbacks.Count > 0)
        {
            Destroy(feedbacks[0].gameObject);
            feedbacks.RemoveAt(0);
        }
    }

    private void AddFeedback(Vehicle.Feedback feedback)
    {
        FeedbackText fbt = Instantiate(this.feedbackTextPrototype, this.uiFeedbackListContent);
        fbt.Setup(feedback);
        feedbacks.Add(fbt);
    }

    /// <summary>
    /// A null station, such as when the vehicle has no next stop, clears the label.
    /// </summary>
    private void UpdateNextStop(Station station)
    {
        if (station != null)
        {
            uiDestination.text = TextDatabase.Translate(station.Name);
        }
        else
        {
            uiDestination.text = "";
        }
    }

    /// <summary>
    /// Called every frame from Update. The second bar shows the share of MaxFullHP that
    /// CurrentFullHP no longer covers, so a CurrentFullHP of 75 out of 100 fills it to 0.25.
    /// </summary>
    private void UpdateHpBar()
    {
        uiHpBar.Value = this.Vehicle.CurrentHP / this.Vehicle.MaxFullHP;
        uiIrreparableHpBar.Value = 1.0f - this.Vehicle.CurrentFullHP / this.Vehicle.MaxFullHP;
    }

    private void UpdateName(string name)
    {
        uiTitle.Text = name;
    }

    /// <summary>
    /// The world raises this event for every removed vehicle, so the window closes only when the
    /// removed vehicle is its own.
    /// </summary>
    private void DestroyWindow(Vehicle vehicle)
    {
        if (vehicle == this.Vehicle)
        {
            Destroy(this.gameObject);
        }
    }

    private void DestroyIfNotVisible(bool visible)
    {
        if (!visible)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Fills the drag item with this vehicle only when it has no subsidiary; otherwise the item is
    /// left as it was.
    /// </summary>
    public void DragVehicle(DragItem.Item item)
    {
        if (this.Vehicle.Subsidiary == null)
            item.item = this.Vehicle;
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(this.Vehicle.Position);
    }

    /// <summary>
    /// Moves the camera only if there is a next station; otherwise nothing happens.
    /// </summary>
    public void LocateNextDestination()
    {
        if(this.Vehicle.NextStation != null)
        {
            WorldView.Instance.SetCameraPosition(this.Vehicle.NextStation.Position);
        }
    }

    public void Rename()
    {
        HUD.Instance.ShowRenameVehicleMessageBox(this.Vehicle);
    }

    public void SellVehicle()
    {
        // Opens the sell prompt only when the vehicle reports it can be sold; otherwise the click
        // does nothing.
        if (this.Vehicle.CanSell)
            HUD.Instance.ShowSellVehicleMessageBox(this.Vehicle);
    }

    public void ShowOverviewTab()
    {
        uiOverviewTabToggle.isOn = true;
    }

    public void ShowPassengersTab()
    {
        uiPassengersTabToggle.isOn = true;
    }

    public void ShowStatisticsTab()
    {
        uiStatisticsTabToggle.isOn = true;
    }

    public void ShowFeedbackTab()
    {
        uiFeedbackTabToggle.isOn = true;
    }

    public void ShowUpgradesTab()
    {
        uiUpgradesTabToggle.isOn = true;
    }

    /// <summary>
    /// Toggle callbacks also fire when a tab is switched off, so only the true case is reported.
    /// The null-conditional call skips the report when no tutorial exists.
    /// </summary>
    public void FeedbackTabOpened(bool b)
    {
        if(b)
        {
            Tutorial.Instance?.VehicleWindowFeedbackTabOpened();
        }
    }

    public void UpgradesTabOpened(bool b)
    {
        if (b)
        {
            WorldView.Instance.Advisor.UpgradesOpen();
        }
    }

    private void Update()
    {
        UpdateHpBar();
        // Time owned counts 28-day months and 336-day years. For 400 days, 400 / 336 = 1 and (400
        // / 28) % 12 = 14 % 12 = 2, so the text is "0001-02".
        int days = World.Instance.CurrentDay - this.Vehicle.BoughtDay;
        uiTimeOwned.text = string.Format("{0:D4}-{1:D2}", days / 336, (days / 28) % 12);
    }

    /// <summary>
    /// Stores the state for windows opened later and applies it at once to every open window.
    /// </summary>
    public static void SetFeedbackTabTutorialArrowVisible(bool v)
    {
        feedbackTabTutorialArrowVisible = v;
        foreach (VehicleWindow vw in instances)
            vw.uiFeedbackTabTutorialArrow.SetActive(v);
    }

    /// <summary>
    /// Tints the bar from red through yellow to green. At 0.5 the colour is pure yellow. At 0.75,
    /// modifier = 0.5 gives the midpoint between yellow and green; at 0.25, modifier = 0.5 gives
    /// the midpoint between yellow and red.
    /// </summary>
    private void SetFeedbackBar(Image bar, float value)
    {
        bar.fillAmount = value;
        Color greenColor = new Color(108f / 255f, 247f / 255f, 0f / 255f);
        Color yellowColor = new Color(230f / 255f, 247f / 255f, 0 / 255f);
        Color redColor = new Color(250f / 255f, 10f / 255f, 0f / 255f);
        float middleValue = 0.5f;
        if (value >= middleValue)
        {
            float modifier = (value - middleValue) / (1 - middleValue);
            bar.color = modifier * greenColor + (1 - modifier) * yellowColor;
        }
        else
        {
            float modifier = value / middleValue;
            bar.color = modifier * yellowColor + (1 - modifier) * redColor;
        }
    }

    /// <summary>
    /// Prices are stored per km and displayed in hundredths, so 0.25 shows as "25". Slot 2 writes
    /// both the poor and cargo fields because cargo vehicles price through slot 2.
    /// </summary>
    private void UpdatePrice2(float price)
    {
        uiPricePoor.text = Mathf.RoundToInt(price * 100).ToString();
        uiPriceCargo.text = Mathf.RoundToInt(price * 100).ToString();
        Tutorial.Instance?.TicketPriceChanged();
    }

    private void UpdatePrice1(float price)
    {
        uiPriceRich.text = Mathf.RoundToInt(price * 100).ToString();
        Tutorial.Instance?.TicketPriceChanged();
    }

    /// <summary>
    /// Takes hundredths from the text field: "37" sets 0.37 per km. Negative numbers are raised to
    /// 0. Text that does not parse as an integer sends nothing. Typed values have only a lower
    /// limit, unlike the buttons, which cap at 9.99.
    /// </summary>
    public void SetPrice2(string price)
    {
        int sanitizedPrice;
        if(int.TryParse(price, out sanitizedPrice))
        {
            if (sanitizedPrice < 0)
                sanitizedPrice = 0;
            World.Instance.SetVehiclePricePerKm2(Vehicle, sanitizedPrice * 0.01f);
            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    public void SetPrice1(string price)
    {
        int sanitizedPrice;
        if(int.TryParse(price, out sanitizedPrice))
        {
            if (sanitizedPrice < 0)
                sanitizedPrice = 0;
            World.Instance.SetVehiclePricePerKm1(Vehicle, sanitizedPrice * 0.01f);
            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    /// <summary>
    /// Shift is checked before Control, so holding both gives 5.
    /// </summary>
    private float PriceChangeMultiplier()
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            return 5;
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            return 10;
        
        return 1.0f;
    }

    public void Price2Up()
    {
        // Each step is 0.01 times the modifier and is capped at 9.99. With Control held, 0.97
        // becomes 1.07; with Shift held, 9.97 is limited to 9.99.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Min(Vehicle.PricePerKm2 + 0.01f * PriceChangeMultiplier(), 9.99f));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price2Down()
    {
        // Steps down the same way and never goes below 0.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Max(Vehicle.PricePerKm2 - 0.01f * PriceChangeMultiplier(), 0));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Up()
    {
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Min(Vehicle.PricePerKm1 + 0.01f * PriceChangeMultiplier(), 9.99f));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Down()
    {
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Max(Vehicle.PricePerKm1 - 0.01f * PriceChangeMultiplier(), 0));
        Tutorial.Instance?.TicketPriceChanged();
    }

    /// <summary>
    /// Re-applies the price box visibility from Initialize with the new flag, then recomputes the
    /// interactable state the same way UpdateSubsidiary does.
    /// </summary>
    public void SetPriceChangeAllowed(bool allowed)
    {
        priceChangeAllowed = allowed;
        if(Vehicle != null)
        {
            uiPriceBoxPoor.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
            uiPriceBoxRich.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity1 > 0 && priceChangeAllowed);
            uiPriceBoxCargo.SetActive(Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
            uiTicketPrice.SetActive(!Vehicle.VehicleType.Cargo && priceChangeAllowed);
            uiCargoPrice.SetActive(Vehicle.VehicleType.Cargo && priceChangeAllowed);
        }
        uiPricePoor.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceRich.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceCargo.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPricePoorUp.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPricePoorDown.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceRichUp.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceRichDown.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceCargoUp.interactable = allowed && this.Vehicle.Subsidiary == null;
        uiPriceCargoDown.interactable = allowed && this.Vehicle.Subsidiary == null;
    }
}
