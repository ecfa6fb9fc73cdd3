/*
 * Shows one vehicle as a screen-space marker over the world view and keeps it in step with the
 * vehicle's events. Init stores the Vehicle, and Initialize then sets up the sprites, capacity
 * bars and upgrade views and subscribes to the vehicle, game-event and selection events. Shutdown
 * removes those subscriptions. An external caller drives Tick each frame, which moves the marker
 * to the vehicle's projected screen position, updates HP bars and blinking, and sends delayed
 * price-change analytics. SetFullView, SetVisualIcon and UpdateSmile share the complex/simple view
 * state, so the status icon and smile are shown only while the complex view is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System;

public class VehicleView : InitBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{


	public Vehicle Vehicle { get; private set; }

	[SerializeField]
	private WayRenderer alternativeRouteRendererPrototype = null;
	[SerializeField]
	private ItemUpgradeView itemUpgradeViewPrototype = null;
	[SerializeField]
	private Image uiPanel = null;
	[SerializeField]
	private Image uiIcon = null;

	[SerializeField]
	private Text uiCapacityPoorText = null;
	[SerializeField]
	private Text uiCapacityRichText = null;
	[SerializeField]
	private Text uiCapacityCargoText = null;
	[SerializeField]
	private RectTransform uiCapacityPanel = null;
	[SerializeField]
	private RectTransform uiCapacityLeftBackground = null;
	[SerializeField]
	private RectTransform uiCapacityRightBackground = null;
	[SerializeField]
	private Image uiCapacityLeft = null;
	[SerializeField]
	private Image uiCapacityRight = null;
	[SerializeField]
	private HpBar uiHP = null;
	[SerializeField]
	private HpBar uiIrreparableHP = null;
	[SerializeField]
	private Sprite highlightedPanel = null;

	[SerializeField]
	private Sprite normalPanel = null;

	[SerializeField]
	private Sprite eventBackgroundRegular = null;

	[SerializeField]
	private Sprite eventBackgroundMalfunction = null;


	[SerializeField]
	private Sprite eventBackgroundCritical = null;

	[SerializeField]
	private Sprite stateIconWaiting = null;

	[SerializeField]
	private Sprite stateIconAlternativeRoute = null;

	[SerializeField]
	private Sprite stateIconTransitionToDepot = null;

	[SerializeField]
	private Sprite stateIconTransitionOnConnection = null;

	[SerializeField]
	private Sprite stateIconStrike = null;

	[SerializeField]
	private Sprite stateIconBroken = null;

	[SerializeField]
	private Sprite stateIconTowed = null;

	[SerializeField]
	private Sprite stateIconCrashed = null;

	[SerializeField]
	private Sprite stateIconWaitingForPeople = null;

	[SerializeField]
	private Image uiEventBackground = null;

	[SerializeField]
	private Image uiEventIcon = null;

	[SerializeField]
	private GameObject uiDamagedHint = null;

	[SerializeField]
	private GameObject uiCrashedHint = null;

	[SerializeField]
	private GameObject uiTutorialFrame = null;

	[SerializeField]
	private GameObject uiHighlight2 = null;

	[SerializeField]
	private GameObject uiComplexView = null;

	[SerializeField]
	private GameObject uiSimpleView = null;

	[SerializeField]
	private Transform uiUpgradePanel = null;

	[SerializeField]
	private Image uiManager = null;

	[SerializeField]
	private Image uiSubsidiary = null;

	[SerializeField]
	private GameObject uiTutorialArrow = null;

	[SerializeField]
	private Text uiStatusHintText = null;

	[SerializeField]
	private Text uiSmileHintText = null;

	[SerializeField]
	private GameObject uiTextCapacityPanel = null;

	[SerializeField]
	private AudioSource soundClickVehicle = null;
	[SerializeField]
	private AudioSource soundClickTrain = null;
	[SerializeField]
	private AudioSource soundClickPlane = null;

	[SerializeField]
	private AudioSource soundBrokenVehicle = null;
	[SerializeField]
	private AudioSource soundBrokenTrain = null;

	[SerializeField]
	private AudioSource soundCrashedVehicle = null;
	[SerializeField]
	private AudioSource soundCrashedTrain = null;
	[SerializeField]
	private AudioSource soundCrashedPlane = null;

	[SerializeField]
	private Image uiSmile = null;

	[SerializeField]
	private Sprite smileAngry = null;

	[SerializeField]
	private Sprite smileNoDemand = null;

	[SerializeField]
	private RectTransform vehicleRectTransform = null;

	[SerializeField]
	private Sprite simpleBus = null;

	[SerializeField]
	private Sprite simpleTruck = null;

	[SerializeField]
	private Sprite simpleTrain = null;
	[SerializeField]
	private Sprite simpleCargoTrain = null;

	[SerializeField]
	private Sprite simplePlane = null;
	[SerializeField]
	private Sprite simpleCargoPlane = null;


	/// <summary>
	/// Last ticket prices sent to analytics; Tick sends the old and new values as a pair and then
	/// moves the new one here.
	/// </summary>
	private float oldPrice2           = 0;
	private float oldPrice1           = 0;
	/// <summary>
	/// Simple-view alert blinking has two independent sources: simpleBlinking1 is set by
	/// SetVisualIcon for Broken and Crashed, and simpleBlinking2 is set by UpdateSmile for an
	/// unhappy or no-demand smile. simpleRed records which colour the simple view currently shows,
	/// so Tick writes the colour only when the blink phase flips.
	/// </summary>
	private bool simpleBlinking1      = false;
	private bool simpleBlinking2      = false;
	private bool simpleRed            = false;
   
	private WayRenderer alternativeRouteRenderer = null;

	private bool isBlinking = false;

	/// <summary>
	/// Bar colours as set on the prefab, captured in Init before UpdateCapacityBars can overwrite
	/// uiCapacityLeft.color with either one.
	/// </summary>
	private Color leftColor;
	private Color rightColor;

	private bool highlight = false;

	/// <summary>
	/// Last requested full-view flag, kept so selection and subsidiary changes can re-run
	/// SetFullView with the same request.
	/// </summary>
	private bool FullView = false;

	private ConnectionView highlightedConnection = null;

	/// <summary>
	/// Mirrors Vehicle.IsVisible; Tick skips positioning and blinking while false.
	/// </summary>
	private bool active = true;


	public void Init(Vehicle vehicle, bool fullView)
	{
		// The colours are read before anything else, because initialization recolours
		// uiCapacityLeft and the prefab values would otherwise be lost.
		leftColor = uiCapacityLeft.color;
		rightColor = uiCapacityRight.color;
		PreInit();
		// Vehicle is assigned between PreInit and PostInit, and Initialize dereferences it
		// throughout.
		this.Vehicle = vehicle;
		PostInit();
		SetFullView(fullView);
	}

    
	override protected void Initialize()
	{
		uiIcon.sprite = Vehicle.VehicleType.SmallSprite;
		uiIcon.SetNativeSize();

		uiPanel.sprite = normalPanel;


		// The marker starts hidden for invisible vehicles, but its subscriptions are still made
		// below so it can reappear through VisibilityChanged.
		active = Vehicle.IsVisible;
		gameObject.SetActive(active);
		Vehicle.OnVisibilityChanged += VisibilityChanged;
        
		Vehicle.OnPassengersChange += UpdateCapacity;
		Vehicle.OnUpgradedChanged += UpdateCapacityBars;

		// The simple view is tinted with the colour for the owner's index in
		// World.Instance.Players.
		uiSimpleView.GetComponent<Image>().color = PlayerColors.GetColor(Array.IndexOf(World.Instance.Players, Vehicle.Player));

		// The numeric capacity panel is shown only on Normal difficulty or easier.
		uiTextCapacityPanel.SetActive(World.Instance.GameSettings.difficulty <= GameSettings.Difficulty.Normal);

		// Sizes the bars for the current capacities; the arguments are ignored and only match the
		// OnUpgradedChanged signature.
		UpdateCapacityBars(0, false);

		Vehicle.OnEventShow += ShowEvent;
		Vehicle.OnEventHide += HideEvent;
		Vehicle.OnAlternativeRouteChanged += UpdateAlternativeRoute;
		Vehicle.OnMoneyEarned += MoneyEarned;
		Vehicle.OnVehicleSentToRepair += VehicleSentToRepair;
		Vehicle.OnVisualStateChanged += SetVisualIcon;


		Vehicle.OnUpgradedChanged += UpdateUpgrade;

		Vehicle.OnSubsidiaryChanged += UpdateSubsidiary;


		// Applies the current manager state once, since OnManagerChanged only reports later
		// changes.
		VehicleManagerChanged(Vehicle.Manager);

		Vehicle.OnStateChanged += StateChanged;
		Vehicle.OnManagerChanged += VehicleManagerChanged;

		Vehicle.OnPricePerKm2Changed += Price2Changed;
		Vehicle.OnPricePerKm1Changed += Price1Changed;
		// Seeds the analytics baseline so the first reported change compares against the price at
		// creation.
		oldPrice2 = Vehicle.PricePerKm2;
		oldPrice1 = Vehicle.PricePerKm1;

		UpdateSubsidiary(Vehicle.Subsidiary);

		// Passenger and cargo counters share Capacity2, so the cargo flag picks which of the two
		// is shown, and the rich counter depends only on Capacity1.
		uiCapacityPoorText.transform.parent.gameObject.SetActive(!Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0);
		uiCapacityRichText.transform.parent.gameObject.SetActive(Vehicle.Capacity1 > 0);
		uiCapacityCargoText.transform.parent.gameObject.SetActive(Vehicle.VehicleType.Cargo && Vehicle.Capacity2 > 0);
        
		GameEvent.OnEventCreate += ShowStrikeEvent;
		GameEvent.OnEventDestroy += HideStrikeEvent;

		SetVisualIcon(Vehicle.CurrentVisualState);

		UpdateAlternativeRoute(Vehicle.AlternativeRoutePosition, Vehicle.IsStopped);

		// The upgrade panel is shown only if at least one upgrade is active now; UpdateUpgrade
		// shows it later when one becomes active.
		uiUpgradePanel.gameObject.SetActive(false);
		for (int i = 0; i < Vehicle.UpgradeCount; ++i)
		{
			if(Vehicle.IsUpgradeActive(i))
			{
				uiUpgradePanel.gameObject.SetActive(true);
				break;
			}
		}
		// One upgrade view is created for each upgrade slot, active or not, and each is bound to
		// its index.
		for (int i = 0, iE = Vehicle.UpgradeCount; i < iE; ++i)
		{
			var itemUpgradeView = Instantiate(itemUpgradeViewPrototype, uiUpgradePanel);
			itemUpgradeView.Setup(Vehicle, i);
		}

		UpdateSmile();

		// Picks the simple-view sprite by travel type and cargo flag; any other travel type keeps
		// the prefab sprite.
		switch (Vehicle.TravelType)
		{
			case TravelType.Road:
				uiSimpleView.GetComponent<Image>().sprite = Vehicle.VehicleType.Cargo ? simpleTruck : simpleBus;
				break;

			case TravelType.Rail:
				uiSimpleView.GetComponent<Image>().sprite = Vehicle.VehicleType.Cargo ? simpleCargoTrain : simpleTrain;
				break;

			case TravelType.Air:
				uiSimpleView.GetComponent<Image>().sprite = Vehicle.VehicleType.Cargo ? simpleCargoPlane : simplePlane;
				break;
		}

		WorldView.Instance.OnSelectionChanged += UpdateSelection;
   
    }

    /// <summary>
    /// Removes every subscription made in Initialize, including both OnUpgradedChanged handlers.
    /// Any new subscription must be removed here too, or the vehicle and static GameEvent delegates
    /// will keep calling into this view after it is destroyed.
    /// </summary>
    protected override void Shutdown() {
        GameEvent.OnEventCreate -= ShowStrikeEvent;
        GameEvent.OnEventDestroy -= HideStrikeEvent;

        Vehicle.OnUpgradedChanged -=  UpdateCapacityBars;
        Vehicle.OnManagerChanged -= VehicleManagerChanged;

		Vehicle.OnPricePerKm2Changed -= Price2Changed;
		Vehicle.OnPricePerKm1Changed -= Price1Changed;
		Vehicle.OnUpgradedChanged -= UpdateUpgrade;
		Vehicle.OnSubsidiaryChanged -= UpdateSubsidiary;

		Vehicle.OnVisibilityChanged -= VisibilityChanged;
		Vehicle.OnPassengersChange -= UpdateCapacity;
		Vehicle.OnEventShow -= ShowEvent;
		Vehicle.OnEventHide -= HideEvent;
		Vehicle.OnAlternativeRouteChanged -= UpdateAlternativeRoute;
		Vehicle.OnMoneyEarned -= MoneyEarned;
		Vehicle.OnVehicleSentToRepair -= VehicleSentToRepair;
		Vehicle.OnVisualStateChanged -= SetVisualIcon;
		Vehicle.OnStateChanged -= StateChanged;

		WorldView.Instance.OnSelectionChanged -= UpdateSelection;
	}

	private void VisibilityChanged(bool b)
	{
		active = b;
		gameObject.SetActive(b);
	}

	private void VehicleSentToRepair()
	{
		Tutorial.Instance?.VehicleSentToRepair();
	}

	/// <summary>
	/// Redraws the status icon when the object is re-enabled, because its visibility depends on the
	/// complex view's active state at that moment.
	/// </summary>
	private void OnEnable()
	{
		if (Vehicle != null)
		{
			SetVisualIcon(Vehicle.CurrentVisualState);
		}
	}

	/// <summary>
	/// Re-runs SetFullView because a vehicle's subsidiary affects whether the complex view may be
	/// shown.
	/// </summary>
	private void UpdateSubsidiary(Subsidiary subsidiary)
	{
		SetFullView(FullView);
		uiSubsidiary.gameObject.SetActive(subsidiary != null);
	}

	/// <summary>
	/// Splits the bar between the two capacity classes in proportion to capacity. Example:
	/// Capacity1 20, Capacity2 60 and a 202-wide panel give totalWidth 200 and ratio 0.25, so the
	/// left background ends at 50 and the right one starts at 52, leaving a 2-unit gap. With only
	/// one class, the left bar alone is used, coloured for the class it shows.
	/// </summary>
	private void UpdateCapacityBars(int upgradeIndex, bool active)
	{
		if(Vehicle.Capacity1 > 0 && Vehicle.Capacity2 > 0)
		{
			float aRatio = (float)Vehicle.Capacity1 / (Vehicle.Capacity1 + Vehicle.Capacity2);
			float totalWidth = uiCapacityPanel.rect.width - 2;
			uiCapacityLeftBackground.offsetMax = new Vector2(totalWidth * aRatio, 4);
			uiCapacityRightBackground.offsetMin = new Vector2(totalWidth * aRatio + 2, 0);
			uiCapacityRightBackground.gameObject.SetActive(true);
			uiCapacityLeft.color = leftColor;
		}
		else if(Vehicle.Capacity1 > 0)
		{
			uiCapacityRightBackground.gameObject.SetActive(false);
			uiCapacityLeft.color = leftColor;
		}
		else
		{
			uiCapacityRightBackground.gameObject.SetActive(false);
			uiCapacityLeft.color = rightColor;
		}

		UpdateCapacity();
	}

	/// <summary>
	/// Drives simpleBlinking2 and the smile badge from the vehicle's smile state. The badge is
	/// shown only while the complex view is active, and states outside the three handled leave
	/// everything unchanged.
	/// </summary>
	private void UpdateSmile()
	{
		switch (Vehicle.GetSmileState)
		{
			default:
				break;

			case Vehicle.SmileState.Happy:
				simpleBlinking2 = false;
				uiSmile.gameObject.SetActive(false);
				break;

			case Vehicle.SmileState.Angry:
				simpleBlinking2 = true;
				uiSmile.gameObject.SetActive(uiComplexView.activeSelf);
				uiSmile.sprite = smileAngry;
				uiSmileHintText.text = TextDatabase.Translate("vehicle.smile.unhappy");
				break;

			case Vehicle.SmileState.NoDemand:
				simpleBlinking2 = true;
				uiSmile.gameObject.SetActive(uiComplexView.activeSelf);
				uiSmile.sprite = smileNoDemand;
				uiSmileHintText.text = TextDatabase.Translate("vehicle.smile.no_demand");
				break;
		}
	}

	/// <summary>
	/// The selected object takes part in the complex-view rule, so any selection change
	/// re-evaluates it.
	/// </summary>
	private void UpdateSelection(MonoBehaviour a){
		SetFullView(FullView);
	}

	/// <summary>
	/// Only vehicles without a subsidiary can be picked up. The item is filled in whether or not a
	/// drag is under way, and the tutorial is told only for an actual drag.
	/// </summary>
	public void DragVehicle(DragItem.Item item)
	{
		if (Vehicle.Subsidiary == null)
		{
			item.item = Vehicle;
			if (item.drag)
			{
				Tutorial.Instance?.VehicleGrabbed();
			}
		}
	}

	public void Reroute()
	{
		World.Instance.RerouteVehicle(Vehicle);
	}

	public void Wait()
	{
	}

	/// <summary>
	/// Both counters for the second class read Passenger2Count, and only one of them is visible.
	/// Fill amounts follow the same three cases as UpdateCapacityBars, so a single-class vehicle
	/// fills the left bar with whichever class it has.
	/// </summary>
	private void UpdateCapacity()
	{
		uiCapacityPoorText.text = Vehicle.Passenger2Count.ToString();
		uiCapacityCargoText.text = uiCapacityPoorText.text;
		uiCapacityRichText.text = Vehicle.Passenger1Count.ToString();

		if(Vehicle.Capacity1 > 0 && Vehicle.Capacity2 > 0)
		{
			// Example: 15 of 20 first-class seats filled gives a fill of 0.75.
			uiCapacityLeft.fillAmount = (float)Vehicle.Passenger1Count / Vehicle.Capacity1;
			uiCapacityRight.fillAmount = (float)Vehicle.Passenger2Count / Vehicle.Capacity2;
		}
		else if(Vehicle.Capacity1 > 0)
		{
			uiCapacityLeft.fillAmount = (float)Vehicle.Passenger1Count / Vehicle.Capacity1;
		}
		else
		{
			uiCapacityLeft.fillAmount = (float)Vehicle.Passenger2Count / Vehicle.Capacity2;
		}

		UpdateSmile();
	}

	/// <summary>
	/// Plays the breakdown or crash sound for the vehicle inside the event. Broken air vehicles
	/// fall into the default case and play nothing.
	/// </summary>
	private void ShowEvent(GameEvent gameEvent)
	{
		if (gameEvent is Vehicle.BrokenVehicleEvent)
		{
			switch ((gameEvent as Vehicle.BrokenVehicleEvent).Vehicle.TravelType)
			{
				default:
				case TravelType.Air:
					break;

				case TravelType.Road:
					soundBrokenVehicle.Play();
					break;

				case TravelType.Rail:
					soundBrokenTrain.Play();
					break;
			}
		}
		else if (gameEvent is Vehicle.CrashVehicleEvent)
		{
			switch ((gameEvent as Vehicle.CrashVehicleEvent).Vehicle.TravelType)
			{
				default:
					break;

				case TravelType.Road:
					soundCrashedVehicle.Play();
					break;

				case TravelType.Rail:
					soundCrashedTrain.Play();
					break;

				case TravelType.Air:
					soundCrashedPlane.Play();
					break;
			}
		}
	}


	private void HideEvent(GameEvent gameEvent)
	{
	}

	/// <summary>
	/// Redraws the icon only for a strike that matches this vehicle's travel type and the viewing
	/// player, since IsStrike reads that player's drivers.
	/// </summary>
	private void ShowStrikeEvent(GameEvent gameEvent)
	{
		if (gameEvent is Drivers.DriverStrike)
		{
			Drivers.DriverStrike strikeEvent = gameEvent as Drivers.DriverStrike;
			if (strikeEvent.TravelType == Vehicle.TravelType)
			{
				if(strikeEvent.Player == WorldView.Instance.Player)
				{
					SetVisualIcon(Vehicle.CurrentVisualState);
				}
			}
		}
	}

	/// <summary>
	/// Unlike strike creation, the redraw is deferred to the end of the frame, so IsStrike is read
	/// again after the rest of the frame's work has run. Coroutines cannot start on an inactive
	/// object, so the redraw is skipped while the view is disabled.
	/// </summary>
	private void HideStrikeEvent(GameEvent gameEvent)
	{
		if (gameEvent is Drivers.DriverStrike)
		{
			Drivers.DriverStrike strikeEvent = gameEvent as Drivers.DriverStrike;
			if (strikeEvent.TravelType == Vehicle.TravelType)
			{
				if(strikeEvent.Player == WorldView.Instance.Player)
				{
					if(isActiveAndEnabled)
					{
						StartCoroutine(UpdateVisualIconLater());
					}
				}
			}
		}
	}

	private IEnumerator UpdateVisualIconLater()
	{
		yield return new WaitForEndOfFrame();
		SetVisualIcon(Vehicle.CurrentVisualState);
	}

	/// <summary>
	/// Each call replaces the previous route renderer. A new renderer is parented to the world view
	/// and shown only while this marker is highlighted, and the panel blinks when the vehicle is
	/// stopped. A null position clears the reference and stops blinking.
	/// </summary>
	private void UpdateAlternativeRoute(Route.Position position, bool stopped)
	{
		if (alternativeRouteRenderer != null)
		{
			Destroy(alternativeRouteRenderer.gameObject);
		}
		if (position != null)
		{
			alternativeRouteRenderer = Instantiate(alternativeRouteRendererPrototype, WorldView.Instance.transform);
			alternativeRouteRenderer.Setup(position.Positions);
			alternativeRouteRenderer.gameObject.SetActive(highlight);
			isBlinking = stopped;

			Tutorial.Instance?.RoadClosed();
		}
		else
		{
			alternativeRouteRenderer = null;
			isBlinking = false;
		}
	}

	public void StopBlinking(){
		isBlinking = false;
	}

	/// <summary>
	/// Updates the repair and crash hints from the new state. The damaged hint appears only for a
	/// broken vehicle whose path is invalid.
	/// </summary>
	private void StateChanged(BaseVehicle.State state)
	{

		uiDamagedHint.SetActive(state is Vehicle.BrokenState && !(state as Vehicle.BrokenState).PathValid);
		uiCrashedHint.SetActive(state is Vehicle.CrashedState);
		if (state is Vehicle.BrokenState)
		{
			Tutorial.Instance?.VehicleBroke();
		}
		else if (state is Vehicle.CrashedState)
		{
			// The crash cost replaces {value} in the translated text, formatted with thousands
			// separators by N0.
			uiCrashedHint.GetComponentInChildren<Text>().text = TextDatabase.Translate("vehicle.crashed").Replace("{value}", (state as Vehicle.CrashedState).Money.ToString("N0"));
			Tutorial.Instance?.VehicleCrashed();
		}

		// While highlighted, the connection highlight moves from the previously marked connection
		// to the vehicle's current one, which may be null.
		if (highlight)
		{
			if (highlightedConnection != null)
			{
				highlightedConnection.VehicleHighlight = false;
			}
			Connection connection = Vehicle.GetConnection;
			highlightedConnection = (connection == null) ? null : WorldView.Instance.ConnectionView(connection);
			if (highlightedConnection != null)
			{
				highlightedConnection.VehicleHighlight = true;
			}
		}
	}

	private void VehicleManagerChanged(Manager manager)
	{
		if (manager != null)
		{
			uiManager.gameObject.SetActive(true);
		}
		else
		{
			uiManager.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Highlighting swaps the panel sprite, shows the alternative route if there is one, and marks
	/// the vehicle's current connection view. Unhighlighting clears that mark and forgets the
	/// connection.
	/// </summary>
	internal bool Highlight
	{
		get
		{
			return highlight;
		}
		set
		{
			highlight = value;
			if (alternativeRouteRenderer != null)
			{
				alternativeRouteRenderer.gameObject.SetActive(value);
			}

			uiPanel.sprite = value ? highlightedPanel : normalPanel;

			if (value)
			{
				Connection connection = Vehicle.GetConnection;
				highlightedConnection = (connection == null) ? null : WorldView.Instance.ConnectionView(connection);
				if (highlightedConnection != null)
				{
					highlightedConnection.VehicleHighlight = true;
				}
			}
			else
			{
				if (highlightedConnection != null)
				{
					highlightedConnection.VehicleHighlight = false;
				}
				highlightedConnection = null;
			}
		}
	}

	private bool highlight2 = false;
	internal bool Highlight2
	{
		get
		{
			return highlight2;
		}
		set
		{
			highlight2 = value;
			uiHighlight2.SetActive(value);
		}
	}

	/// <summary>
	/// Runs once per frame from outside. Position, HP, blinking and visibility are updated only
	/// while the vehicle is visible, but pending price analytics are checked every call.
	/// </summary>
	internal void Tick()
	{
		if (active)
		{
			// The marker's transform sits in screen space, so the vehicle's world position is
			// projected through the main camera.
			transform.position = WorldView.Instance.MainCamera.WorldToScreenPoint(Vehicle.Position);
			// Both bars are scaled by MaxFullHP: the first shows current HP, and the second shows
			// the share lost beyond repair. Example: MaxFullHP 100 and CurrentFullHP 80 give an
			// irreparable value of 0.2.
			uiHP.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
			uiIrreparableHP.Value = 1f - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;

			if(isBlinking)
			{
				// The fractional part of Time.time picks the phase, giving a one-second cycle: at
				// 3.7 s the fraction 0.7 shows the highlighted sprite, and at 4.2 s it shows the
				// normal one.
				bool blink = (Time.time % 1) > 0.5f;
				uiPanel.sprite = blink ? highlightedPanel : normalPanel;
			}
            
            
			// Markers whose rectangle lies fully off screen are deactivated here and reactivated
			// on a later tick once they come back.
			gameObject.SetActive(VisibilityTest());

			if(simpleBlinking1 || simpleBlinking2)
			{
				bool blink = (Time.time % 1) > 0.5f;
				if(blink != simpleRed)
				{
					simpleRed = blink;
					if(blink)
					{
						uiSimpleView.GetComponent<Image>().color = new Color(1, 0.00784314f, 0);
					}
					else
					{
						uiSimpleView.GetComponent<Image>().color = PlayerColors.GetColor(Array.IndexOf(World.Instance.Players, Vehicle.Player));
					}
				}
			}
			else if(simpleRed)
			{
				uiSimpleView.GetComponent<Image>().color = PlayerColors.GetColor(Array.IndexOf(World.Instance.Players, Vehicle.Player));
			}
		}

		// Price changes are sent to analytics only after 30 seconds without a further change.
		// Example: changes at 100 s and 110 s leave price2ChangeTime at 110, so one event is sent
		// at 140 s or later with the baseline from before both changes.
		if (price2ChangeTime >= 0 && price2ChangeTime + 30f <= Time.time)
		{
			price2ChangeTime = -1f;
			float newValue = Vehicle.PricePerKm2;
			Analytics.TicketPriceChanged(Vehicle.VehicleType.Cargo ? Analytics.PriceType.Cargo : Analytics.PriceType.Poor, oldPrice2, newValue, Vehicle.VehicleType, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
			oldPrice2 = newValue;
		}
		if(price1ChangeTime >= 0 && price1ChangeTime + 30f <= Time.time)
		{
			price1ChangeTime = -1f;
			float newValue = Vehicle.PricePerKm1;
			Analytics.TicketPriceChanged(Analytics.PriceType.Rich, oldPrice1, newValue, Vehicle.VehicleType, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
			oldPrice1 = newValue;
		}
	}
    
	/// <summary>
	/// GetWorldCorners returns bottom-left first and top-right third. The marker counts as off
	/// screen when its top-right corner is left of or below the screen, or its bottom-left corner
	/// is right of or above it.
	/// </summary>
	private bool VisibilityTest()
	{
		Vector3[] corners = new Vector3[4];
		vehicleRectTransform.GetWorldCorners(corners);
		if (corners[2].x < 0) return false;
		if (corners[2].y < 0) return false;
		if (corners[0].x > Screen.width) return false;
		if (corners[0].y > Screen.height) return false;
		return true;
	}

	/// <summary>
	/// The complex view is shown when full view is requested and the vehicle has no subsidiary or
	/// belongs to the selected one, or whenever this marker is the selected object. The icon and
	/// smile are redrawn afterwards because their visibility follows uiComplexView.
	/// </summary>
	public void SetFullView(bool fullView)
	{
		FullView = fullView;
		Subsidiary selectedSubsidiary = WorldView.Instance.SelectedSubsidiary;
		bool complexView = (fullView && (Vehicle.Subsidiary == null || Vehicle.Subsidiary == selectedSubsidiary)) || WorldView.Instance.SelectedObject == this;
		uiComplexView.SetActive(complexView);
		uiSimpleView.SetActive(!complexView);
		SetVisualIcon(Vehicle.CurrentVisualState);

		UpdateSmile();
	}

	public void UpdateSubsidiaryFullView()
	{
		SetFullView(FullView);
	}

	public void SetTutorialFrameVisible(bool v)
	{
		uiTutorialFrame.SetActive(v);
	}

	/// <summary>
	/// A second click in quick succession opens the vehicle window; the first click of that pair
	/// has already selected the vehicle and played its sound.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if(eventData.clickCount == 2)
		{
			HUD.Instance.ShowVehicleWindow(Vehicle);
		}
		else
		{
			WorldView.Instance.SelectVehicle(this, false);

			switch (Vehicle.TravelType)
			{
				default:
					break;

				case TravelType.Road:
					soundClickVehicle.Play();
					break;

				case TravelType.Rail:
					soundClickTrain.Play();
					break;

				case TravelType.Air:
					soundClickPlane.Play();
					break;
			}
		}
	}

	private void MoneyEarned(int money){
		Tutorial.Instance?.FirstMoneyEarned();
	}

	public void SetTutorialArrowVisible(bool b)
	{
		uiTutorialArrow.SetActive(b);
	}

	/// <summary>
	/// The strike check reads the owning player's crew for the travel type, and any other travel
	/// type falls back to the bus drivers.
	/// </summary>
	private bool IsStrike()
	{
		switch (Vehicle.TravelType)
		{
			default:
			case TravelType.Road:
				return Vehicle.Player.BusDrivers.IsStrike;

			case TravelType.Rail:
				return Vehicle.Player.TrainDrivers.IsStrike;

			case TravelType.Air:
				return Vehicle.Player.Pilots.IsStrike;
		}
	}

	/// <summary>
	/// simpleBlinking1 is cleared first and set again only for Broken and Crashed. An active strike
	/// overrides the icon for the regular states, but not for Broken, Towed or Crashed. The event
	/// background is shown only while the complex view is active, and unhandled states keep the
	/// previous icon.
	/// </summary>
	private void SetVisualIcon(Vehicle.VisualState visualState)
	{
		void Strike()
		{
			uiEventIcon.sprite = stateIconStrike;
			uiEventBackground.sprite = eventBackgroundCritical;
			uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
			uiStatusHintText.text = TextDatabase.Translate("vehicle.status.strike");
		}

		simpleBlinking1 = false;

		switch (visualState)
		{
			default:
				break;

			case Vehicle.VisualState.None:
				if(IsStrike())
				{
					Strike();
				}
				else
				{
					uiEventBackground.gameObject.SetActive(false);
				}
				break;

			case Vehicle.VisualState.Waiting:
                if(IsStrike())
                {
					Strike();
				}
				else
				{
					uiEventIcon.sprite = stateIconWaiting;
					uiEventBackground.sprite = eventBackgroundRegular;
					uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
					uiStatusHintText.text = TextDatabase.Translate("vehicle.status.waiting");
				}
				break;

            case Vehicle.VisualState.AlternativeRoute:
				if(IsStrike())
				{
					Strike();
				}
				else
				{
					uiEventIcon.sprite = stateIconAlternativeRoute;
					uiEventBackground.sprite = eventBackgroundRegular;
					uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
					uiStatusHintText.text = TextDatabase.Translate("vehicle.status.alternative_route");
				}
				break;

            case Vehicle.VisualState.WaitingForPeople:
				if(IsStrike())
				{
					Strike();
				}
				else
				{
					uiEventIcon.sprite = stateIconWaitingForPeople;
					uiEventBackground.sprite = eventBackgroundRegular;
					uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
					uiStatusHintText.text = TextDatabase.Translate("vehicle.status.waiting_for_people");
				}
				break;

            case Vehicle.VisualState.TransitionToDepot:
				if(IsStrike())
				{
					Strike();
				}
				else
				{
					uiEventIcon.sprite = stateIconTransitionToDepot;
					uiEventBackground.sprite = eventBackgroundRegular;
					uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
					uiStatusHintText.text = TextDatabase.Translate("vehicle.status.transition_to_depot");
				}
				break;

            case Vehicle.VisualState.TransitionOnConnection:
				if(IsStrike())
				{
					Strike();
				}
				else
				{
					uiEventIcon.sprite = stateIconTransitionOnConnection;
					uiEventBackground.sprite = eventBackgroundRegular;
					uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
					uiStatusHintText.text = TextDatabase.Translate("vehicle.status.transition_on_connection");
				}
				break;

			case Vehicle.VisualState.Broken:
				simpleBlinking1 = true;
				uiEventIcon.sprite = stateIconBroken;
				uiEventBackground.sprite = eventBackgroundMalfunction;
				uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
				uiStatusHintText.text = TextDatabase.Translate("vehicle.status.broken");
				break;

			case Vehicle.VisualState.Towed:
				uiEventIcon.sprite = stateIconTowed;
				uiEventBackground.sprite = eventBackgroundMalfunction;
				uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
				uiStatusHintText.text = TextDatabase.Translate("vehicle.status.towed");
				break;

			case Vehicle.VisualState.Crashed:
				simpleBlinking1 = true;
				uiEventIcon.sprite = stateIconCrashed;
				uiEventBackground.sprite = eventBackgroundCritical;
				uiEventBackground.gameObject.SetActive(uiComplexView.activeSelf);
				uiStatusHintText.text = TextDatabase.Translate("vehicle.status.crashed");
				break;
		}
	}

	/// <summary>
	/// Time of the last price change still waiting to be reported; -1 means nothing is pending.
	/// </summary>
	private float price2ChangeTime = -1f;
	private float price1ChangeTime = -1f;

	void Price1Changed(float price)
	{
		price1ChangeTime = Time.time;
	}

	void Price2Changed(float price)
	{
		price2ChangeTime = Time.time;
	}

	/// <summary>
	/// Only activation matters here: the panel is shown on the first active upgrade and is not
	/// hidden again from this handler.
	/// </summary>
	void UpdateUpgrade(int upgradeIndex, bool active)
	{
		if (active)
		{
			uiUpgradePanel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// A transparent marker is almost invisible and stops blocking raycasts, so clicks pass through
	/// to whatever lies beneath it.
	/// </summary>
	public void SetTransparent(bool transparent)
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = transparent ? 0.1f : 1f;
		canvasGroup.interactable = !transparent;
		canvasGroup.blocksRaycasts = !transparent;
	}

	/// <summary>
	/// Hovering highlights this vehicle in the HUD vehicle panel if that panel exists, and leaving
	/// clears the highlight with null.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		HUD.Instance.VehiclePanel?.HighlightVehicle(Vehicle);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		HUD.Instance.VehiclePanel?.HighlightVehicle(null);
	}
}
