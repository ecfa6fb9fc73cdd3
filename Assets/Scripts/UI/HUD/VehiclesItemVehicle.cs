/*
 * Shows one row of the vehicles HUD list, bound to a single Vehicle and to the panel that owns it.
 * Setup assigns both between PreInit and PostInit. Initialize fills the row from the vehicle's
 * current values and subscribes to its events, to game events and to language changes, and
 * Shutdown removes those subscriptions. Balance and subsidiary changes update the row and then
 * call the panel's Resort, so the list order follows them. The buttons pass on to WorldView and
 * HUD, and hovering the row highlights the vehicle's view in the world.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VehiclesItemVehicle : InitBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private MovingText uiTitle;
    [SerializeField]
    private Image uiVehicle;
    [SerializeField]
    private HpBar uiHpBar;
    [SerializeField]
    private HpBar uiIrreparableHpBar;
    [SerializeField]
    private GameObject uiConnectionIcon;
    [SerializeField]
    private GameObject uiDepotIcon;
    [SerializeField]
    private MovingText uiName;
    [SerializeField]
    private Text uiMonthlyBalance;
    [SerializeField]
    private Text uiBalance;
    [SerializeField]
    private GameObject uiRedHighlight;
    [SerializeField]
    private GameObject uiHighlight;

    public Vehicle Vehicle
    {
        get;
        private set;
    }

    /// <summary>
    /// The owning panel, which the balance and subsidiary handlers use to re-sort its list.
    /// </summary>
    public Vehicles vehicles
    {
        get;
        private set;
    }

    /// <summary>
    /// Initialize dereferences Vehicle and vehicles, so both are assigned here before PostInit.
    /// </summary>
    public void Setup(Vehicle vehicle, Vehicles vehicles)
    {
        PreInit();

        Vehicle = vehicle;
        this.vehicles = vehicles;

        PostInit();
    }

    /// <summary>
    /// Current values are read once, so the row is correct before any change event fires. Replaying
    /// GameEvent.Events turns on the red highlight if the vehicle is already broken.
    /// </summary>
    protected override void Initialize()
    {
        uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;
        Vehicle.OnBalanceTotalChanged += UpdateTotalBalance;
        Vehicle.OnLastMonthBalanceChanged += UpdateLastMonthBalance;
        Vehicle.OnStateChanged += UpdateState;
        Vehicle.OnNameChanged += UpdateName;
        uiBalance.text = Vehicle.BalanceTotal.ToString("N0");
        uiMonthlyBalance.text = Vehicle.BalanceLastMonth.ToString("N0");
        UpdateState(Vehicle.GetState);
        UpdateName(Vehicle.Name);
        UpdateSubsidiary(Vehicle.Subsidiary);
        Vehicle.OnSubsidiaryChanged += UpdateSubsidiary;

        GameEvent.OnEventCreate  += AddEvent;
        GameEvent.OnEventDestroy += RemoveEvent;

        foreach (GameEvent gameEvent in GameEvent.Events)
        {
            AddEvent(gameEvent);
        }

        TextDatabase.OnCurrentLanguageChanged += UpdateDepotName;
    }

    protected override void Shutdown()
    {
        Vehicle.OnBalanceTotalChanged -= UpdateTotalBalance;
        Vehicle.OnLastMonthBalanceChanged -= UpdateLastMonthBalance;
        Vehicle.OnStateChanged -= UpdateState;
        Vehicle.OnNameChanged -= UpdateName;
        Vehicle.OnSubsidiaryChanged -= UpdateSubsidiary;
        GameEvent.OnEventCreate  -= AddEvent;
        GameEvent.OnEventDestroy -= RemoveEvent;
        TextDatabase.OnCurrentLanguageChanged -= UpdateDepotName;
    }

    private void UpdateName(string name)
    {
        uiTitle.Text = name;
    }

    /// <summary>
    /// The row is hidden while the vehicle belongs to a subsidiary. Resort is called with activated
    /// true, so the list is re-sorted whatever its key.
    /// </summary>
    private void UpdateSubsidiary(Subsidiary subsidiary)
    {
        gameObject.SetActive(subsidiary == null);
        vehicles.Resort(Vehicle.TravelType, false, true);
    }

    public void SendToNearestDepot()
    {
        WorldView.Instance.SendVehicleToNearestDepot(Vehicle);
    }

    /// <summary>
    /// The sell message box opens only when CanSell is true. Otherwise the click does nothing.
    /// </summary>
    public void Sell()
    {
        if (Vehicle.CanSell)
        {
            HUD.Instance.ShowSellVehicleMessageBox(Vehicle);
        }
    }

    /// <summary>
    /// Does nothing while the vehicle has no connection.
    /// </summary>
    public void SelectConnection()
    {
        Connection connection = Vehicle.GetConnection;
        if (connection != null)
        {
            WorldView.Instance.SelectConnection(connection);
        }
    }

    public void OpenWindow()
    {
        HUD.Instance.ShowVehicleWindow(Vehicle);
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(Vehicle.Position);
    }

    public void DragVehicle(DragItem.Item item)
    {
        item.item = Vehicle;
    }

    /// <summary>
    /// The red highlight follows broken-vehicle events for this vehicle alone.
    /// </summary>
    private void AddEvent(GameEvent gameEvent)
    {
        if (gameEvent is Vehicle.BrokenVehicleEvent && (gameEvent as Vehicle.BrokenVehicleEvent).Vehicle == Vehicle)
        {
            uiRedHighlight.SetActive(true);
        }
    }

    private void RemoveEvent(GameEvent gameEvent)
    {
        if (gameEvent is Vehicle.BrokenVehicleEvent && (gameEvent as Vehicle.BrokenVehicleEvent).Vehicle == Vehicle)
        {
            uiRedHighlight.SetActive(false);
        }
    }

    /// <summary>
    /// N0 formats the number with group separators and no decimals. true marks a total change, so
    /// the panel re-sorts only under Profit.
    /// </summary>
    private void UpdateTotalBalance(long balance)
    {
        uiBalance.text = balance.ToString("N0");
        vehicles.Resort(Vehicle.TravelType, true, false);
    }

    /// <summary>
    /// false marks a monthly change, so the panel re-sorts only under ProfitMonth.
    /// </summary>
    private void UpdateLastMonthBalance(long balance)
    {
        uiMonthlyBalance.text = balance.ToString("N0");
        vehicles.Resort(Vehicle.TravelType, false, false);
    }

    /// <summary>
    /// The name is cleared first, then the connection sets the name and icons. The depot check runs
    /// afterwards, so when a vehicle has both, the depot name and icon win. With neither, the name
    /// stays blank and both icons keep their earlier state.
    /// </summary>
    private void UpdateState(Vehicle.State state)
    {
        uiName.Text = "";
        Connection connection = Vehicle.GetConnection;
        if (connection != null)
        {
            uiConnectionIcon.SetActive(true);
            uiDepotIcon.SetActive(false);
            uiName.Text = GenerateConnectionName(connection);
        }
        if (Vehicle.GetDepot != null)
        {
            UpdateDepotName();
            uiConnectionIcon.SetActive(false);
            uiDepotIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Translated station names joined by " - ". Stations A, B, C give "A - B - C". An empty
    /// station list throws at Stations[0].
    /// </summary>
    private string GenerateConnectionName(Connection connection)
    {
        string name = TextDatabase.Translate(connection.Stations[0].Name);
        for (int i = 1; i < connection.Stations.Count; i++)
        {
            name += " - ";
            name += TextDatabase.Translate(connection.Stations[i].Name);
        }
        return name;
    }

    /// <summary>
    /// Also runs on language changes, so the depot name is translated again.
    /// </summary>
    private void UpdateDepotName()
    {
        if (Vehicle.GetDepot != null)
        {
            uiName.Text = TextDatabase.Translate(Vehicle.GetDepot.Station.Name);
        }
    }

    /// <summary>
    /// Runs every frame. The first bar shows CurrentHP as a share of MaxFullHP. The second shows 1
    /// minus CurrentFullHP over MaxFullHP, so MaxFullHP 100 and CurrentFullHP 80 give 0.2.
    /// </summary>
    void Update()
    {
        uiHpBar.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
        uiIrreparableHpBar.Value = 1f - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;
    }

    /// <summary>
    /// Sets Highlight2 on the first world view of this vehicle. OnPointerExit clears it in the same
    /// way.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        foreach (VehicleView vehicleView in WorldView.Instance.VehicleViews)
        {
            if (vehicleView.Vehicle == Vehicle)
            {
                vehicleView.Highlight2 = true;
                return;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        foreach (VehicleView vehicleView in WorldView.Instance.VehicleViews)
        {
            if (vehicleView.Vehicle == Vehicle)
            {
                vehicleView.Highlight2 = false;
                return;
            }
        }
    }

    /// <summary>
    /// Called by the panel's HighlightVehicle to show or hide the selection highlight.
    /// </summary>
    internal void SetHighlightVisible(bool v)
    {
        uiHighlight.SetActive(v);
    }

    public void SelectVehicle()
    {
        WorldView.Instance.SelectVehicle(WorldView.Instance.VehicleView(Vehicle), true);
    }
}
