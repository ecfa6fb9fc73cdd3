/*
 * One row in a subsidiary's vehicle list. With a vehicle it shows the name, sprite, route or
 * depot, balances and health bars, plus a red highlight while a broken-vehicle event for that
 * vehicle exists; with null it shows the empty-slot panel. Setup stores the vehicle between the
 * base class's PreInit and PostInit. Initialize fills the row and subscribes to vehicle,
 * game-event and language events, and Shutdown removes them under the same null check. Hovering
 * the row highlights the matching vehicle on the world map.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemVehicleSubsidiary : InitBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	private MovingText uiTitle = null;

	[SerializeField]
	private GameObject uiVehiclePanel = null;

	[SerializeField]
	private GameObject uiEmptyPanel = null;

	[SerializeField]
	private Image uiVehicle = null;

	[SerializeField]
	private HpBar uiHpBar = null;

	[SerializeField]
	private HpBar uiIrreparableHpBar = null;

	[SerializeField]
	private GameObject uiConnectionIcon = null;

	[SerializeField]
	private GameObject uiDepotIcon = null;

	[SerializeField]
	private MovingText uiName = null;

	[SerializeField]
	private Text uiMonthlyBalance = null;

	[SerializeField]
	private Text uiBalance = null;

	[SerializeField]
	private GameObject uiRedHighlight = null;

	public Vehicle Vehicle
	{
		get;
		private set;
	}

	public void Setup(Vehicle vehicle)
	{
		PreInit();

		Vehicle = vehicle;

		PostInit();
	}

	protected override void Initialize()
	{
		uiVehiclePanel.SetActive(Vehicle != null);
		uiEmptyPanel.SetActive(Vehicle == null);

		uiTitle.Text = "";

		if (Vehicle != null)
		{
			UpdateName(Vehicle.Name);
			uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;

			Vehicle.OnBalanceSubsidiaryChanged += UpdateSubsidiaryBalance;
			Vehicle.OnLastMonthBalanceChanged += UpdateLastMonthBalance;
			Vehicle.OnStateChanged += UpdateState;
			Vehicle.OnNameChanged += UpdateName;

			uiBalance.text = Vehicle.BalanceSubsidiary.ToString("N0");
			uiMonthlyBalance.text = Vehicle.BalanceLastMonth.ToString("N0");

			UpdateState(Vehicle.GetState);

			GameEvent.OnEventCreate += AddEvent;
			GameEvent.OnEventDestroy += RemoveEvent;

			// Replays events that already exist, so a vehicle broken before the row was built
			// still gets the red highlight.
			foreach (var e in GameEvent.Events)
			{
				AddEvent(e);
			}

			TextDatabase.OnCurrentLanguageChanged += UpdateDepotName;
		}
	}

	protected override void Shutdown()
	{
		if (Vehicle != null)
		{
			Vehicle.OnBalanceSubsidiaryChanged -= UpdateSubsidiaryBalance;
			Vehicle.OnLastMonthBalanceChanged -= UpdateLastMonthBalance;
			Vehicle.OnStateChanged -= UpdateState;
			Vehicle.OnNameChanged -= UpdateName;

			GameEvent.OnEventCreate -= AddEvent;
			GameEvent.OnEventDestroy -= RemoveEvent;

			TextDatabase.OnCurrentLanguageChanged -= UpdateDepotName;
		}
	}

	public void Sell()
	{
		// Only opens the sell message box; nothing is sold here.
		if (Vehicle != null && Vehicle.CanSell)
		{
			HUD.Instance.ShowSellVehicleMessageBox(Vehicle);
		}
	}

	public void OpenWindow()
	{
		if (Vehicle != null)
		{
			HUD.Instance.ShowVehicleWindow(Vehicle);
		}
	}

	public void Locate()
	{
		if (Vehicle != null)
		{
			WorldView.Instance.SetCameraPosition(Vehicle.Position);
		}
	}

	public void RemoveFromSubsidiary()
	{
		if (Vehicle != null)
		{
			World.Instance.SetVehicleSubsiduary(Vehicle, null);
		}
	}

	public void DragVehicle(DragItem.Item item)
	{
	}

	private void UpdateName(string name)
	{
		uiTitle.Text = name;
	}

	private void AddEvent(GameEvent gameEvent)
	{
		// Only broken-vehicle events for this row's vehicle matter; others are ignored.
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

	private void UpdateSubsidiaryBalance(long balance)
	{
		uiBalance.text = balance.ToString("N0");
	}

	private void UpdateLastMonthBalance(long balance)
	{
		uiMonthlyBalance.text = balance.ToString("N0");
	}

	private void UpdateState(BaseVehicle.State state)
	{
		// The name is cleared first, so a vehicle with neither connection nor depot shows an empty
		// name with the icons left as they were.
		uiName.Text = "";

		Connection connection = Vehicle.GetConnection;
		if (connection != null)
		{
			uiConnectionIcon.SetActive(true);
			uiDepotIcon.SetActive(false);
			uiName.Text = GenerateConnectionName(connection);
		}

		// Checked after the connection, so when both exist the depot name and icon win.
		if (Vehicle.GetDepot != null)
		{
			UpdateDepotName();
			uiConnectionIcon.SetActive(false);
			uiDepotIcon.SetActive(true);
		}
	}

	private string GenerateConnectionName(Connection connection)
	{
		// Joins translated station names with " - ", e.g. stations A, B, C give "A - B - C";
		// Stations[0] is read unconditionally, so the connection needs at least one station.
		string name = TextDatabase.Translate(connection.Stations[0].Name);
		for (int i = 1; i < connection.Stations.Count; i++)
		{
			name += " - ";
			name += TextDatabase.Translate(connection.Stations[i].Name);
		}
		return name;
	}

	private void UpdateDepotName()
	{
		// Also runs on language change, so it checks the depot again because the vehicle may have
		// left it.
		if (Vehicle.GetDepot != null)
		{
			uiName.Text = TextDatabase.Translate(Vehicle.GetDepot.Station.Name);
		}
	}

	private void Update()
	{
		if (Vehicle != null)
		{
			// Refreshed every frame rather than by event; the second bar shows the lost share of
			// full HP, one minus CurrentFullHP over MaxFullHP.
			uiHpBar.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
			uiIrreparableHpBar.Value = 1 - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (Vehicle == null) return;
		// Stops at the first view showing this vehicle; other matching views keep their state.
		foreach (VehicleView view in WorldView.Instance.VehicleViews)
		{
			if (view.Vehicle == Vehicle)
			{
				view.Highlight2 = true;
				return;
			}
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (Vehicle == null) return;
		foreach (VehicleView view in WorldView.Instance.VehicleViews)
		{
			if (view.Vehicle == Vehicle)
			{
				view.Highlight2 = false;
				return;
			}
		}
	}
}
