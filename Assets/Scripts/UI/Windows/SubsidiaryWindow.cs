/*
 * A subsidiary window that lists the subsidiary's vehicles and regions and pads the vehicle list
 * with empty slot rows up to the vehicle capacity. It also shows counts, summed profits, upkeep,
 * budget and research-limit values, and upgrade info. Setup stores the subsidiary between PreInit
 * and PostInit; Initialize builds the rows and subscribes to subsidiary, player, world-view,
 * vehicle and button events, and Shutdown unsubscribes and destroys every row. Subsidiary events
 * keep the rows in step, vehicle balance events trigger full recomputes of the profit totals, and
 * slider or toggle input goes to World or WorldView. The window destroys itself when the player
 * loses this subsidiary.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SubsidiaryWindow : InitBehaviour
{
    [SerializeField]
	private ItemVehicleSubsidiary uiItemVehiclePrototype = null;

	[SerializeField]
	private ItemRegionSubsidiary uiItemRegionPrototype = null;

    [SerializeField]
	private MovingText uiTitle = null;

	[SerializeField]
	private Text uiVehicleCount = null;

    [SerializeField]
	private Text uiRegionCount = null;

    [SerializeField]
	private Text uiTotalProfit = null;

    [SerializeField]
	private Text uiLastMonthProfit = null;

    [SerializeField]
	private Text uiUpkeep = null;

    [SerializeField]
	private Text uiMonthlyResources = null;

    [SerializeField]
	private Scroll uiMonthlyResourcesScroll = null;

    [SerializeField]
	private Text uiResearchLimit = null;

    [SerializeField]
	private Scroll uiResearchLimitScroll = null;

    [SerializeField]
	private Text uiCapacityUpgrade = null;

    [SerializeField]
	private Text uiUpkeepUpgrade = null;

    [SerializeField]
	private IconButton uiUpgradeButton = null;

	[SerializeField]
	private RectTransform uiVehicleList = null;

	[SerializeField]
	private RectTransform uiRegionList = null;

	[SerializeField]
	private GameObject uiBottomBarMoneyIcon = null;

	[SerializeField]
	private Text uiBottomBarMoney = null;

	[SerializeField]
	private IconToggle uiEditRegions = null;

	public Subsidiary Subsidiary
	{
		get;
		private set;
	}

	public void Setup(Subsidiary subsidiary)
	{
		PreInit();

		Subsidiary = subsidiary;

		PostInit();
	}

	protected override void Initialize()
	{
		foreach (var vehicle in Subsidiary.Vehicles)
		{
			AddVehicle(vehicle);
		}

		foreach (var country in Subsidiary.Countries)
		{
			AddCountry(country);
		}

		// Pads with empty rows from the vehicle count up to capacity, e.g. 2 vehicles and capacity
		// 5 give 3 free slots; none when already full.
		for (int i = vehicles.Count; i < Subsidiary.MaxVehicleCount; ++i)
		{
			ItemVehicleSubsidiary item = Instantiate(uiItemVehiclePrototype, uiVehicleList);
			item.Setup(null);
			freeSlots.Add(item);
		}

		uiTitle.Text = TextDatabase.Translate("subsidiary_window.title");
		uiVehicleCount.text = string.Format("{0:N0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);
		uiRegionCount.text = Subsidiary.Countries.Count.ToString("N0");
		uiUpkeep.text = Subsidiary.Upkeep.ToString("N0");
		// Both updaters ignore the argument and sum over all vehicles, so 0 just triggers the
		// first sum.
		UpdateTotalBalance(0);
		UpdateMonthlyBalance(0);
		UpdateMonthlyResources(Subsidiary.DemandBudget);
		UpdateResearchLimit(Subsidiary.MaxDemandPrice);
		UpdateUpgrade(Subsidiary.Upgrades);

		Subsidiary.onCountryAdded += AddCountry;
		Subsidiary.onCountryRemoved += RemoveCountry;
		Subsidiary.onVehicleAdded += AddVehicle;
		Subsidiary.onVehicleRemoved += RemoveVehicle;
		Subsidiary.onMaxDemandPriceChanged += UpdateResearchLimit;
		Subsidiary.onDemandBudgetChanged += UpdateMonthlyResources;
		Subsidiary.onUpgraded += UpdateUpgrade;

		WorldView.Instance.Player.OnSubsidiaryRemoved += CloseIfRemoved;
		WorldView.Instance.OnSubsidiaryEditEnded += SubsidiaryEditEnded;

		// Upgrade deltas and price come from per-travel-type data and are shown only while the
		// upgrade button is highlighted.
		SubsidiaryData data = GameData.Data.GetSubsidiaryData(Subsidiary.TravelType);

		uiCapacityUpgrade.text = $"+{data.UpgradeVehicles}";
		uiUpkeepUpgrade.text = $"+{data.UpgradeUpkeep:N0}";
		uiBottomBarMoney.text = data.UpgradePrice.ToString("N0");

		uiUpgradeButton.OnHighlight += HighlightUpgrade;

		StartCoroutine(DelayedInit());

		WorldView.Instance.Advisor.SubsidiaryWindowOpen();
	}

	protected override void Shutdown()
	{
		Subsidiary.onCountryAdded -= AddCountry;
		Subsidiary.onCountryRemoved -= RemoveCountry;
		Subsidiary.onVehicleAdded -= AddVehicle;
		Subsidiary.onVehicleRemoved -= RemoveVehicle;
		Subsidiary.onMaxDemandPriceChanged -= UpdateResearchLimit;
		Subsidiary.onDemandBudgetChanged -= UpdateMonthlyResources;
		Subsidiary.onUpgraded -= UpdateUpgrade;

		WorldView.Instance.Player.OnSubsidiaryRemoved -= CloseIfRemoved;
		WorldView.Instance.OnSubsidiaryEditEnded -= SubsidiaryEditEnded;

		uiUpgradeButton.OnHighlight -= HighlightUpgrade;

		foreach (var vehicle in vehicles)
		{
			// Vehicle balance handlers are removed for each listed row; free slots hold no
			// vehicle.
			vehicle.Vehicle.OnBalanceTotalChanged -= UpdateTotalBalance;
			vehicle.Vehicle.OnLastMonthBalanceChanged -= UpdateMonthlyBalance;
		}

		// Rows are destroyed back to front and every list is cleared, leaving no references to
		// destroyed rows.
		for (int i = regions.Count - 1; i >= 0; --i)
		{
			Destroy(regions[i].gameObject);
		}
		regions.Clear();

        for (int i = vehicles.Count - 1; i >= 0; --i)
        {
            Destroy(vehicles[i].gameObject);
        }
        vehicles.Clear();

		for (int i = freeSlots.Count - 1; i >= 0; --i)
		{
			Destroy(freeSlots[i].gameObject);
		}
		freeSlots.Clear();
	}

	private IEnumerator DelayedInit()
	{
		// Sets both values again once the current frame has finished, overwriting any change made
		// to the labels or scrolls during that frame.
		yield return new WaitForEndOfFrame();

		UpdateMonthlyResources(Subsidiary.DemandBudget);
		UpdateResearchLimit(Subsidiary.MaxDemandPrice);
	}

	private void SubsidiaryEditEnded(Subsidiary subsidiary)
	{
		if (subsidiary == Subsidiary)
        {
			uiEditRegions.isOn = false;
        }
	}

	private void AddCountry(Country country)
	{
		ItemRegionSubsidiary item = Instantiate(uiItemRegionPrototype, uiRegionList);
		item.Setup(Subsidiary, country);
		regions.Add(item);

		uiRegionCount.text = Subsidiary.Countries.Count.ToString("N0");
	}

	private void RemoveCountry(Country country)
	{
		for (int i = 0; i < regions.Count; ++i)
		{
			if (regions[i].Country == country)
			{
				Destroy(regions[i].gameObject);
				regions.RemoveAt(i);
				break;
			}
		}

		uiRegionCount.text = Subsidiary.Countries.Count.ToString("N0");
	}

	private void AddVehicle(Vehicle vehicle)
	{
		ItemVehicleSubsidiary item = Instantiate(uiItemVehiclePrototype, uiVehicleList);
		item.Setup(vehicle);
		vehicles.Add(item);
		// Places the new row after the earlier vehicle rows and ahead of the empty slots, e.g.
		// with 2 vehicles and 3 slots it lands at index 2.
		item.transform.SetSiblingIndex(vehicles.Count - 1);

		uiVehicleCount.text = string.Format("{0:N0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);

		vehicle.OnBalanceTotalChanged += UpdateTotalBalance;
		vehicle.OnLastMonthBalanceChanged += UpdateMonthlyBalance;

		// The last free slot is destroyed to keep the total row count at capacity; when the list
		// is full, no slot is removed.
		if (freeSlots.Count > 0)
		{
			int lastFreeSlotIndex = freeSlots.Count - 1;
			Destroy(freeSlots[lastFreeSlotIndex].gameObject);
			freeSlots.RemoveAt(lastFreeSlotIndex);
		}
	}

	private void RemoveVehicle(Vehicle vehicle)
	{
		for (int i = 0; i < vehicles.Count; ++i)
		{
			if (vehicles[i].Vehicle == vehicle)
			{
				Destroy(vehicles[i].gameObject);
				vehicles.RemoveAt(i);

				ItemVehicleSubsidiary item = Instantiate(uiItemVehiclePrototype, uiVehicleList);
				item.Setup(null);
				freeSlots.Add(item);

				break;
			}
		}

		uiVehicleCount.text = string.Format("{0:N0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);

		// Unsubscribed even when no row matched the vehicle.
		vehicle.OnBalanceTotalChanged -= UpdateTotalBalance;
		vehicle.OnLastMonthBalanceChanged -= UpdateMonthlyBalance;
	}

	private void UpdateTotalBalance(long balance)
	{
		long total = 0;

		// Any vehicle's balance change sums all vehicles again, e.g. balances of 1,000 and -250
		// show 750.
		foreach (Vehicle vehicle in Subsidiary.Vehicles)
		{
			total += vehicle.BalanceSubsidiary;
		}

		uiTotalProfit.text = total.ToString("N0");
	}

	private void UpdateMonthlyBalance(long balance)
	{
		long total = 0;

		foreach (Vehicle vehicle in Subsidiary.Vehicles)
		{
			total += vehicle.BalanceLastMonth;
		}

		uiLastMonthProfit.text = total.ToString("N0");
	}

	private void UpdateUpgrade(int upgrades)
    {
		// The button stays usable while upgrades are below the travel type's MaxUpgradeCount.
		uiUpgradeButton.interactable = upgrades < GameData.Data.GetSubsidiaryData(Subsidiary.TravelType).MaxUpgradeCount;
		uiVehicleCount.text = string.Format("{0:N0}/{1}", Subsidiary.Vehicles.Count, Subsidiary.MaxVehicleCount);
		uiUpkeep.text = Subsidiary.Upkeep.ToString("N0");

		// Adds empty slots for gained capacity, e.g. 4 rows and a new capacity of 6 add 2.
		for (int i = vehicles.Count + freeSlots.Count; i < Subsidiary.MaxVehicleCount; ++i)
		{
			ItemVehicleSubsidiary item = Instantiate(uiItemVehiclePrototype, uiVehicleList);
			item.Setup(null);
			freeSlots.Add(item);
		}
	}

	public void Drop(DropArea.DropEventData data)
	{
		if (data.obj is Vehicle)
		{
			Vehicle vehicle = data.obj as Vehicle;

			// Only vehicles of the same travel type are accepted; the world assignment happens
			// only when drop is set, so a hover check just sets accept.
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

	public void UpdateMonthlyResources(int value)
	{
		uiMonthlyResources.text = value.ToString("N0");
		uiMonthlyResourcesScroll.CurrentValue = value;
	}

	public void UpdateResearchLimit(int value)
	{
		uiResearchLimit.text = value.ToString("N0");
		uiResearchLimitScroll.CurrentValue = value;
	}

	public void SetMonthlyResources(float value)
	{
		// The slider value is truncated toward zero, e.g. 12.9 sends 12.
		World.Instance.SetDemandBudget(Subsidiary, (int)value);
	}

	public void SetResearchLimit(float value)
	{
		World.Instance.SetMaxDemandPrice(Subsidiary, (int)value);
	}

	public void Locate()
	{
		// Returning when there are no countries avoids dividing by zero below.
		if (Subsidiary.Countries.Count == 0)
		{
			return;
		}

		// The camera goes to the mean of the country positions, e.g. (0,0) and (4,2) give (2,1).
		Vector2 position = Vector2.zero;
		foreach (Country country in Subsidiary.Countries)
		{
			position += country.Position;
		}
		position /= Subsidiary.Countries.Count;

		WorldView.Instance.SetCameraPosition(position);
	}

	public void Sell()
	{
		World.Instance.SellSubsidiary(Subsidiary);
	}

	public void Upgrade()
	{
		World.Instance.UpgradeSubsidiary(Subsidiary);
	}

	public void EditRegions(bool b)
	{
		if (b)
		{
			// On starts region editing and off cancels it; when editing ends elsewhere,
			// SubsidiaryEditEnded turns the toggle off.
			WorldView.Instance.EditSubsidiaryRegions(Subsidiary);
		}
		else
		{
			WorldView.Instance.CancelEditSubsidiaryRegions(Subsidiary);
		}
	}

	private void CloseIfRemoved(Subsidiary subsidiary)
	{
		if (subsidiary == Subsidiary)
		{
			// Only the window for the removed subsidiary closes itself.
			Destroy(gameObject);
		}
	}

	private void HighlightUpgrade(bool highlight)
	{
		uiCapacityUpgrade.gameObject.SetActive(highlight);
		uiUpkeepUpgrade.gameObject.SetActive(highlight);
		uiBottomBarMoneyIcon.SetActive(highlight);
		uiBottomBarMoney.gameObject.SetActive(highlight);
	}

	/// <summary>
	/// Region rows, occupied vehicle rows and empty slot rows; after Initialize, vehicles plus
	/// freeSlots equals capacity whenever the vehicle count is within it.
	/// </summary>
	private System.Collections.Generic.List<ItemRegionSubsidiary> regions = new System.Collections.Generic.List<ItemRegionSubsidiary>();
	private System.Collections.Generic.List<ItemVehicleSubsidiary> vehicles = new System.Collections.Generic.List<ItemVehicleSubsidiary>();
	private System.Collections.Generic.List<ItemVehicleSubsidiary> freeSlots = new System.Collections.Generic.List<ItemVehicleSubsidiary>();
}
