/*
 * Drives one slot in a manager panel: either an empty slot for a travel type that shows the
 * manager's cost, or a managed vehicle with its repair and overhaul thresholds, automatic-overhaul
 * toggle and health bars. Each Setup overload sets the state between the base PreInit and PostInit
 * calls, Initialize builds the view from that state, and Shutdown removes its subscriptions.
 * Slider changes go to WorldView as fractions, and Update copies the vehicle's thresholds and
 * health back into the view every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SlotManagerVehicle : InitBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Vehicle Vehicle { get; private set; }
	public TravelType TravelType { get; private set; }

	[SerializeField] private MovingText uiTitle;
	[SerializeField] private GameObject uiVehiclePanel;
	[SerializeField] private GameObject uiEmptyPanel;
	[SerializeField] private Text uiEmptySlotText;
	[SerializeField] private Image uiVehicle;
	[SerializeField] private Scroll uiRepairScrollBar;
	[SerializeField] private Scroll uiOverhaulScrollBar;
	[SerializeField] private Text uiRepairThresholdText;
	[SerializeField] private Text uiOverhaulThresholdText;
	[SerializeField] private Text uiOverhaulText;
	[SerializeField] private Color greenTextColorEnabled = Color.white;
	[SerializeField] private Color greenTextColorDisabled = Color.white;
	[SerializeField] private Color whiteTextColorEnabled = Color.white;
	[SerializeField] private Color whiteTextColorDisabled = Color.white;
	[SerializeField] private Image uiNormalHPbar;
	[SerializeField] private Image uiOverhaulHPbar;
	[SerializeField] private Text uiOverhaulHint;
	[SerializeField] private IconToggle uiOverhaulToggle;
	
	[SerializeField] private GameObject uiOverhaulLockOverlay;

	[SerializeField] private Sprite scrollSpriteEnabled;
	[SerializeField] private Sprite scrollSpriteDisabled;
	/// <summary>
	/// Set once a vehicle slot has been initialized; from then on Update mirrors the vehicle's
	/// thresholds into the sliders.
	/// </summary>
	bool setScrollBars = false;

	public void Setup(TravelType travelType)
	{
		base.PreInit();
		Vehicle = null;
		TravelType = travelType;
		base.PostInit();
	}

	public void Setup(Vehicle vehicle, float repairThreshold, float overhaulThreshold)
	{
		base.PreInit();
		Vehicle = vehicle;
		TravelType = vehicle.TravelType;
		// Sliders work in percent, so a threshold of 0.25 is stored as 25 and turned back into
		// 0.25 when Initialize passes it to the set methods.
		uiRepairScrollBar.CurrentValue = repairThreshold * 100;
		uiOverhaulScrollBar.CurrentValue = overhaulThreshold * 100;
		base.PostInit();
	}

	protected override void Initialize()
	{
		uiVehiclePanel.SetActive(Vehicle != null);
		uiEmptyPanel.SetActive(Vehicle == null);
		uiTitle.Text = "";

		if (Vehicle != null)
		{
			uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;
			uiVehicle.SetNativeSize();
			// Pushes the slider values through to the vehicle and fills in the percent labels.
			SetRepairThreshold(uiRepairScrollBar.CurrentValue);
			SetOVerhaulThreshold(uiOverhaulScrollBar.CurrentValue);
			SetOverhaul(Vehicle.AutomaticOverhaul);
			uiOverhaulToggle.isOn = Vehicle.AutomaticOverhaul;
			UpdateName(Vehicle.Name);
			// Removed again in Shutdown under the same Vehicle check.
			Vehicle.OnNameChanged += UpdateName;
			setScrollBars = true;
		}

		UpdateTexts();
		// The texts include the manager's salary and are translated, so they are rebuilt whenever
		// the language changes.
		TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
	}

	protected override void Shutdown()
	{
		if (Vehicle != null)
		{
			Vehicle.OnNameChanged -= UpdateName;
		}

		TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
	}

	private void UpdateTexts()
	{
		// The {value} placeholder in each translated text takes the salary for this slot's travel
		// type, formatted with thousands separators.
		uiEmptySlotText.text = TextDatabase.Translate("managers_panel.cost").Replace("{value}", GameData.Data.GetManagerData(TravelType).Salary.ToString("N0"));
		uiOverhaulHint.text = TextDatabase.Translate("managers_panel.overhaul_hint").Replace("{value}", GameData.Data.GetManagerData(TravelType).FullRepairSalary.ToString("N0"));
	}

	private void UpdateName(string name)
	{
		uiTitle.Text = name;
	}

	private void UpdateRepairThresholdText(float value)
	{
		uiRepairThresholdText.text = string.Format("{0:N0}%", value);
	}

	private void UpdateOverhaulThresholdText(float value)
	{
		uiOverhaulThresholdText.text = string.Format("{0:N0}%", value);
	}

	public void DragVehicle(DragItem.Item item)
	{
		item.item = Vehicle;
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Vehicle.Position);
	}

	public void Release()
	{
		// Turns off the highlight set by OnPointerEnter before the vehicle is released from the
		// manager.
		foreach (VehicleView vehicleView in WorldView.Instance.VehicleViews)
		{
			if (vehicleView.Vehicle == Vehicle)
			{
				vehicleView.Highlight2 = false;
				break;
			}
		}
		WorldView.Instance.ReleaseVehicleFromManager(Vehicle);
	}

	public void SetOverhaul(bool allow)
	{
		// Turning automatic overhaul off greys out the overhaul slider, makes it non-interactive
		// and shows the lock overlay.
		uiOverhaulScrollBar.GetComponent<Image>().sprite = allow ? scrollSpriteEnabled : scrollSpriteDisabled;
		uiOverhaulThresholdText.color = allow ? whiteTextColorEnabled : whiteTextColorDisabled;
		uiOverhaulText.color = allow ? greenTextColorEnabled : greenTextColorDisabled;
		uiOverhaulScrollBar.Interactable = allow;
		uiOverhaulLockOverlay.SetActive(!allow);

		// The visuals change either way, but only a vehicle slot passes the setting on to
		// WorldView.
		if (Vehicle != null)
		{
			WorldView.Instance.SetVehicleAutomaticOverhaul(Vehicle, allow);
		}
	}

	public void SetRepairThreshold(float value)
	{
		// A slider value of 40 is sent as 0.4.
		WorldView.Instance.SetVehicleRepairThreshold(Vehicle, value * 0.01f);
		UpdateRepairThresholdText(value);
	}

	public void SetOVerhaulThreshold(float value)
	{
		WorldView.Instance.SetVehicleOverhaulThreshold(Vehicle, value * 0.01f);
		UpdateOverhaulThresholdText(value);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		foreach (VehicleView vehicleView in WorldView.Instance.VehicleViews)
		{
			// Only the first view showing this vehicle is highlighted.
			if (vehicleView.Vehicle == Vehicle)
			{
				vehicleView.Highlight2 = true;
				break;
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
				break;
			}
		}
	}

	private void Update()
	{
		if (setScrollBars && Vehicle != null)
		{
			// Runs every frame, so threshold changes made elsewhere show in the sliders.
			uiRepairScrollBar.CurrentValue = Vehicle.RepairThreshold * 100;
			uiOverhaulScrollBar.CurrentValue = Vehicle.OverhaulThreshold * 100;
		}

		if (Vehicle != null)
		{
			uiNormalHPbar.fillAmount = Vehicle.CurrentHP/Vehicle.MaxFullHP;
			// Shows the lost share of full HP: CurrentFullHP 60 of MaxFullHP 100 fills it to 0.4.
			uiOverhaulHPbar.fillAmount = 1 - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;
		}
	}
}
