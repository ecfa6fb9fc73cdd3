/*
 * Shows one vehicle's state and controls in the bottom HUD panel: capacity icons, passenger
 * feedback bars, balance, sell price, HP bars and price inputs, plus buttons and hotkeys for
 * waiting, rerouting, selling, depot trips and subsidiary actions. Setup swaps the vehicle between
 * PreInit and PostInit; Initialize fills the widgets and subscribes to the vehicle's change
 * events, and Shutdown removes those subscriptions. Player actions are forwarded to World,
 * WorldView, HUD and Tutorial rather than applied to the vehicle here. Prices are shown and typed
 * as whole hundredths of the per-km price, and the price controls are also gated by
 * priceChangeAllowed, which SetPriceChangeAllowed may change at any time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VehicleBottomPanel : InitBehaviour {
    [SerializeField] private Image uiVehicle;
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
    [SerializeField] private GameObject uiFeedbackPanel;
    [SerializeField] private Image uifbPrice2;
    [SerializeField] private Image uifbPrice1;
    [SerializeField] private Image uifbSpeed2;
    [SerializeField] private Image uifbSpeed1;
    [SerializeField] private Image uifbComfort2;
    [SerializeField] private Image uifbComfort1;
    [SerializeField] private HpBar uiHpBar;
    [SerializeField] private HpBar uiIrreparableHpBar;
    [SerializeField] private IconButton uiWaitButton;
    [SerializeField] private IconButton uiRerouteButton;
    [SerializeField] private IconButton uiSelectConnectionButton;
    [SerializeField] private IconButton uiRepairButton;
    [SerializeField] private IconButton uiOpenSubsidiaryWindowButton;
    [SerializeField] private IconButton uiRemoveFromSubsidiaryButton;
    [SerializeField] private Text uiBilance;
    [SerializeField] private Text uiSellPrice;
    [SerializeField] private Text uiRerouteHint;
    [SerializeField] private Text uiWaitHint;
    [SerializeField] private Text uiSelectConnectionHint;
    [SerializeField] private Text uiSendVehicleToNearestDepotHint;
    [SerializeField] private Text uiSellVehicleHint;
    [SerializeField] private Text uiOpenSubsidiaryHint;
    [SerializeField] private Text uiRemoveFromSubsidiaryHint;
    [SerializeField] private GameObject uiPriceBoxPoor;
    [SerializeField] private GameObject uiPriceBoxRich;
    [SerializeField] private GameObject uiPriceBoxCargo;
    [SerializeField] private GameObject uiTicketPriceText;
    [SerializeField] private GameObject uiCargoPriceText;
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
    /// Extra gate for the price boxes and their up/down buttons on top of the subsidiary rule; it
    /// starts true and is read by Initialize, UpdateSubsidiary and SetPriceChangeAllowed.
    /// </summary>
    bool priceChangeAllowed = true;
    public Vehicle Vehicle { get; private set; }
    /// <summary>
    /// True only while UpdatePrice1 or UpdatePrice2 write into the input fields, so any SetPrice1
    /// or SetPrice2 call made during that write returns early instead of sending the rounded text
    /// back to World.
    /// </summary>
    bool internalUpdate;

    /// <summary>
    /// A null vehicle hides the whole panel. Vehicle changes only between PreInit and PostInit;
    /// Initialize subscribes and Shutdown unsubscribes through this same property, so both need to
    /// see the same vehicle.
    /// </summary>
    public void Setup(Vehicle vehicle) {
        gameObject.SetActive(vehicle != null);
        PreInit();
        Vehicle = vehicle;
        PostInit();
    }

    protected override void Initialize() {
        // Hotkey hints are refreshed and kept in sync with key bindings and language even when no
        // vehicle is set; everything below needs a vehicle.
        UpdateShortcuts();
        KeyBindings.OnBindingsChanged += UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged += UpdateShortcuts;


        if (Vehicle != null) {
            uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;
            // Capacity2 drives the second column and Capacity1 the first. On a cargo vehicle,
            // Capacity2 shows the cargo icon instead of the people icon, and the comfort column is
            // hidden.
            uiIconPeople2.SetActive(Vehicle.Capacity2 > 0 && !Vehicle.VehicleType.Cargo);
            uiIconPeople1.SetActive(Vehicle.Capacity1 > 0);
            uiIconCargo.SetActive(Vehicle.Capacity2 > 0 && Vehicle.VehicleType.Cargo);
            uiComfortColumn.SetActive(!Vehicle.VehicleType.Cargo);
            uiBackgroundPrice2.SetActive(Vehicle.Capacity2 > 0);
            uiBackgroundSpeed2.SetActive(Vehicle.Capacity2 > 0);
            uiBackgroundComfort2.SetActive(Vehicle.Capacity2 > 0);
            uiBackgroundPrice1.SetActive(Vehicle.Capacity1 > 0);
            uiBackgroundSpeed1.SetActive(Vehicle.Capacity1 > 0);
            uiBackgroundComfort1.SetActive(Vehicle.Capacity1 > 0);
            UpdateSubsidiary(Vehicle.Subsidiary);
            Vehicle.OnPricePerKm2Changed += UpdatePrice2;
            Vehicle.OnPricePerKm1Changed += UpdatePrice1;
            // Handlers are called once by hand so the fields show the current prices before any
            // change event fires.
            UpdatePrice2(Vehicle.PricePerKm2);
            UpdatePrice1(Vehicle.PricePerKm1);
            // Reroute and wait need a stopped vehicle that no subsidiary manages;
            // UpdateRerouteButtons and UpdateSubsidiary recompute this same rule later.
            uiRerouteButton.interactable = Vehicle.IsStopped && Vehicle.Subsidiary == null;
            uiWaitButton.interactable = Vehicle.IsStopped && Vehicle.Subsidiary == null;
            Vehicle.OnPassengersChange += UpdateValues;
            Vehicle.OnAlternativeRouteChanged += UpdateRerouteButtons;
            Vehicle.OnCurrentPriceChanged += UpdateSellPrice;
            Vehicle.OnSubsidiaryChanged += UpdateSubsidiary;
            UpdateValues();
            UpdateSellPrice(Vehicle.CurrentPrice);

            // A price box needs a matching passenger class or cargo capacity and
            // priceChangeAllowed; SetPriceChangeAllowed repeats these exact expressions, so the
            // two places must be kept in step.
            uiPriceBoxPoor.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
            uiPriceBoxRich.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity1 > 0 && priceChangeAllowed);
            uiPriceBoxCargo.SetActive( Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);

            uiTicketPriceText.SetActive(!Vehicle.VehicleType.Cargo && priceChangeAllowed);
            uiCargoPriceText.SetActive(Vehicle.VehicleType.Cargo && priceChangeAllowed);

            // Feedback bars are shown only on Easy and Normal difficulty; every other difficulty
            // hides them.
            if (World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Easy || World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Normal) {
                uiFeedbackPanel.SetActive(true);
            }
            else {
                uiFeedbackPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Removes every handler Initialize added, so a panel that is reused or destroyed stops
    /// receiving the old vehicle's events.
    /// </summary>
    protected override void Shutdown() {
        KeyBindings.OnBindingsChanged -= UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged -= UpdateShortcuts;
        if (Vehicle != null) {
            Vehicle.OnPassengersChange -= UpdateValues;
            Vehicle.OnAlternativeRouteChanged -= UpdateRerouteButtons;
            Vehicle.OnCurrentPriceChanged -= UpdateSellPrice;
            Vehicle.OnPricePerKm2Changed -= UpdatePrice2;
            Vehicle.OnPricePerKm1Changed -= UpdatePrice1;
            Vehicle.OnSubsidiaryChanged -= UpdateSubsidiary;
        }
    }

    void UpdateShortcuts() {
        // Each hint is the translated label followed by the bound key in parentheses, rebuilt
        // whenever bindings or the language change.
        uiRerouteHint.text = TextDatabase.Translate("hud.vehicle.use_detour") + " (" + KeyBindings.ToString(KeyBindings.RerouteVehicle) + ")";
        uiWaitHint.text = TextDatabase.Translate("hud.vehicle.wait") + " (" + KeyBindings.ToString(KeyBindings.VehicleWait) + ")";
        uiSelectConnectionHint.text = TextDatabase.Translate("hud.vehicle.select_connection") + " (" + KeyBindings.ToString(KeyBindings.SelectVehicleConnection) + ")";
        uiSendVehicleToNearestDepotHint.text = TextDatabase.Translate("hud.vehicle.send_to_nearest_depot") + " (" + KeyBindings.ToString(KeyBindings.SendVehicleToNearestDepot) + ")";
        uiSellVehicleHint.text = TextDatabase.Translate("hud.vehicle.sell") + " (" + KeyBindings.ToString(KeyBindings.SellVehicle) + ")";
        uiOpenSubsidiaryHint.text = TextDatabase.Translate("hud.vehicle.open_subsidiary") + " (" + KeyBindings.ToString(KeyBindings.OpenSubsidiaryWindow) + ")";
        uiRemoveFromSubsidiaryHint.text = TextDatabase.Translate("hud.vehicle.remove_from_subsidiary") + " (" + KeyBindings.ToString(KeyBindings.RemoveFromSubsidiary) + ")";
    }

    /// <summary>
    /// Subsidiary vehicles are locked out of manual prices, rerouting, waiting, connection
    /// selection and repair; only the two subsidiary buttons are enabled for them. The button rules
    /// read Vehicle.Subsidiary rather than the argument, so they reflect whatever the vehicle holds
    /// when this runs.
    /// </summary>
    void UpdateSubsidiary(Subsidiary subsidiary) {
        uiPricePoor.interactable = subsidiary == null;
        uiPriceRich.interactable = subsidiary == null;
        uiPriceCargo.interactable = subsidiary == null;
        uiPricePoorUp.interactable = subsidiary == null && priceChangeAllowed;
        uiPricePoorDown.interactable = subsidiary == null && priceChangeAllowed;
        uiPriceRichUp.interactable = subsidiary == null && priceChangeAllowed;
        uiPriceRichDown.interactable = subsidiary == null && priceChangeAllowed;
        uiPriceCargoUp.interactable = subsidiary == null && priceChangeAllowed;
        uiPriceCargoDown.interactable = subsidiary == null && priceChangeAllowed;
        uiRerouteButton.interactable = Vehicle.IsStopped && Vehicle.Subsidiary == null;
        uiWaitButton.interactable = Vehicle.IsStopped && Vehicle.Subsidiary == null;
        uiSelectConnectionButton.interactable = Vehicle.CurrentConnection != null && Vehicle.Subsidiary == null;
        uiRepairButton.interactable = Vehicle.Subsidiary == null;
        uiOpenSubsidiaryWindowButton.interactable = Vehicle.Subsidiary != null;
        uiRemoveFromSubsidiaryButton.interactable = Vehicle.Subsidiary != null;
    }

    void UpdateValues() {
        // Runs on every passenger change. N0 formats with group separators and no decimals, so
        // 12345.6 would show as "12,346" in an English culture.
        uiBilance.text = Vehicle.BalanceTotal.ToString("N0");
        SetFeedbackBar(uifbPrice2, Vehicle.FeedbackPrice2);
        SetFeedbackBar(uifbPrice1, Vehicle.FeedbackPrice1);
        SetFeedbackBar(uifbSpeed2, Vehicle.FeedbackSpeed2);
        SetFeedbackBar(uifbSpeed1, Vehicle.FeedbackSpeed1);
        SetFeedbackBar(uifbComfort2, Vehicle.FeedbackComfort2);
        SetFeedbackBar(uifbComfort1, Vehicle.FeedbackComfort1);
    }

    /// <summary>
    /// The value is both the fill fraction and the colour key: 0 is red, 0.5 yellow and 1 green,
    /// blended linearly within each half. Example: 0.75 gives lerp (0.75 - 0.5) / 0.5 = 0.5, an
    /// even mix of colorUp and colorMiddle; 0.25 gives lerp 0.5 between colorMiddle and colorDown.
    /// All three colours have alpha 1, so blends keep alpha 1. Values outside 0..1 are not clamped
    /// here.
    /// </summary>
    void SetFeedbackBar(Image bar, float value) {
        bar.fillAmount = value;
        Color colorUp = new Color(108f / 255, 247f / 255, 0f);
        Color colorMiddle = new Color(230f / 255, 247f / 255, 0f);
        Color colorDown = new Color(250f / 255, 10f / 255, 0f);
        float half = 0.5f;
        if (value >= half) {
            float lerp = (value - half) / (1 - half);
            bar.color = lerp * colorUp + (1 - lerp) * colorMiddle;
        }
        else {
            float lerp = value / half;
            bar.color = lerp * colorMiddle + (1 - lerp) * colorDown;
        }
    }

    void UpdateSellPrice(int price) {
        uiSellPrice.text = price.ToString("N0");
    }

    /// <summary>
    /// Uses the stopped flag passed by the event rather than Vehicle.IsStopped. When the vehicle
    /// starts moving again, the tutorial is told the road is open.
    /// </summary>
    void UpdateRerouteButtons(Route.Position position, bool stopped) {
        uiRerouteButton.interactable = stopped && Vehicle.Subsidiary == null;
        uiWaitButton.interactable = stopped && Vehicle.Subsidiary == null;

        if (!stopped) {
            Tutorial.Instance?.RoadOpen();
        }
    }

    public void OpenInfoTab() {
        // Each tab opener shows the vehicle window for this vehicle through HUD and then selects
        // one tab.
        HUD.Instance.ShowVehicleWindow(Vehicle).ShowOverviewTab();
    }

    public void OpenPassengersTab() {
        HUD.Instance.ShowVehicleWindow(Vehicle).ShowPassengersTab();
    }

    public void OpenStatisticsTab() {
        HUD.Instance.ShowVehicleWindow(Vehicle).ShowStatisticsTab();
    }

    public void OpenFeedbackTab() {
        HUD.Instance.ShowVehicleWindow(Vehicle).ShowFeedbackTab();
    }

    public void OpenUpgradesTab() {
        HUD.Instance.ShowVehicleWindow(Vehicle).ShowUpgradesTab();
    }

    public void WaitVehicle() {
        // Stops the vehicle view's blinking first, if a view exists, then asks World to make the
        // vehicle wait; the hotkey in HandleInput calls this too.
        VehicleView vehicleView = WorldView.Instance.VehicleView(Vehicle);

        if (vehicleView) {
            vehicleView.StopBlinking();
        }

        World.Instance.WaitVehicle(Vehicle);
    }

    /// <summary>
    /// Does not check the reroute button's interactable state, so the hotkey path reaches
    /// World.RerouteVehicle whatever the button shows.
    /// </summary>
    public void RerouteVehicle() {
        World.Instance.RerouteVehicle(Vehicle);
        Tutorial.Instance?.AlternativeRouteUsed();
    }

    public void SellVehicle() {
        // Does nothing unless CanSell is true; otherwise it opens the sell message box.
        if (Vehicle.CanSell) {
            HUD.Instance.ShowSellVehicleMessageBox(Vehicle);
        }
    }

    public void OpenSubsidiaryWindow() {
        if (Vehicle.Subsidiary != null) {
            HUD.Instance.ShowSubsidiaryWindow(Vehicle.Subsidiary);
        }
    }

    public void RemoveFromSubsidiary() {
        if (Vehicle.Subsidiary != null) {
            // Passing a null subsidiary to World detaches the vehicle.
            World.Instance.SetVehicleSubsiduary(Vehicle, null);
        }
    }

    /// <summary>
    /// Only vehicles without a subsidiary are put into the drag item; for the others, item.item is
    /// left unchanged.
    /// </summary>
    public void DragVehicle(DragItem.Item item) {
        if (Vehicle.Subsidiary == null) {
            item.item = Vehicle;
        }
    }

    public void SelectConnection() {
        // Does nothing if the vehicle has no connection.
        var connection = Vehicle.GetConnection;

        if (connection != null) {
            WorldView.Instance.SelectConnection(connection);
        }
    }

    public void SendVehicleToNearestDepot() {
        WorldView.Instance.SendVehicleToNearestDepot(Vehicle);
    }

    /// <summary>
    /// Shows the per-km price as integer hundredths, so 0.35 becomes "35". The poor and cargo
    /// fields both mirror PricePerKm2, because Capacity2 carries cargo on cargo vehicles.
    /// </summary>
    void UpdatePrice2(float price) {
        internalUpdate = true;
        uiPricePoor.text = Mathf.RoundToInt(price * 100).ToString();
        uiPriceCargo.text = Mathf.RoundToInt(price * 100).ToString();
        internalUpdate = false;
    }

    void UpdatePrice1(float price) {
        internalUpdate = true;
        uiPriceRich.text = Mathf.RoundToInt(price * 100).ToString();
        internalUpdate = false;
    }

    /// <summary>
    /// Reads whole hundredths, so "35" sets 0.35. Text that does not parse is ignored and negatives
    /// are clamped to 0; unlike Price2Up, there is no upper limit here.
    /// </summary>
    public void SetPrice2(string price) {
        if (internalUpdate) {
            return;
        }

        if (int.TryParse(price, out var newPrice)) {
            if (newPrice < 0) {
                newPrice = 0;
            }

            World.Instance.SetVehiclePricePerKm2(Vehicle, newPrice * 0.01f);
            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    /// <summary>
    /// Same as SetPrice2, but for the class 1 price and the rich field.
    /// </summary>
    public void SetPrice1(string price) {
        if (internalUpdate) {
            return;
        }

        if (int.TryParse(price, out var newPrice)) {
            if (newPrice < 0) {
                newPrice = 0;
            }

            World.Instance.SetVehiclePricePerKm1(Vehicle, newPrice * 0.01f);
            Tutorial.Instance?.TicketPriceChanged();
        }
    }

    /// <summary>
    /// If Shift and Control are both held, Shift wins and the step is 5; Control alone gives 10; no
    /// modifier gives 1.
    /// </summary>
    float PriceChangeMultiplier() {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            return 5;
        }

        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            return 10;
        }

        return 1;
    }

    public void Price2Up() {
        // Steps by 0.01 times the multiplier and caps at 9.99; for example, 9.95 with Shift gives
        // 10.00, which is capped to 9.99. Repeated float steps may not be exact, but the display
        // rounds to hundredths.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Min(Vehicle.PricePerKm2 + 0.01f * PriceChangeMultiplier(), 9.99f));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price2Down() {
        // Steps down and floors at 0.
        World.Instance.SetVehiclePricePerKm2(Vehicle, Mathf.Max(Vehicle.PricePerKm2 - 0.01f * PriceChangeMultiplier(), 0));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Up() {
        // Same stepping and cap as Price2Up, applied to the class 1 price.
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Min(Vehicle.PricePerKm1 + 0.01f * PriceChangeMultiplier(), 9.99f));
        Tutorial.Instance?.TicketPriceChanged();
    }

    public void Price1Down() {
        World.Instance.SetVehiclePricePerKm1(Vehicle, Mathf.Max(Vehicle.PricePerKm1 - 0.01f * PriceChangeMultiplier(), 0));
        Tutorial.Instance?.TicketPriceChanged();
    }

    /// <summary>
    /// Safe to call before a vehicle is set. Box visibility is skipped then, but interactable is
    /// still set, and with no vehicle Vehicle?.Subsidiary == null is true, so the controls follow
    /// allowed alone.
    /// </summary>
    public void SetPriceChangeAllowed(bool allowed) {
        priceChangeAllowed = allowed;
        if (Vehicle != null) {
            uiPriceBoxPoor.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);
            uiPriceBoxRich.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity1 > 0 && priceChangeAllowed);
            uiPriceBoxCargo.SetActive(Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0 && priceChangeAllowed);

            uiTicketPriceText.SetActive(!Vehicle.VehicleType.Cargo && priceChangeAllowed);
            uiCargoPriceText.SetActive(Vehicle.VehicleType.Cargo && priceChangeAllowed);
        }
        uiPricePoor.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceRich.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceCargo.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPricePoorUp.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPricePoorDown.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceRichUp.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceRichDown.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceCargoUp.interactable = allowed && Vehicle?.Subsidiary == null;
        uiPriceCargoDown.interactable = allowed && Vehicle?.Subsidiary == null;
    }

    void Update() {
        if (Vehicle != null) {
            // Both HP bars are refreshed every frame as ratios of MaxFullHP. The second bar shows
            // the share of MaxFullHP that CurrentFullHP has lost.
            uiHpBar.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
            uiIrreparableHpBar.Value = 1f - (Vehicle.CurrentFullHP / Vehicle.MaxFullHP);
            HandleInput();
        }
    }

    void HandleInput() {
        // Hotkeys are ignored while an input field has focus, so typing a price does not trigger
        // them. They are also ignored while a message box, the in-game menu or the final screen is
        // open.
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.TryGetComponent<InputField>(out var inputField) ||
            HUD.Instance.IsMessageBox ||
            HUD.Instance.IsIngameMenu ||
            WorldView.Instance.IsFinalScreen()) {

            return;
        }

        // Each binding is checked on its own, so several actions can fire in the same frame.
        if (Input.GetKeyDown(KeyBindings.RerouteVehicle)) {
            RerouteVehicle();
        }
        if (Input.GetKeyDown(KeyBindings.VehicleWait)) {
            WaitVehicle();
        }
        if (Input.GetKeyDown(KeyBindings.SelectVehicleConnection)) {
            SelectConnection();
        }
        if (Input.GetKeyDown(KeyBindings.SendVehicleToNearestDepot)) {
            SendVehicleToNearestDepot();
        }
        if (Input.GetKeyDown(KeyBindings.SellVehicle)) {
            SellVehicle();
        }
        if (Input.GetKeyDown(KeyBindings.OpenSubsidiaryWindow)) {
            OpenSubsidiaryWindow();
        }
        if (Input.GetKeyDown(KeyBindings.RemoveFromSubsidiary)) {
            RemoveFromSubsidiary();
        }
    }
}
