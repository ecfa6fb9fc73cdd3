/*
 * Shows and edits the drivers of one travel type, chosen in the inspector: current and next
 * salary, the number of vehicles of that type, the total next payroll, a mood icon and the strike
 * controls. Start takes the salary range and starting values from game data and the player. It
 * then listens to player salary, vehicle and mood events, and to global game events so that a
 * strike starting or ending toggles the end-strike button. A slider change is sent to the world as
 * the new salary and, after 20 seconds with no further change, logged to analytics with the salary
 * and mood before and after. The object hides itself while the player owns no vehicle of its type.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DriverGroup : MonoBehaviour
{
	[SerializeField]
	private Text uiCurrentSalary;
	[SerializeField]
	private Text uiNewSalary;
	[SerializeField]
	private Text uiDriversNumber;
	[SerializeField]
	private Text uiTotalSalary;
	[SerializeField]
	private Text uiSalary2;
	[SerializeField]
	private Scroll uiSalaryScroll;
	[SerializeField]
	private IconButton uiEndStrike;
	[SerializeField]
	private Image uiMood;
	[SerializeField]
	private Sprite spriteAngry;
	[SerializeField]
	private Sprite spriteNeutral;
	[SerializeField]
	private Sprite spriteHappy;
	[SerializeField]
	private Text uiEndStrikeCost;
	[SerializeField]
	private GameObject uiStrikeImage;
	[SerializeField]
	private GameObject uiEndStrikeHint;
	[SerializeField]
	private GameObject uiEndStrikeDisabledHint;
	[SerializeField]
	private GameObject uiDriversMoodNeutral;
	[SerializeField]
	private GameObject uiDriversMoodUnhappy;
	[SerializeField]
	private GameObject uiDriversMoodStrike;

	[SerializeField]
	private TravelType TravelType;

	/// <summary>
	/// Count of the player's vehicles of this travel type; it multiplies the next salary in the
	/// total.
	/// </summary>
	int vehicleNumber = 0;

	int driverSalaryIndex = 0; // assigned to incrementally increasing values

	int oldDriverSalary; // log salaries after 20 seconds
	int oldDriverMood; // log moods after 20 seconds

	public void Start()
	{
		var player = WorldView.Instance.Player;

		player.OnNextSalaryChanged += UpdateNextSalaries;
		player.OnCurrentSalaryChanged += UpdateCurrentSalaries;
		player.OnVehicleAdded += UpdateDriversNumber;
		player.OnVehicleRemoved += UpdateDriversNumber;

		// The baseline mood and salary for the first analytics entry are read before any change is
		// made.
		oldDriverMood = WorldView.Instance.Player.DriversMood(TravelType);

		switch (TravelType)
		{
			case TravelType.Road:
				// The slider ends are the min and max salary demands from the matching driver data
				// in game data.
				uiSalaryScroll.SetMinMaxValue(GameData.Data.BusDrivers.MinSalaryDemand, GameData.Data.BusDrivers.MaxSalaryDemand);
				oldDriverSalary = WorldView.Instance.Player.BusDrivers.GetCurrentSalary;
				break;
			case TravelType.Rail:
				uiSalaryScroll.SetMinMaxValue(GameData.Data.TrainDrivers.MinSalaryDemand, GameData.Data.TrainDrivers.MaxSalaryDemand);
				oldDriverSalary = WorldView.Instance.Player.TrainDrivers.GetCurrentSalary;
				break;
			case TravelType.Air:
				uiSalaryScroll.SetMinMaxValue(GameData.Data.Pilots.MinSalaryDemand, GameData.Data.Pilots.MaxSalaryDemand);
				oldDriverSalary = WorldView.Instance.Player.Pilots.GetCurrentSalary;
				break;
		}
		// The button starts disabled; the event replay below re-enables it if a strike for this
		// group is already running.
		uiEndStrike.interactable = false;

		UpdateNextSalaries(player.NextSalary(TravelType), TravelType);
		UpdateCurrentSalaries(player.CurrentSalary(TravelType), TravelType);

		UpdateDriversNumber(null);
		UpdateDriversMood();
		UpdateActive();

		// Existing events are replayed through AddEvent before subscribing, so a strike that began
		// before this panel existed is still shown.
		foreach (GameEvent e in GameEvent.Events)
		{
			AddEvent(e);
		}

		GameEvent.OnEventCreate += AddEvent;
		GameEvent.OnEventDestroy += RemoveEvent;
		WorldView.Instance.Player.OnDriversMoodChanged += UpdateDriversMood;
	}

	private void OnDestroy()
	{
		GameEvent.OnEventCreate -= AddEvent;
		GameEvent.OnEventDestroy -= RemoveEvent;
	}

	/// <summary>
	/// Sets the driver group active if there are any vehicles of the corresponding travel type
	/// </summary>
	private void UpdateActive()
	{
		// The search stops at the first matching vehicle; with no vehicles at all the group is
		// hidden.
		bool hasVehicles = false;
		foreach (Vehicle vehicle in WorldView.Instance.Player.Vehicles)
		{
			if (vehicle.TravelType == TravelType)
			{
				hasVehicles = true;
				break;
			}
		}

		gameObject.SetActive(hasVehicles);
	}

	void UpdateNextSalaries(int salary, TravelType travelType)
	{
		// Salary events fire for every travel type and carry it, so each group keeps only its own.
		if (travelType == TravelType)
		{
			uiNewSalary.text = salary.ToString("N0");
			uiSalary2.text = salary.ToString("N0");
			// Setting CurrentValue moves the slider handle without raising OnValueChanged, so this
			// does not send the salary back to the world.
			uiSalaryScroll.CurrentValue = salary;
			UpdateTotalSalary();
		}
	}

	void UpdateCurrentSalaries(int salary, TravelType travelType)
	{
		if (travelType == TravelType)
		{
			uiCurrentSalary.text = salary.ToString("N0");
		}
	}

	/// <summary>
	/// Shared by the vehicle added and removed events and called with null from Start; the argument
	/// is not read, and the count is rebuilt from the player's whole vehicle list.
	/// </summary>
	void UpdateDriversNumber(Vehicle a)
	{
		vehicleNumber = 0;
		foreach (Vehicle vehicle in WorldView.Instance.Player.Vehicles)
		{
			vehicleNumber += vehicle.TravelType == TravelType ? 1 : 0;
		}
		uiDriversNumber.text = vehicleNumber.ToString();
		UpdateTotalSalary();

		UpdateActive();
	}

	void UpdateTotalSalary()
	{
		// Example: 4 vehicles with a next salary of 1,500 show 6,000.
		int val = vehicleNumber * WorldView.Instance.Player.NextSalary(TravelType);
		uiTotalSalary.text = val.ToString("N0");
		UpdateDriversMood();
	}

	public void SetDriversSalary(float salary)
	{
		// Each call bumps driverSalaryIndex and starts a coroutine holding the new value; the int
		// cast below drops any fraction of the slider value.
		StartCoroutine(LogDriversSalaryChange(++driverSalaryIndex, TravelType));
		World.Instance.SetDriversSalaries((int)salary, WorldView.Instance.Player, TravelType);
	}

	public void EndStrike()
	{
		World.Instance.EndStrike(WorldView.Instance.Player, TravelType);
	}

	private void AddEvent(GameEvent e)
	{
		if (e is Drivers.DriverStrike)
		{
			Drivers.DriverStrike drivers = e as Drivers.DriverStrike;

			if (drivers.TravelType == TravelType && drivers.Player == WorldView.Instance.Player)
			{
				uiEndStrike.interactable = true;
				uiEndStrike.uiHint = uiEndStrikeHint;

				uiEndStrikeCost.text = WorldView.Instance.Player.EndStrikeCost(drivers.TravelType).ToString("N0");
				uiStrikeImage.SetActive(true);
				UpdateDriversMood();
			}
		}
	}

	private void RemoveEvent(GameEvent e)
	{
		if (e is Drivers.DriverStrike)
		{
			Drivers.DriverStrike drivers = e as Drivers.DriverStrike;
			if (drivers.TravelType == TravelType && drivers.Player == WorldView.Instance.Player)
			{
				uiEndStrike.interactable = false;
				uiEndStrike.uiHint = uiEndStrikeDisabledHint;
				uiStrikeImage.SetActive(false);
				UpdateDriversMood();
			}
		}
	}

	void UpdateDriversMood()
	{
		// Mood -1, 0 and 1 pick the angry, neutral and happy sprite and mark the unhappy or
		// neutral indicator; happy marks neither.
		bool uiDriversMoodNeutralDummy = false;
		bool uiDriversMoodUnhappyDummy = false;
		switch (WorldView.Instance.Player.DriversMood(TravelType))
		{
			case -1:
				uiMood.sprite = spriteAngry;
				uiDriversMoodUnhappyDummy = true;
				break;
			case 0:
				uiMood.sprite = spriteNeutral;
				uiDriversMoodNeutralDummy = true;
				break;
			case 1:
				uiMood.sprite = spriteHappy;
				break;
		}
		// A running strike, read from the strike image's active state, hides both mood indicators
		// and shows the strike one instead.
		if (uiStrikeImage.active)
		{
			uiDriversMoodNeutral.SetActive(false);
			uiDriversMoodUnhappy.SetActive(false);
			uiDriversMoodStrike.SetActive(true);
		}
		else
		{
			uiDriversMoodNeutral.SetActive(uiDriversMoodNeutralDummy);
			uiDriversMoodUnhappy.SetActive(uiDriversMoodUnhappyDummy);
			uiDriversMoodStrike.SetActive(false);
		}
	}

	/// <summary>
	/// Example: three slider changes within 20 seconds start coroutines with index 1, 2 and 3; when
	/// 1 and 2 wake, driverSalaryIndex is 3, so only the third writes an entry.
	/// </summary>
	private IEnumerator LogDriversSalaryChange(int index, TravelType type)
	{
		const int secs = 20;
		yield return new WaitForSeconds(secs);

		if (index == driverSalaryIndex)
		{
			int newDriverSalary;
			switch (type)
			{
				case TravelType.Road:
					newDriverSalary = WorldView.Instance.Player.BusDrivers.GetCurrentSalary;
					break;
				case TravelType.Rail:
					newDriverSalary = WorldView.Instance.Player.TrainDrivers.GetCurrentSalary;
					break;
				case TravelType.Air:
					newDriverSalary = WorldView.Instance.Player.Pilots.GetCurrentSalary;
					break;
				default:
					newDriverSalary = 0;
					break;
			}

			// After logging, the new salary and mood become the baseline for the next entry.
			Analytics.Drivers(oldDriverSalary, oldDriverMood, newDriverSalary, WorldView.Instance.Player.DriversMood(type), type, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
			oldDriverSalary = newDriverSalary;
			oldDriverMood = WorldView.Instance.Player.DriversMood(type);
		}
	}
}
