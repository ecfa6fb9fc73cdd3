/*
 * Shows one hub's window: its title, capacity and upkeep, and a fixed list of slot rows for the
 * connection items the hub holds. Setup stores the hub between PreInit and PostInit, which lead to
 * Initialize. Initialize sizes the rows for the hub's top capacity level, fills them from the
 * hub's items and subscribes to hub, world and language events, and Shutdown removes those
 * subscriptions. The first itemCount rows are Full, the rest up to the hub's capacity are Empty,
 * and the remainder are Disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HubWindow : InitBehaviour
{
	[SerializeField]
	ItemHub uiItemHubPrototype = null;
	[SerializeField]
	MovingText uiTitle = null;
	[SerializeField]
	Text uiUpkeepCost = null;
	[SerializeField]
	Text uiUpkeepCostUpg = null;
	[SerializeField]
	Text uiCapacity = null;
	[SerializeField]
	Text uiCapacityUpg = null;
	[SerializeField]
	Transform uiItemList = null;
	[SerializeField]
	Text uiBottomBarText = null;
	[SerializeField]
	Image uiBottomBarMoneyIcon = null;
	[SerializeField]
	IconButton uiUpgradeCapacity = null;
	[SerializeField]
	IconButton uiSell = null;

	public Hub Hub { get; private set; }

	/// <summary>
	/// Each window is added here in Initialize and removed in Shutdown, and the list is exposed
	/// read-only through Instances.
	/// </summary>
	static List<HubWindow> instances = new List<HubWindow>();
	public static IReadOnlyList<HubWindow> Instances => instances;

	/// <summary>
	/// Number of Full rows, which sit packed at the front of uiItemList, so it is also the index of
	/// the next free row.
	/// </summary>
	int itemCount;

	void Start()
	{
		base.Start();

		uiUpgradeCapacity.OnHighlight += CapacityUpgradeInfo;
		uiSell.OnHighlight += SellInfo;
	}

	public void Setup(Hub hub)
	{
		PreInit();
		
		this.Hub = hub;

		PostInit();
	}

	protected override void Initialize()
	{
		uiBottomBarText.text = "";
		uiBottomBarMoneyIcon.gameObject.SetActive(false);

		UpdateTitle();

		// Row count for the highest capacity level. For example, max level 3, 2 per upgrade and
		// base 4 give (3-1)*2+4 = 8 rows.
		var capacity = (Hub.Data.MaxUpgradeCapacityLevel - 1) * Hub.Data.CapacityPerUpgrade + Hub.Data.BaseCapacity;

		// ensure that the list has enough instances of item prototype
		while (uiItemList.childCount < capacity)
			Instantiate(uiItemHubPrototype, uiItemList).Setup(null, Hub);

		// update items
		for (int i = 0; i < capacity; i++)
		{
			var ui = uiItemList.GetChild(i).GetComponent<ItemHub>();
			ui.Setup(null, Hub);
			// Rows past the hub's current capacity start Disabled until an upgrade reaches them.
			ui.SetMode(i < Hub.Capacity ? ItemHub.Mode.Empty : ItemHub.Mode.Disabled);
		}

		foreach (var item in Hub.Items)
			AddItem(item);

		Hub.OnUpgradeCapacity += UpdateCapacityUI;
		Hub.OnItemAdded += AddItem;
		Hub.OnItemRemoved += RemoveItem;

		// Fills the capacity texts and clears any upgrade preview before the window is shown.
		UpdateCapacityUI(Hub.CapacityLevel);
		CapacityUpgradeInfo(false);
		World.Instance.OnHubRemoved += CloseIfRemoved;

		instances.Add(this);
		TextDatabase.OnCurrentLanguageChanged += UpdateTitle;
	}

	protected override void Shutdown()
	{
		Hub.OnUpgradeCapacity -= UpdateCapacityUI;
		Hub.OnItemAdded -= AddItem;
		Hub.OnItemRemoved -= RemoveItem;
		World.Instance.OnHubRemoved -= CloseIfRemoved;
		// Reset so that a later Setup refills rows from index 0.
		itemCount = 0;
		instances.Remove(this);
		TextDatabase.OnCurrentLanguageChanged -= UpdateTitle;
	}

	void UpdateTitle()
	{
		uiTitle.Text = TextDatabase.Translate(Hub.Station.Name);
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Hub.Station.Position);
	}

	public void SellHub()
	{
		HUD.Instance.ShowSellHubMessageBox(Hub);
	}

	public void UpgradeCapacity()
	{
		// A false result is reported to the player as a money error.
		if (!World.Instance.UpgradeHubCapacity(Hub))
		{
			HUD.Instance.ShowNoMoneyError();
		}
	}

	/// <summary>
	/// Bound to the upgrade button's highlight: true previews the cost and the capacity and upkeep
	/// gain of one upgrade, false clears them.
	/// </summary>
	void CapacityUpgradeInfo(bool b)
	{
		if (b)
		{
			uiBottomBarText.text = Hub.Data.CapacityUpgradeCost.ToString("N0");
			uiBottomBarMoneyIcon.gameObject.SetActive(true);
			uiCapacityUpg.text = string.Format("+{0}", Hub.Data.CapacityPerUpgrade);
			uiUpkeepCostUpg.text = string.Format("+{0}", Hub.Data.UpkeepCostPerCapacityLevel);
		}
		else
		{
			uiBottomBarText.text = "";
			uiBottomBarMoneyIcon.gameObject.SetActive(false);
			uiCapacityUpg.text = "";
			uiUpkeepCostUpg.text = "";
		}
	}

	void SellInfo(bool b)
	{
		if (b)
		{
			uiBottomBarText.text = Hub.SellingCost.ToString("N0");
			uiBottomBarMoneyIcon.gameObject.SetActive(true);
		}
		else
		{
			uiBottomBarText.text = "";
			uiBottomBarMoneyIcon.gameObject.SetActive(false);
		}
	}

	void UpdateCapacityUI(int level)
	{
		uiCapacity.text = string.Format("{0}/{1}", Hub.Items.Count, Hub.Capacity);
		uiUpkeepCost.text = Hub.UpkeepCost.ToString();

		uiUpgradeCapacity.interactable = Hub.CapacityUpgradeAvailable && World.Instance.GameSettings.allowedDepotUpgrades;

		// Rows from itemCount up to the capacity become Empty, which also enables rows freed by an
		// upgrade.
		for (int i = itemCount; i < Hub.Capacity; i++)
			uiItemList.GetChild(i).GetComponent<ItemHub>().SetMode(ItemHub.Mode.Empty);
	}

	void AddItem(Hub.Item v)
	{
		// Takes the first free row, which relies on Full rows staying packed at the front.
		var item = uiItemList.GetChild(itemCount).GetComponent<ItemHub>();
		item.Setup(v, Hub);
		item.SetMode(ItemHub.Mode.Full);

		itemCount++;

		UpdateCapacityUI(Hub.CapacityLevel);
	}

	void RemoveItem(Hub.Item v)
	{
		// Find the ItemHub that holds the item
		for (int i = 0; i < uiItemList.childCount; i++)
		{
			var item = uiItemList.GetChild(i).GetComponent<ItemHub>();
			if (item.Item == v)
			{
				// remove game object, update count and create a new item
				item.transform.SetParent(transform);
				Destroy(item.gameObject);
				itemCount--;

				// insert new item at the end
				item = Instantiate(uiItemHubPrototype, uiItemList);
				item.Setup(null, Hub);
				// The new last row is Empty only at the top level and Disabled otherwise;
				// UpdateCapacityUI below then marks the rows within capacity as Empty.
				item.SetMode(Hub.CapacityLevel == Hub.Data.MaxUpgradeCapacityLevel ? ItemHub.Mode.Empty : ItemHub.Mode.Disabled);

				break;
			}
		}

		UpdateCapacityUI(Hub.CapacityLevel);
	}

	void CloseIfRemoved(Hub hub)
	{
		// Closes this window when its own hub is removed from the world.
		if (hub == Hub)
		{
			Destroy(gameObject);
		}
	}
}
