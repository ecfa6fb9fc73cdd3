/*
 * Renders one vehicle's row inside a connection list: its sprite, name, passenger or cargo load,
 * balances, ticket price fields, and an overlay when the vehicle has left this connection. Setup
 * stores the vehicle and the connection between PreInit and PostInit. Initialize draws the current
 * values and subscribes to six vehicle events, which Shutdown removes again. Prices are stored per
 * km as floats and shown as whole hundredths. Every edit goes through World rather than the
 * vehicle, and the tutorial is notified after each change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemVehicleConnection : InitBehaviour
{
    public Vehicle Vehicle { get; private set; }
    public Connection Connection { get; private set; }

    [SerializeField] private MovingText uiTitle;
    [SerializeField] private Image uiVehicle;
    [SerializeField] private Image uiIconCapacity2;
    [SerializeField] private Image uiIconCargo;
    [SerializeField] private Text uiCapacity2;
    [SerializeField] private Image uiIconCapacity1;
    [SerializeField] private Text uiCapacity1;
    [SerializeField] private Text uiBilance;
    [SerializeField] private Text uiBilanceMonth;
    [SerializeField] private Image uiCanceledOverlay;
    [SerializeField] private GameObject uiPriceBoxPoor;
    [SerializeField] private GameObject uiPriceBoxRich;
    [SerializeField] private GameObject uiPriceBoxCargo;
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
    /// Initialize reads this flag, so calling SetPriceChangeAllowed before Setup still hides the
    /// price boxes.
    /// </summary>
    private bool priceChangeAllowed = true;

    public void Setup(Vehicle vehicle, Connection connection)
    {
        PreInit();

        Vehicle = vehicle;
        Connection = connection;

        PostInit();
    }

    protected override void Initialize()
    {
        uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;
        uiVehicle.SetNativeSize();

        RefreshState(Vehicle.GetState);
        UpdateUpgrades(0, false);
        UpdateName(Vehicle.Name);
        
        // Capacity2 feeds the poor-passenger box, or the cargo box on cargo vehicles, while
        // Capacity1 feeds the rich box. A box also stays hidden when its capacity is zero.
        uiPriceBoxPoor.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
        uiPriceBoxRich.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity1 > 0 && priceChangeAllowed);
        uiPriceBoxCargo.SetActive(Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);

        // Runs after the boxes above are set, so in a tutorial SetPriceChangeAllowed hides them
        // again and disables every price control.
        if (World.Instance.IsTutorial) 
        {
            SetPriceChangeAllowed(false);
        }

        UpdatePrice2(Vehicle.PricePerKm2);
        UpdatePrice1(Vehicle.PricePerKm1);
        
        Vehicle.OnPricePerKm2Changed += UpdatePrice2;
        Vehicle.OnPricePerKm1Changed += UpdatePrice1;
        Vehicle.OnPassengersChange += RefreshCapacityText;
        Vehicle.OnStateChanged += RefreshState;
        Vehicle.OnUpgradedChanged += UpdateUpgrades;
        Vehicle.OnNameChanged += UpdateName;
    }

    protected override void Shutdown()
    {
        Vehicle.OnPricePerKm2Changed -= UpdatePrice2;
        Vehicle.OnPricePerKm1Changed -= UpdatePrice1;
        Vehicle.OnPassengersChange -= RefreshCapacityText;
        Vehicle.OnStateChanged -= RefreshState;
        Vehicle.OnUpgradedChanged -= UpdateUpgrades;
        Vehicle.OnNameChanged -= UpdateName;
    }

    public void DragVehicle(DragItem.Item item)
    {
        item.item = Vehicle;
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(Vehicle.Position);
    }

    public void OpenWindow()
    {
        HUD.Instance.ShowVehicleWindow(Vehicle);
    }

    void UpdateName(string name)
    {
        uiTitle.Text = name;
    }

    /// <summary>
    /// Both arguments are ignored; any upgrade change simply re-reads the capacities, which may
    /// switch icons on or off.
    /// </summary>
    void UpdateUpgrades(int upgradeIndex, bool active)
    {
        uiIconCapacity2.gameObject.SetActive(Vehicle.Capacity2 > 0 && !Vehicle.VehicleType.Cargo);
        uiIconCargo.gameObject.SetActive(Vehicle.Capacity2 > 0 && Vehicle.VehicleType.Cargo);
        uiIconCapacity1.gameObject.SetActive(Vehicle.Capacity1 > 0);
        
        RefreshCapacityText();
    }

    void RefreshCapacityText()
    {
        // Shows the base capacity plus the upgrade bonus in the upgrade color. For example, 12
        // aboard with a base of 40 upgraded to 50 gives 12/40 followed by a coloured +10. Without
        // an upgrade it shows just 12/40.
        int value = Vehicle.Capacity2 - Vehicle.VehicleType.Capacity2;
        if (value != 0)
        {
            uiCapacity2.text = string.Format("{0}/{1}<color={2}>+{3}</color>", Vehicle.Passenger2Count, Vehicle.VehicleType.Capacity2, PlayerColors.UpgradeColor, value);
        }
        else
        {
            uiCapacity2.text = string.Format("{0}/{1}", Vehicle.Passenger2Count, Vehicle.Capacity2);
        }

        value = Vehicle.Capacity1 - Vehicle.VehicleType.Capacity1;
        if (value != 0)
        {
            uiCapacity1.text = string.Format("{0}/{1}<color={2}>+{3}</color>", Vehicle.Passenger1Count, Vehicle.VehicleType.Capacity1, PlayerColors.UpgradeColor, value);
        }
        else
        {
            uiCapacity1.text = string.Format("{0}/{1}", Vehicle.Passenger1Count, Vehicle.Capacity1);
        }

        // The icons are set here as well as in UpdateUpgrades, so a passenger change on its own
        // also keeps them in step with the capacities.
        uiCapacity2.gameObject.SetActive(Vehicle.Capacity2 > 0);
        uiCapacity1.gameObject.SetActive(Vehicle.Capacity1 > 0);
        uiIconCargo.gameObject.SetActive(Vehicle.Capacity2 > 0 && Vehicle.VehicleType.Cargo);
        uiIconCapacity2.gameObject.SetActive(Vehicle.Capacity2 > 0 && !Vehicle.VehicleType.Cargo);
        uiIconCapacity1.gameObject.SetActive(Vehicle.Capacity1 > 0);

        uiBilance.text = Vehicle.BalanceTotal.ToString("N0");
        uiBilanceMonth.text = Vehicle.BalanceLastMonth.ToString("N0");
    }

    void RefreshState(BaseVehicle.State state)
    {
        // The overlay marks the row as cancelled whenever the connection in the vehicle's state is
        // not this row's connection.
        uiCanceledOverlay.gameObject.SetActive(state.GetConnection != Connection);
    }

    void UpdatePrice2(float price)
    {
        // The second price drives both the poor field and the cargo field; a price of 0.25 per km
        // displays as 25.
        uiPricePoor.text = Mathf.RoundToInt(price * 100).ToString();
        uiPriceCargo.text = Mathf.RoundToInt(price * 100).ToString();

        // The null-conditional call does nothing outside a tutorial.
        Tutorial.Instance?.TicketPriceChanged();
    }

    void UpdatePrice1(float price)
    {
        uiPriceRich.text = Mathf.RoundToInt(price * 100).ToString();

        Tutorial.Instance?.TicketPriceChanged();
    }

    /// <summary>
    /// Input is in hundredths: "150" sets 1.5 per km, negative numbers become 0, and text that is
    /// not an integer is ignored.
    /// </summary>
    public void SetPrice2(string price)
    {
        int p;
        if (int.TryParse(price, out p))
        {
            if (p < 0) p = 0;
            World.Instance.SetVehiclePricePerKm2(Vehicle, p * 0.01f);

            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    public void SetPrice1(string price)
    {
        int p;
        if (int.TryParse(price, out p))
        {
            if (p < 0) p = 0;
            World.Instance.SetVehiclePricePerKm1(Vehicle, p * 0.01f);

            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    float PriceChangeMultiplier()
    {
        // Shift is checked first, so with both keys held the step is 5, not 10.
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        if (shift)
            return 5;
        if (control)
            return 10;

        return 1;
    }

    public void Price2Up()
    {
        // One step is 0.01 times the multiplier, capped at 9.99, so 0.50 with Ctrl held becomes
        // 0.60.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Min(Vehicle.PricePerKm2 + 0.01f * PriceChangeMultiplier(), 9.99f));

        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price2Down()
    {
        // Floored at 0, so 0.03 minus a Shift step of 0.05 gives 0.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Max(Vehicle.PricePerKm2 - 0.01f * PriceChangeMultiplier(), 0f));

        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Up()
    {
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Min(Vehicle.PricePerKm1 + 0.01f * PriceChangeMultiplier(), 9.99f));

        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Down()
    {
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Max(Vehicle.PricePerKm1 - 0.01f * PriceChangeMultiplier(), 0f));

        Tutorial.Instance?.TicketPriceChanged();
    }

    public void SetPriceChangeAllowed(bool allowed)
    {
        priceChangeAllowed = allowed;

        // The Vehicle check allows this to be called before Setup; Initialize then applies the box
        // visibility later.
        if (Vehicle != null)
        {
            uiPriceBoxPoor.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
            uiPriceBoxRich.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity1 > 0 && priceChangeAllowed);
            uiPriceBoxCargo.SetActive(Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
        }

        // The fields and arrow buttons are toggled even when their boxes are already hidden.
        uiPricePoor.interactable = allowed;
        uiPriceRich.interactable = allowed;
        uiPriceCargo.interactable = allowed;

        uiPricePoorUp.interactable = allowed;
        uiPricePoorDown.interactable = allowed;
        uiPriceRichUp.interactable = allowed;
        uiPriceRichDown.interactable = allowed;
        uiPriceCargoUp.interactable = allowed;
        uiPriceCargoDown.interactable = allowed;
    }
}
