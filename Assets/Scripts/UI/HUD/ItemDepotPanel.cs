/*
 * One row of the depot list: a depot's station name, its vehicle count against capacity, its
 * maintenance speed and one child item per parked vehicle. Setup stores the depot and the list's
 * shared price text and icon between PreInit and PostInit. Initialize then subscribes to language
 * and depot events and builds the vehicle items, and Shutdown removes the same subscriptions.
 * Dropping a vehicle of the depot's travel type sends it there; dropping a vehicle type of that
 * travel type buys one into it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDepotPanel : InitBehaviour
{
	[SerializeField]
	ItemDepot itemDepotPrototype;

	[SerializeField]
	Text uiStationName;
	[SerializeField]
	Text uiCapacity;
	[SerializeField]
	Text uiMaintenance;
	[SerializeField]
	RectTransform uiList;

	public Depot Depot { get; private set; }
	/// <summary>
	/// The price text and icon belong to the parent list and are handed on to every vehicle item.
	/// </summary>
	public Text PriceText { get; private set; }
	public Image PriceIcon { get; private set; }

	public void Setup(Depot depot, Text priceText, Image priceIcon)
	{
		PreInit();

		Depot = depot;

		PriceText = priceText;
		PriceIcon = priceIcon;

		PostInit();
	}

	protected override void Initialize()
	{
		UpdateName();
		// The station name is translated again whenever the language changes.
		TextDatabase.OnCurrentLanguageChanged += UpdateName;

		Depot.OnUpgradeCapacity += UpdateCapacity;
		Depot.OnUpgradeMaintenance += UpdateMaintenance;
		Depot.OnVehicleAdded += AddVehicle;
		Depot.OnVehicleRemoved += RemoveVehicle;

		UpdateCapacity(Depot.CapacityLevel);
		UpdateMaintenance(Depot.MaintenanceLevel);

		foreach (Vehicle vehicle in Depot.Vehicles)
		{
			AddVehicle(vehicle);
		}
	}

	protected override void Shutdown()
	{
		TextDatabase.OnCurrentLanguageChanged -= UpdateName;

		Depot.OnUpgradeCapacity -= UpdateCapacity;
		Depot.OnUpgradeMaintenance -= UpdateMaintenance;
		Depot.OnVehicleAdded -= AddVehicle;
		Depot.OnVehicleRemoved -= RemoveVehicle;
	}

	void UpdateName()
	{
		uiStationName.text = TextDatabase.Translate(Depot.Station.Name);
	}

	public void OpenWindow()
	{
		HUD.Instance.ShowDepotWindow(Depot);
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Depot.Station.Position);
	}

	/// <summary>
	/// Called while hovering as well as on release. Accept is set for any matching travel type, and
	/// the action runs only when drop is true.
	/// </summary>
	public void Drop(DropArea.DropEventData data)
	{
		if (data.obj is Vehicle)
		{
			Vehicle d = data.obj as Vehicle;

			if (d.TravelType == Depot.TravelType)
			{
				data.accept = true;

				if (data.drop)
				{
					WorldView.Instance.SendVehicleToDepot(d, Depot);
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
					if (Depot.TravelType != vehicleType.TravelType)
					{
						HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.wrong_depot"));
					}
					else if (!Depot.ParkingSpotAvailable)
					{
						HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.depot_full"));
					}
					else if (WorldView.Instance.Player.CanBuyAdditionalVehicle)
					{
						Vehicle newVehicle = World.Instance.BuyVehicle(data.obj as VehicleType, WorldView.Instance.Player, Depot);
						if (newVehicle == null)
						{
							HUD.Instance.ShowNoMoneyError();
						}
						else
						{
							Analytics.VehicleBought(vehicleType.Name, vehicleType.TravelType, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
						}
					}
					else
					{
						HUD.Instance.ShowVehicleLimitError();
					}
				}
			}
		}
	}

	/// <summary>
	/// The level argument is not used; the text is rebuilt from the depot, so 3 vehicles with
	/// capacity 5 show 3/5. AddVehicle and RemoveVehicle also call it to keep the count current.
	/// </summary>
	void UpdateCapacity(int capacityLevel)
	{
		uiCapacity.text = $"{Depot.Vehicles.Count}/{Depot.Capacity}";
	}

	void UpdateMaintenance(int maintenanceLevel)
	{
		uiMaintenance.text = $"{Depot.MaintenanceSpeed}";
	}

	void AddVehicle(Vehicle vehicle)
	{
		UpdateCapacity(Depot.CapacityLevel);

		ItemDepot item = Instantiate(itemDepotPrototype, uiList);
		item.Setup(vehicle, Depot, PriceText, PriceIcon);
		item.SetMode(ItemDepot.Mode.Vehicle);
	}

	void RemoveVehicle(Vehicle vehicle)
	{
		UpdateCapacity(Depot.CapacityLevel);

		// The item is found by Vehicle reference, and only the first match is destroyed.
		for (int i = 0, count = uiList.childCount; i < count; i++)
		{
			ItemDepot itemVehicle = uiList.GetChild(i).GetComponent<ItemDepot>();
			if (itemVehicle.Vehicle == vehicle)
			{
				Destroy(itemVehicle.gameObject);
				break;
			}
		}
	}
}
