/*
 * A HUD row that mirrors one Subsidiary: its upkeep, vehicle count against the maximum, region
 * count, and the summed total and last-month balances of its vehicles. Setup stores the
 * subsidiary, and Initialize fills every label and subscribes to WorldView and Subsidiary events;
 * Shutdown removes the same handlers plus the per-vehicle balance handlers. Vehicle balance
 * handlers are attached one vehicle at a time through AddVehicle and detached through
 * RemoveVehicle, so each balance change re-sums the whole fleet. The row's own Toggle is kept in
 * step with WorldView selection, an IconToggle drives region editing, and Drop lets matching
 * vehicles be moved into this subsidiary.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemSubsidiary : InitBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private IconToggle uiEditRegions = default;
    [SerializeField]
    private Text uiUpkeep = default;
    [SerializeField]
    private Text uiVehicles = default;
    [SerializeField]
    private Text uiRegions = default;
    [SerializeField]
    private Text uiProfitMonth = default;
    [SerializeField]
    private Text uiProfit = default;
    [SerializeField]
    private GameObject uiItemHighlight = default;
    [SerializeField]
    private GameObject uiButtonHighlight = default;

    /// <summary>
    /// Assigned only in Setup; every handler below reads it and expects it to be set.
    /// </summary>
    public Subsidiary Subsidiary { get; private set; }

    public void Setup(Subsidiary subsidiary)
    {
        PreInit();
        // Assigned between PreInit and PostInit because Initialize and every handler it subscribes
        // read Subsidiary.
        Subsidiary = subsidiary;
        PostInit();
    }

    protected override void Initialize()
    {
        // The arguments are placeholders: UpdateUpkeep and UpdateRegions ignore them and read
        // Subsidiary directly.
        UpdateUpkeep(0);
        UpdateRegions(null);

        // Vehicles already in the subsidiary get their balance handlers here; vehicles added later
        // arrive through onVehicleAdded.
        foreach (Vehicle vehicle in Subsidiary.Vehicles)
        {
            AddVehicle(vehicle);
        }
        // Both balance labels are computed only after every existing vehicle is hooked, so the
        // first sums already cover the whole fleet.
        UpdateTotalBalance(0);
        UpdateMonthlyBalance(0);

        WorldView.Instance.OnSubsidiaryEditEnded += SubsidiaryEditEnded;
        WorldView.Instance.OnSelectedSubsidiaryChanged += SubsidiarySelectionChanged;
        Subsidiary.onUpgraded += UpdateUpkeep;
        Subsidiary.onVehicleAdded += AddVehicle;
        Subsidiary.onVehicleRemoved += RemoveVehicle;
        Subsidiary.onCountryAdded += UpdateRegions;
        Subsidiary.onCountryRemoved += UpdateRegions;
    }

    protected override void Shutdown()
    {
        WorldView.Instance.OnSubsidiaryEditEnded -= SubsidiaryEditEnded;
        WorldView.Instance.OnSelectedSubsidiaryChanged -= SubsidiarySelectionChanged;
        Subsidiary.onUpgraded -= UpdateUpkeep;
        Subsidiary.onVehicleAdded -= AddVehicle;
        Subsidiary.onVehicleRemoved -= RemoveVehicle;
        Subsidiary.onCountryAdded -= UpdateRegions;
        Subsidiary.onCountryRemoved -= UpdateRegions;

        // Only vehicles still in the list are unhooked here; vehicles that left earlier were
        // already unhooked in RemoveVehicle.
        foreach (Vehicle vehicle in Subsidiary.Vehicles)
        {
            vehicle.OnBalanceTotalChanged -= UpdateTotalBalance;
            vehicle.OnLastMonthBalanceChanged -= UpdateMonthlyBalance;
        }
    }

    private void SubsidiaryEditEnded(Subsidiary subsidiary)
    {
        // WorldView raises this for any subsidiary, so only the row that owns it switches its edit
        // toggle off.
        if (subsidiary == Subsidiary)
        {
            uiEditRegions.isOn = false;
        }
    }

    private void SubsidiarySelectionChanged(Subsidiary subsidiary)
    {
        // The Toggle is only switched on, never off, when WorldView reports this subsidiary as
        // selected; checking isOn first avoids writing a value it already has.
        if (subsidiary == Subsidiary && !gameObject.GetComponent<Toggle>().isOn)
        {
            gameObject.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// The argument is ignored, and the label shows upkeep with group separators (N0). The vehicle
    /// label is rewritten too because it includes MaxVehicleCount.
    /// </summary>
    private void UpdateUpkeep(int a)
    {
        uiUpkeep.text = Subsidiary.Upkeep.ToString("N0");
        uiVehicles.text = string.Format("{0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);
    }

    private void AddVehicle(Vehicle vehicle)
    {
        // Count is read from Subsidiary.Vehicles, so the label shows the list as it stands when
        // the event fires.
        uiVehicles.text = string.Format("{0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);
        vehicle.OnBalanceTotalChanged += UpdateTotalBalance;
        vehicle.OnLastMonthBalanceChanged += UpdateMonthlyBalance;
    }
    private void RemoveVehicle(Vehicle vehicle)
    {
        uiVehicles.text = string.Format("{0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);
        vehicle.OnBalanceTotalChanged -= UpdateTotalBalance;
        vehicle.OnLastMonthBalanceChanged -= UpdateMonthlyBalance;
    }

    /// <summary>
    /// Both highlights show only while the subsidiary has no countries: 0 countries turns them on,
    /// 2 turns them off.
    /// </summary>
    private void UpdateRegions(Country a)
    {
        uiRegions.text = Subsidiary.Countries.Count.ToString();
        uiItemHighlight.SetActive(Subsidiary.Countries.Count == 0);
        uiButtonHighlight.SetActive(Subsidiary.Countries.Count == 0);
    }

    /// <summary>
    /// The whole sum is rebuilt from every vehicle rather than applying the change in the argument.
    /// For example, balances 1500 and -200 display as "1,300" in a culture that uses a comma
    /// separator.
    /// </summary>
    private void UpdateTotalBalance(long a)
    {
        long profit = 0;
        foreach (Vehicle vehicle in Subsidiary.Vehicles)
        {
            profit += vehicle.BalanceSubsidiary;
        }
        this.uiProfit.text = profit.ToString("N0");
    }

    /// <summary>
    /// Same re-summing as UpdateTotalBalance, but over each vehicle's BalanceLastMonth.
    /// </summary>
    private void UpdateMonthlyBalance(long a)
    {
        long profit = 0;
        foreach (Vehicle vehicle in Subsidiary.Vehicles)
        {
            profit += vehicle.BalanceLastMonth;
        }
        this.uiProfitMonth.text = profit.ToString("N0");
    }

    /// <summary>
    /// Switching on selects this subsidiary first and then starts region editing for it; switching
    /// off cancels only this subsidiary's edit.
    /// </summary>
    public void EditRegions(bool b)
    {
        if (b)
        {
            WorldView.Instance.SelectSubsidiary(Subsidiary);
            WorldView.Instance.EditSubsidiaryRegions(Subsidiary);
        }
        else
        {
            WorldView.Instance.CancelEditSubsidiaryRegions(Subsidiary);
        }
    }

    public void OpenWindow()
    {
        HUD.Instance.ShowSubsidiaryWindow(Subsidiary);
    }

    public void RemoveSubsidiary()
    {
        World.Instance.SellSubsidiary(Subsidiary);
    }
    /// <summary>
    /// A drop is accepted only for a Vehicle whose TravelType matches this subsidiary's. The
    /// reassignment happens only when data.drop is set, so hover checks just mark acceptance. Other
    /// objects or mismatched vehicles leave data.accept as it was.
    /// </summary>
    public void Drop(DropArea.DropEventData data)
    {
        if (data.obj is Vehicle vehicle)
        {
            if (vehicle.TravelType == Subsidiary.TravelType)
            {
                data.accept = true;
                if (data.drop)
                {
                    World.Instance.SetVehicleSubsiduary(vehicle, Subsidiary);
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

    }

    public void OnPointerExit(PointerEventData eventData)
    {

    }

    /// <summary>
    /// When the row becomes active while its Toggle is on, it selects its subsidiary again in
    /// WorldView.
    /// </summary>
    private void OnEnable()
    {
        if (gameObject.GetComponent<Toggle>().isOn)
        {
            WorldView.Instance.SelectSubsidiary(Subsidiary);
        }
    }

    /// <summary>
    /// Hiding a row whose Toggle is on clears the WorldView selection.
    /// </summary>
    private void OnDisable()
    {
        if (gameObject.GetComponent<Toggle>().isOn)
        {
            WorldView.Instance.DeselectSubsidiary();
        }
    }

    /// <summary>
    /// On selects this row's subsidiary; off clears whatever subsidiary is selected, not only this
    /// one.
    /// </summary>
    public void Select(bool b)
    {
        if (b)
        {
            WorldView.Instance.SelectSubsidiary(Subsidiary);
        }
        else
        {
            WorldView.Instance.DeselectSubsidiary();
        }
    }
}
