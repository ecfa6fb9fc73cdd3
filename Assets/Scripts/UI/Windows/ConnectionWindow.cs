/*
 * Window that shows one connection's stations, vehicles and statistics and edits its station
 * order. Setup stores the Connection, and Initialize subscribes to vehicle, path, statistics,
 * language and world-removal events, then fills the lists from current data. Shutdown unsubscribes
 * the same handlers. Station entries are recreated in Connection.Stations order, so a child index
 * in uiStations is used as the station index when stations are inserted, removed or moved through
 * World. Tutorial mode disables adding, moving and deleting.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionWindow : InitBehaviour
{
	public Connection Connection { get; private set; }

	[SerializeField] private ItemVehicleConnection itemVehiclePrototype;
	[SerializeField] private ItemStationConnection itemStationPrototype;

	[SerializeField] private MovingText uiTitle;
	[SerializeField] private Text uiTransportedPassgengers;
	[SerializeField] private Text uiBilance;
	[SerializeField] private Text uiAssignedVehicles;
	[SerializeField] private RectTransform uiVehicles;
	[SerializeField] private RectTransform uiStations;
	[SerializeField] private Toggle uiVehiclesToggle;
	[SerializeField] private Toggle uiManagementToggle;
	[SerializeField] private Toggle uiAddStation;
	[SerializeField] private IconButton uiRemoveStation;
	[SerializeField] private IconButton uiRemoveConnection;
	[SerializeField] private IconButton uiMoveStationUp;
	[SerializeField] private IconButton uiMoveStationDown;

	public void Setup(Connection connection)
	{
		// Setup connection
		PreInit();
		// Initialize reads Connection throughout, so it has to be assigned before any of it runs.
		this.Connection = connection;
		PostInit();
	}

	protected override void Initialize()
	{
		// Update title on language change
		TextDatabase.OnCurrentLanguageChanged += UpdateTitle;

		// Register events
		this.Connection.OnVehicleAdded += AddVehicle;
		this.Connection.OnVehicleRemoved += RemoveVehicle;
		this.Connection.OnCurrentVehicleAdded += AddCurrentVehicle;
		this.Connection.OnCurrentVehicleRemoved += RemoveCurrentVehicle;

		// Remove dummy entries
		for (int i = uiVehicles.childCount - 1; i >= 0; i--)
		{
			Destroy(uiVehicles.GetChild(i).gameObject);
		}

		// Add initial vehicle entries
		foreach (Vehicle vehicle in this.Connection.Vehicles)
		{
			AddVehicle(vehicle);
		}

		// Register connection events
		this.Connection.OnPathChanged += UpdatePath;

		// Initialize with current data
		UpdatePath();

		// Register world events
		World.Instance.OnConnectionRemoved += CloseWindow;

		// Initialize statistics
		this.Connection.OnStatisticsChanged += UpdateStatistics;
		UpdateStatistics(this.Connection.TransportedPassengers, this.Connection.Balance);
		UpdateAssignedVehicleCount();
		UpdateCurrentVehicleCount();

		// In tutorial mode adding and reordering stations are blocked. Deleting the connection is
		// blocked separately in UpdateCurrentVehicleCount.
		if (World.Instance.IsTutorial)
		{
			uiAddStation.interactable = false;
			uiMoveStationUp.interactable = false;
			uiMoveStationDown.interactable = false;
		}
	}

	protected override void Shutdown()
	{
		// Unregister events
		TextDatabase.OnCurrentLanguageChanged -= UpdateTitle;
		this.Connection.OnVehicleAdded -= AddVehicle;
		this.Connection.OnVehicleRemoved -= RemoveVehicle;
		this.Connection.OnCurrentVehicleAdded -= AddCurrentVehicle;
		this.Connection.OnCurrentVehicleRemoved -= RemoveCurrentVehicle;
		this.Connection.OnPathChanged -= UpdatePath;
		World.Instance.OnConnectionRemoved -= CloseWindow;
		this.Connection.OnStatisticsChanged -= UpdateStatistics;
	}

	public void OpenVehiclesTab()
	{
		uiVehiclesToggle.isOn = true;
	}

	public void OpenManagementTab()
	{
		uiManagementToggle.isOn = true;
	}

	public void CloseWindow(Connection connection)
	{
		// Close window if the connection has been removed
		if (connection == this.Connection)
		{
			Destroy(gameObject);
		}
	}

	public void Close()
	{
		Destroy(gameObject);
	}

	public void DeleteConnection()
	{
		// Destroy is deferred until the end of the frame, so Connection is still usable for the
		// delete call that follows.
		Close();
		World.Instance.DeleteConnection(this.Connection);
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(this.Connection.Position);
	}

	/// <summary>
	/// Rebuilds the station list after any path change and keeps the selected station selected,
	/// matched by Station rather than by index, because indices shift after insertions and moves.
	/// </summary>
	private void UpdatePath()
	{
		// Update title
		UpdateTitle();

		// Remove all station entries and remember current toggle
		Station activeStation = null;
		for (int i = uiStations.childCount - 1; i >= 0; i--)
		{
			if (uiStations.GetChild(i).GetComponent<Toggle>().isOn == true)
			{
				activeStation = uiStations.GetChild(i).GetComponent<ItemStationConnection>().Station;
			}

			Destroy(uiStations.GetChild(i).gameObject);
		}

		// Add new entries
		foreach (Station station in this.Connection.Stations)
		{
			ItemStationConnection entry = Instantiate<ItemStationConnection>(itemStationPrototype, uiStations);
			entry.GetComponent<Toggle>().group = uiStations.GetComponent<ToggleGroup>();
			entry.Setup(station);

			if (station == activeStation)
			{
				entry.GetComponent<Toggle>().isOn = true;
			}
		}

		// Update remove button
		uiRemoveStation.interactable = this.Connection.Stations.Count > 2;
	}

	private void UpdateTitle()
	{
		uiTitle.Text = GenerateConnectionName();
	}

	private string GenerateConnectionName()
	{
		string name = TextDatabase.Translate(this.Connection.Stations[0].Name);
		for (int i = 1; i < this.Connection.Stations.Count; i++)
		{
			name += " - ";
			name += TextDatabase.Translate(this.Connection.Stations[i].Name);
		}
		return name;
	}

	private void UpdateStatistics(int transportedPassengers, int bilance)
	{
		// N0 groups thousands and shows no decimals, for example 12345 as "12,345" under an
		// English culture.
		uiTransportedPassgengers.text = transportedPassengers.ToString("N0");
		uiBilance.text = bilance.ToString("N0");
	}

	private void UpdateAssignedVehicleCount()
	{
		uiAssignedVehicles.text = this.Connection.Vehicles.Count.ToString("N0");
	}

	private void UpdateCurrentVehicleCount()
	{
		// The connection can only be deleted while no vehicles are currently on it and the game is
		// not a tutorial.
		uiRemoveConnection.interactable = this.Connection.CurrentVehicles.Count == 0 && !World.Instance.IsTutorial;
	}

	private void AddVehicle(Vehicle vehicle)
	{
		// Instantiate entry
		ItemVehicleConnection entry = Instantiate<ItemVehicleConnection>(itemVehiclePrototype);
		// Passing false to SetParent keeps the prefab's local layout values instead of preserving
		// its world position.
		entry.transform.SetParent(uiVehicles, false);
		entry.Setup(vehicle, this.Connection);

		UpdateAssignedVehicleCount();
	}

	private void RemoveVehicle(Vehicle vehicle)
	{
		// Find corresponding entry and destroy it
		for (int i = 0; i < uiVehicles.childCount; i++)
		{
			Transform uiVehicleEntry = uiVehicles.GetChild(i);
			if (uiVehicleEntry.GetComponent<ItemVehicleConnection>().Vehicle == vehicle)
			{
				Destroy(uiVehicleEntry.gameObject);
				break;
			}
		}

		UpdateAssignedVehicleCount();
	}

	private void AddCurrentVehicle(Vehicle vehicle)
	{
		UpdateCurrentVehicleCount();
	}

	private void RemoveCurrentVehicle(Vehicle vehicle)
	{
		UpdateCurrentVehicleCount();
	}

	/// <summary>
	/// The same handler answers whether a dragged object is accepted and also performs the drop. It
	/// acts only when data.drop is set, and any other object type stays unaccepted.
	/// </summary>
	public void Drop(DropArea.DropEventData data)
	{
		if (data.obj is Vehicle)
		{
			data.accept = true;
			if (data.drop == true)
			{
				WorldView.Instance.SendVehicleToConnection(data.obj as Vehicle, Connection);
			}
		}
		else if (data.obj is VehicleType)
		{
			data.accept = true;
			if (data.drop == true)
			{
				WorldView.Instance.BuyVehicle(data.obj as VehicleType, Connection);
			}
		}
	}

	public void AddStationMode(bool enable)
	{
		// isOn is written only when the state actually differs, so a call that comes from the
		// toggle itself does not set it again.
		if (uiAddStation.isOn != enable)
		{
			uiAddStation.isOn = enable;
		}

		// Passing null ends add-station mode in WorldView; passing this window routes picked
		// stations back to AddStation.
		WorldView.Instance.AddStationMode(enable == true ? this : null);
	}

	public void AddStation(Station station)
	{
		// Start with the currently selected one
		for (int i = 0; i < uiStations.childCount; i++)
		{
			if (uiStations.GetChild(i).GetComponentInChildren<Toggle>().isOn == true)
			{
				World.Instance.InsertStationToConnection(Connection, i, station);
				return;
			}
		}

		// No station selected, append at the end
		World.Instance.InsertStationToConnection(Connection, uiStations.childCount, station);
	}

	public void RemoveStation()
	{
		// Start with the currently selected one
		for (int i = uiStations.childCount - 1; i >= 0; i--)
		{
			if (uiStations.GetChild(i).GetComponent<Toggle>().isOn == true)
			{
				World.Instance.RemoveStationFromConnection(Connection, i);
				return;
			}
		}
	}

	public void MoveStationUp()
	{
		// Start with the currently selected one
		for (int i = 1; i < uiStations.childCount; i++)
		{
			if (uiStations.GetChild(i).GetComponentInChildren<Toggle>().isOn == true)
			{
				World.Instance.MoveStationInConnectionUp(Connection, i);
				return;
			}
		}
	}

	public void MoveStationDown()
	{
		// Start with the currently selected one
		for (int i = 0; i < (uiStations.childCount - 1); i++)
		{
			if (uiStations.GetChild(i).GetComponentInChildren<Toggle>().isOn == true)
			{
				World.Instance.MoveStationInConnectionDown(Connection, i);
				return;
			}
		}
	}
}
