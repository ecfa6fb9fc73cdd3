/*
 * Runs a step-by-step tutorial as a state machine over the Step enum. Game code calls the public
 * event methods (CitySelected, VehicleAssigned, Tick and so on). Each one switches on currentStep
 * and, in the steps it cares about, calls a Step* method. Every Step* method first runs the
 * previous step's cleanup action, then sets currentStep, shows a page under uiContent, turns on
 * arrows and permissions, and stores a new cleanup that undoes them. Start either restores state
 * from the static stream given to SetLoadStream or picks the opening step from the mission index.
 * Save and Load write and read the step and its flags in a fixed order. Static helpers choose the
 * cities and vehicles the arrows point at.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
 
using Debug = UnityEngine.Debug;
 
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Parent transform whose child objects are the tutorial pages. SetTutorialPage looks them up
	/// by exact name.
	/// </summary>
	[SerializeField]
	Transform uiContent;

	/// <summary>
	/// Its IconButton is made interactable or not together with uiOkGlow by SetOkActive. Ok only
	/// advances from steps that turn it on.
	/// </summary>
	[SerializeField]
	GameObject uiOk;

	[SerializeField]
	GameObject uiOkGlow;

	/// <summary>
	/// The three bottom panels have their buttons locked by TutorialMission1Setting and unlocked
	/// again by individual steps, by finishing the first part, or by Skip.
	/// </summary>
	[SerializeField]
	StationBottomPanel uiStationBottomPanel;
	
	[SerializeField]
	ConnectionBottomPanel uiConnectionBottomPanel;
	
	[SerializeField]
	VehicleBottomPanel uiVehicleBottomPanel;

	/// <summary>
	/// The arrow and highlight objects below are shown by one step and hidden by that step's
	/// cleanup. Skip also forces most of them off, whatever the current step.
	/// </summary>
	[SerializeField]
	GameObject uiDepotArrow;

	[SerializeField]
	GameObject uiConnectionArrow;

	[SerializeField]
	GameObject uiShopArrow;

	[SerializeField]
	GameObject uiManagerArrow;

	[SerializeField]
	GameObject uiTicketPoorPriceArrow;

	[SerializeField]
	GameObject uiTicketRichPriceArrow;

	[SerializeField]
	GameObject uiTicketCargoPriceArrow;

	[SerializeField]
	GameObject uiOpenWindowArrow;
	
	[SerializeField]
	GameObject uiOpenFeedbackWindowTabArrow;
	
	[SerializeField]
	GameObject uiRerouteArrow;

	[SerializeField]
	GameObject uiCompetitionPanelHighlight;

	[SerializeField]
	GameObject uiEventsHighlight;

	[SerializeField]
	GameObject uiCountryLicenceArrow;

	[SerializeField]
	GameObject uiSpeed4xArrow;
	
	[SerializeField]
	GameObject uiDriversArrow;

	/// <summary>
	/// Made non-interactable in Start.
	/// </summary>
	[SerializeField]
	IconButton uiSkipButton;

	/// <summary>
	/// Enabled when the vehicle is sent back from the depot in the first part of the tutorial.
	/// </summary>
	[SerializeField]
    Advisor uiAdvisor;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. Other code reaches the live tutorial through it.
	/// </summary>
	public static Tutorial Instance
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// A pending load stream wins over the mission switch. It is closed and nulled so a later
	/// Tutorial instance does not replay the same saved state. Without a stream, mission index 0
	/// locks the UI and shows the welcome page. Indices 1 and 3 go straight to hidden waiting
	/// steps, and index 4 starts at country selection. Any other index runs no step, leaving
	/// currentStep at Welcome.
	/// </summary>
	void Start() {
		uiSkipButton.interactable = false;
		if (memoryStream != null) {
			Load(new BinaryReader(memoryStream));
			memoryStream.Close();
			memoryStream = null;
		} else {
			switch (World.Instance.MissionIndex) {
			case 0:
				TutorialMission1Setting();
				StepWelcome();
				break;
			case 1:
				StepWaitTutorial2();
				break;
			case 4:
				StepSelectCountry();
				break;
			case 3:
				StepWaitTutorial3();
				break;
			}
		}
	}
	
	private void OnDestroy() {
		Instance = null;
	}

	/// <summary>
	/// Save writes these values as int and Load casts them back. Inserting or reordering members
	/// changes what existing saves resume into.
	/// </summary>
	enum Step {
		Welcome,
		SelectFirstConnectionCity,
		PressCreateConnection,
		SelectSecondConnectionCity,
		FinishCreatingConnection,
		OpenShop,
		StartDraggingVehicle,
		DropVehicleOnConnection,
		AssigningBusToConnectionCompleted,
		SelectDepotCity,
		BuyDepot,
		GrabVehicle,
		DropVehicleOnDepot,
		WaitVehicleForRepair,
		OpenDepot,
		SendVehicleBackToConnection,
		WaitTutorial2,
		OpenDepotForOverhaul,
		Overhaul,
		SelectVehicleForPriceChange,
		ChangePrice,
		SelectVehicleForFeedbackView,
		OpenVehicleWindowForFeedbackView,
		OpenFeedbackTab,
		PassengerFeedback,
		WaitTutorial3,
		OpenManagers,
		BuyManagerOffice,
		StartDraggingVehicleForManager,
		DropVehicleOnManager,
		ManagersSumary,
		SelectCountry,
		BuyCountry,
		BuyCountrySumary,
		WaitDriversStrike,
		DriversArrow,
		DriversStrike,
		Finished,
	}
	/// <summary>
	/// Decides which event methods react and how Ok, Tick, Save and Load behave.
	/// </summary>
	Step currentStep = Step.Welcome;

	/// <summary>
	/// Picks the page suffix in the depot steps (count + 1). At 2 or more those steps hide the
	/// panel instead of showing a page.
	/// </summary>
	int vehicleRepairedCount = 0;
	/// <summary>
	/// Set when the first part ends, and saved so that Load can show the goal panel again.
	/// </summary>
	bool goalPanelVisible = false;
	/// <summary>
	/// Each flag makes its sub-tutorial start only once while waiting in WaitTutorial2, even though
	/// the triggering event keeps arriving.
	/// </summary>
	bool priceChangeTutorial = false;
	bool overhaulTutorial = false;
	bool feedbackTutorial = false;
	
	/// <summary>
	/// Static so that data handed over by SetLoadStream survives until this component's Start
	/// consumes it.
	/// </summary>
	static MemoryStream memoryStream;

	GameObject currentPage;

	/// <summary>
	/// Undo action of the current step. Because every Step* method invokes it before replacing it,
	/// only one step's arrows and permissions are active at a time. Waiting steps set it to null.
	/// </summary>
	System.Action cleanup;

	public void Ok()
	{
		switch (currentStep)
		{
			case Step.Welcome:
				StepSelectFirstConnectionCity();
				break;
			
			// With 1 or 2 connections the player builds another one; from 3 connections on, the
			// tutorial moves to the depot.
			case Step.AssigningBusToConnectionCompleted:
				if (WorldView.Instance.ConnectionViews.Count < 3)
					StepSelectFirstConnectionCity();
				else
					StepSelectDepotCity();
				break;

			case Step.PassengerFeedback:
				StepWaitTutorial2();
				break;

			// ManagersSumary and DriversStrike end the tutorial. After cleanup the step becomes
			// Finished, so IsFinished returns true, and the panel is hidden.
			case Step.ManagersSumary:
				cleanup?.Invoke();
				currentStep = Step.Finished;
				gameObject.SetActive(false);
				break;

			// After the country licence summary the tutorial hides and waits for the timed drivers
			// strike in Tick.
			case Step.BuyCountrySumary:
				cleanup?.Invoke();
				StepWaitDriversStrike();
				break;

			case Step.DriversStrike:
				cleanup?.Invoke();
				currentStep = Step.Finished;
				gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// Hides the previously shown page first, so only one page is ever visible. A null name hides
	/// the whole tutorial instead. This method activates only the page, not the tutorial object
	/// itself, which is why many steps and cleanups set the object active separately.
	/// </summary>
	void SetTutorialPage(string pageName)
	{
		if(currentPage)
			currentPage.SetActive(false);
		if(pageName == null)
		{
			gameObject.SetActive(false);
			currentPage = null;
			return;
		}
		// Transform.Find returns null when no child has this exact name, so every page name built
		// by the steps, for example "Tutorial2_1", must exist under uiContent.
		currentPage = uiContent.Find(pageName).gameObject;
		(currentPage.gameObject).SetActive(true);
	}
	
	void SetOkActive(bool b)
	{
		uiOk.GetComponent<IconButton>().interactable = b;
		uiOkGlow.SetActive(b);
	}

	/// <summary>
	/// Locks every kind of map selection, the shop, the depot and connection buttons and price
	/// changes. Later steps unlock only what their action needs. It also activates the tutorial
	/// object.
	/// </summary>
	void TutorialMission1Setting()
	{
		WorldView.Instance.SelectCityAllowed = false;
		WorldView.Instance.SelectCountryAllowed = false;
		WorldView.Instance.SelectConnectionAllowed = false;
		WorldView.Instance.SelectVehicleAllowed = false;
		WorldView.Instance.SelectCompetitionAllowed = false;
		HUD.Instance.SetShopEnabled(false);
		uiStationBottomPanel.SetRoadDepotEnabled(false);
		uiStationBottomPanel.SetRoadConnectionEnabled(false);
		uiVehicleBottomPanel.SetPriceChangeAllowed(false);
		BuyDepotMessageBox.TutorialArrow = true;
		SetOkActive(false);
		gameObject.SetActive(true);
	}

	void StepWelcome()
	{
		cleanup?.Invoke();
		currentStep = Step.Welcome;
		SetTutorialPage("Welcome");
		SetOkActive(true);
		cleanup = () => {
			SetOkActive(false);
		};
	}

	/// <summary>
	/// The page suffix is the connection count plus one, so with no connections yet this shows
	/// "Tutorial2_1". City selection is restricted to the single station chosen by
	/// PickFirstConnectionStation.
	/// </summary>
	void StepSelectFirstConnectionCity()
	{
		cleanup?.Invoke();
		currentStep = Step.SelectFirstConnectionCity;
		SetTutorialPage($"Tutorial2_{WorldView.Instance.ConnectionViews.Count + 1}");
		var station = PickFirstConnectionStation();
        station.SetTutorialArrowVisible(true);
		WorldView.Instance.SelectCityAllowed = true;
		WorldView.Instance.AllowedCityToSelect = station.Station;
		cleanup = () => {
			station.SetTutorialArrowVisible(false);
			WorldView.Instance.SelectCityAllowed = false;
			WorldView.Instance.AllowedCityToSelect = null;
		};
	}

	/// <summary>
	/// Enables the connection button only while its arrow is shown; the cleanup locks it again.
	/// </summary>
	void StepPressCreateConnection()
	{
		cleanup?.Invoke();
		currentStep = Step.PressCreateConnection;
		SetTutorialPage($"Tutorial3_{WorldView.Instance.ConnectionViews.Count + 1}");
		uiConnectionArrow.SetActive(true);
		uiStationBottomPanel.SetRoadConnectionEnabled(true);
		cleanup = () => {
			uiConnectionArrow.SetActive(false);
			uiStationBottomPanel.SetRoadConnectionEnabled(false);
		};
	}

	/// <summary>
	/// This must run while the first city is still selected, because PickSecondConnectionStation
	/// reads WorldView.SelectedObject. From the third connection on, the panel is hidden and only
	/// the map arrow guides the player. The cleanup reactivates the panel for the next step.
	/// </summary>
	void StepSelectSecondConnectionCity()
	{
		cleanup?.Invoke();
		currentStep = Step.SelectSecondConnectionCity;
		var station = PickSecondConnectionStation();
		if (WorldView.Instance.ConnectionViews.Count < 2)
			SetTutorialPage($"Tutorial4_{WorldView.Instance.ConnectionViews.Count + 1}");
		else
			gameObject.SetActive(false);
		station.SetTutorialArrowVisible(true);
		WorldView.Instance.SelectCityAllowed = true;
		WorldView.Instance.AllowedCityToSelect = station.Station;
		uiStationBottomPanel.SetRoadConnectionEnabled(true);
		cleanup = () => {
			station.SetTutorialArrowVisible(false);
			WorldView.Instance.SelectCityAllowed = false;
			WorldView.Instance.AllowedCityToSelect = null;
			uiStationBottomPanel.SetRoadConnectionEnabled(false);
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// Keeps the connection button enabled while the route is being finished. Once 2 connections
	/// exist the panel is hidden, as in the previous step.
	/// </summary>
	void StepFinishCreatingConnection()
	{
		cleanup?.Invoke();
		currentStep = Step.FinishCreatingConnection;
		if (WorldView.Instance.ConnectionViews.Count < 2)
			SetTutorialPage($"Tutorial5_{WorldView.Instance.ConnectionViews.Count + 1}");
		else
			gameObject.SetActive(false);
		uiStationBottomPanel.SetRoadConnectionEnabled(true);
		cleanup = () => {
			gameObject.SetActive(true);
			uiStationBottomPanel.SetRoadConnectionEnabled(false);
		};
	}

	/// <summary>
	/// Uses the count without adding one because the new connection already exists, so after the
	/// first one the page is "Tutorial6_1". The shop stays enabled after this cleanup. It is locked
	/// again when a vehicle lands on a connection.
	/// </summary>
	void StepOpenShop()
	{
		cleanup?.Invoke();
		currentStep = Step.OpenShop;
		if (WorldView.Instance.ConnectionViews.Count < 3)
			SetTutorialPage($"Tutorial6_{WorldView.Instance.ConnectionViews.Count}");
		else
			gameObject.SetActive(false);
		uiShopArrow.SetActive(true);
		HUD.Instance.SetShopEnabled(true);
		cleanup = () => {
			uiShopArrow.SetActive(false);
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// The arrow lives in the HUD's shop, not in this panel. If the shop is closed, ShopClosed
	/// returns to StepOpenShop.
	/// </summary>
	void StepStartDraggingVehicle()
	{
		cleanup?.Invoke();
		currentStep = Step.StartDraggingVehicle;
		if (WorldView.Instance.ConnectionViews.Count < 3)
			SetTutorialPage($"Tutorial7_{WorldView.Instance.ConnectionViews.Count}");
		else
			gameObject.SetActive(false);
		HUD.Instance.SetShopTutorialArrowVisible(true);
		cleanup = () => {
			HUD.Instance.SetShopTutorialArrowVisible(false);
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// Highlights connections as drop targets. If a drag ends without a drop, DragEnded comes back
	/// to StepStartDraggingVehicle.
	/// </summary>
	void StepDropVehicleOnConnection()
	{
		cleanup?.Invoke();
		currentStep = Step.DropVehicleOnConnection;
		if (WorldView.Instance.ConnectionViews.Count < 3)
			SetTutorialPage($"Tutorial8_{WorldView.Instance.ConnectionViews.Count}");
		else
			gameObject.SetActive(false);
		WorldView.Instance.SetConnectionTutorialDropHighlight(true);
		cleanup = () => {
			WorldView.Instance.SetConnectionTutorialDropHighlight(false);
			gameObject.SetActive(true);
		};
	}
	
	/// <summary>
	/// OK is enabled here and Ok decides between another connection and the depot. The cleanup
	/// locks the shop again.
	/// </summary>
	void StepAssigningBusToConnectionCompleted()
	{
		cleanup?.Invoke();
		currentStep = Step.AssigningBusToConnectionCompleted;
		SetTutorialPage($"Tutorial9_{WorldView.Instance.ConnectionViews.Count}");
		SetOkActive(true);
		cleanup = () => {
			SetOkActive(false);
			HUD.Instance.SetShopEnabled(false);
		};
	}

	/// <summary>
	/// Unlike the connection steps, AllowedCityToSelect is not set here. Only the arrow points at
	/// the city chosen by PickBestDepotCandidateStation.
	/// </summary>
	void StepSelectDepotCity()
	{
		cleanup?.Invoke();
		currentStep = Step.SelectDepotCity;
		var station = PickBestDepotCandidateStation();
		SetTutorialPage("Tutorial10");
		WorldView.Instance.SelectCityAllowed = true;
        station.SetTutorialArrowVisible(true);
		cleanup = () => {
            station.SetTutorialArrowVisible(false);
			WorldView.Instance.SelectCityAllowed = false;
		};
	}

	/// <summary>
	/// Unlocks the depot button and its arrow until DepotCreated moves on.
	/// </summary>
	void StepBuyDepot()
	{
		cleanup?.Invoke();
		currentStep = Step.BuyDepot;
		SetTutorialPage("Tutorial11");
		uiStationBottomPanel.SetRoadDepotEnabled(true);
		WorldView.Instance.SelectCityAllowed = true;
		uiDepotArrow.SetActive(true);
		cleanup = () => {
			uiStationBottomPanel.SetRoadDepotEnabled(false);
			WorldView.Instance.SelectCityAllowed = false;
			uiDepotArrow.SetActive(false);
		};
	}

	/// <summary>
	/// Points at the vehicle with the lowest current HP. The page suffix follows
	/// vehicleRepairedCount, so the first pass shows "Tutorial12_1".
	/// </summary>
	void StepGrabVehicle()
	{
		cleanup?.Invoke();
		currentStep = Step.GrabVehicle;
		SetTutorialPage($"Tutorial12_{vehicleRepairedCount + 1}");
        VehicleView vehicle = FindVehicleWithLowestHP();
        vehicle.SetTutorialArrowVisible(true);
		cleanup = () => {
			vehicle.SetTutorialArrowVisible(false);
		};
	}

	/// <summary>
	/// Needs a depot owned by the player, which DepotCreated guarantees before this step is
	/// reached.
	/// </summary>
	void StepDropVehicleOnDepot()
	{
		cleanup?.Invoke();
		currentStep = Step.DropVehicleOnDepot;
		var station = FindDepotStation();
        if (vehicleRepairedCount < 2)
			SetTutorialPage($"Tutorial13_{vehicleRepairedCount + 1}");
		else
			gameObject.SetActive(false);
		station.SetTutorialArrowVisible(true);
		cleanup = () => {
            station.SetTutorialArrowVisible(false);
			gameObject.SetActive(true);
		};
	}
	
	/// <summary>
	/// Only VehicleRepaired leaves this step. It then picks the depot or send-back step, depending
	/// on whether a depot window is open.
	/// </summary>
	void StepWaitVehicleForRepair()
	{
		cleanup?.Invoke();
		currentStep = Step.WaitVehicleForRepair;
		if (vehicleRepairedCount < 2)
			SetTutorialPage($"Tutorial14_{vehicleRepairedCount + 1}");
		else
			gameObject.SetActive(false);
		cleanup = () => {
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// The arrow is the station's depot arrow rather than its city arrow. DepotOpened moves on to
	/// StepSendVehicleBackToConnection.
	/// </summary>
	void StepOpenDepot()
	{
		cleanup?.Invoke();
		currentStep = Step.OpenDepot;
		var station = FindDepotStation();
        if (vehicleRepairedCount < 2)
			SetTutorialPage($"Tutorial15_{vehicleRepairedCount + 1}");
		else
			gameObject.SetActive(false);
		station.SetTutorialDepotArrowVisible(true);
		cleanup = () => {
			station.SetTutorialDepotArrowVisible(false);
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// The arrow is a static toggle on DepotWindow, so it applies to whichever depot window is
	/// open.
	/// </summary>
	void StepSendVehicleBackToConnection()
	{
		cleanup?.Invoke();
		currentStep = Step.SendVehicleBackToConnection;
		if (vehicleRepairedCount < 2)
			SetTutorialPage($"Tutorial16_{vehicleRepairedCount + 1}");
		else
			gameObject.SetActive(false);
		DepotWindow.SetReturnToConnectionTutorialArrowVisible(true);
		cleanup = () => {
			DepotWindow.SetReturnToConnectionTutorialArrowVisible(false);
			gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// Hidden waiting state of the second part. VehicleAssigned, VehicleNeedOverhaul and Tick start
	/// the price, overhaul and feedback sub-tutorials from here, each only once.
	/// </summary>
	void StepWaitTutorial2()
	{
		cleanup?.Invoke();
		currentStep = Step.WaitTutorial2;
		gameObject.SetActive(false);
		cleanup = null;
	}

	/// <summary>
	/// From here on, cleanups hide the tutorial object, so each step reactivates it itself after
	/// SetTutorialPage.
	/// </summary>
	void StepOpenDepotForOverhaul()
	{
		cleanup?.Invoke();
		currentStep = Step.OpenDepotForOverhaul;
		var station = FindDepotStation();
		SetTutorialPage("TutorialOverhaulOpenDepot");
		gameObject.SetActive(true);
		station.SetTutorialDepotArrowVisible(true);
		cleanup = () => {
			station.SetTutorialDepotArrowVisible(false);
			gameObject.SetActive(false);
		};
	}

	void StepOverhaul() {
		cleanup?.Invoke();
		currentStep = Step.Overhaul;
		SetTutorialPage("TutorialOverhaul");
		gameObject.SetActive(true);
		DepotWindow.SetOverhaulTutorialArrowVisible(true);
		cleanup = () => {
			DepotWindow.SetOverhaulTutorialArrowVisible(false);
			gameObject.SetActive(false);
		};
	}

	/// <summary>
	/// SetAsLastSibling moves the panel to the end of its parent, so Unity UI draws it above the
	/// other UI siblings.
	/// </summary>
	void StepSelectVehicleForPriceChange()
	{
		cleanup?.Invoke();
		currentStep = Step.SelectVehicleForPriceChange;
		SetTutorialPage("TutorialSelectVehicleForPriceChange");
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
		SetOkActive(false);
		WorldView.Instance.SetPlayerVehicleTutorialFrameVisible(true);
		cleanup = () => {
			WorldView.Instance.SetPlayerVehicleTutorialFrameVisible(false);
		};
	}
	
	/// <summary>
	/// Only the poor-ticket price arrow is shown. TicketPriceChanged ends this sub-tutorial.
	/// </summary>
	void StepChangePrice()
	{
		cleanup?.Invoke();
		currentStep = Step.ChangePrice;
		SetTutorialPage("TutorialChangePrice");
		gameObject.SetActive(true);
		uiTicketPoorPriceArrow.SetActive(true);
		SetOkActive(false);
		cleanup = () => {
			gameObject.SetActive(false);
			uiTicketPoorPriceArrow.SetActive(false);
		};
	}
	
	/// <summary>
	/// The first feedback steps show no page and leave the object's active state as it is. They
	/// only move frames and arrows until StepPassengerFeedback shows the page.
	/// </summary>
	void StepSelectVehicleForFeedbackView() {
		cleanup?.Invoke();
		currentStep = Step.SelectVehicleForFeedbackView;
		WorldView.Instance.SetPlayerVehicleTutorialFrameVisible(true);
		cleanup = () => {
			WorldView.Instance.SetPlayerVehicleTutorialFrameVisible(false);
		};
	}
	
	void StepOpenVehicleWindowForFeedbackView() {
		cleanup?.Invoke();
		currentStep = Step.OpenVehicleWindowForFeedbackView;
		uiOpenFeedbackWindowTabArrow.SetActive(true);
		cleanup = () => {
			uiOpenFeedbackWindowTabArrow.SetActive(false);
		};
	}
	
	void StepOpenFeedbackTab() {
		cleanup?.Invoke();
		currentStep = Step.OpenFeedbackTab;
		VehicleWindow.SetFeedbackTabTutorialArrowVisible(true);
		cleanup = () => {
			VehicleWindow.SetFeedbackTabTutorialArrowVisible(false);
		};
	}
	
	/// <summary>
	/// OK sends the tutorial back to the WaitTutorial2 state.
	/// </summary>
	void StepPassengerFeedback() {
		cleanup?.Invoke();
		currentStep = Step.PassengerFeedback;
		SetTutorialPage("TutorialFeedback");
		gameObject.SetActive(true);
		SetOkActive(true);
		cleanup = () => {
			gameObject.SetActive(false);
			SetOkActive(false);
		};
	}
	
	/// <summary>
	/// Hidden waiting state. The next vehicle assignment starts the managers tutorial.
	/// </summary>
	void StepWaitTutorial3()
	{
		cleanup?.Invoke();
		currentStep = Step.WaitTutorial3;
		gameObject.SetActive(false);
		cleanup = null;
	}
	
	/// <summary>
	/// All manager steps share the "TutorialManagers" page; only the arrow changes between them.
	/// </summary>
	void StepOpenManagers()
	{
		cleanup?.Invoke();
		currentStep = Step.OpenManagers;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialManagers");
		SetOkActive(false);
		uiManagerArrow.SetActive(true);
		cleanup = () => {
			gameObject.SetActive(false);
			uiManagerArrow.SetActive(false);
		};
	}
	
	void StepBuyManagerOffice()
	{
		cleanup?.Invoke();
		currentStep = Step.BuyManagerOffice;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialManagers");
		SetOkActive(false);
		HUD.Instance.SetManagerBuyOfficeTutorialArrowVisible(true);
		cleanup = () => {
			gameObject.SetActive(false);
			HUD.Instance.SetManagerBuyOfficeTutorialArrowVisible(false);
		};
	}
	
	/// <summary>
	/// The cleanup first checks that the vehicle's view is still in WorldView.VehicleViews, since
	/// it may have been removed before the step ends.
	/// </summary>
	void StepStartDraggingVehicleForManager()
	{
		cleanup?.Invoke();
		currentStep = Step.StartDraggingVehicleForManager;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialManagers");
		SetOkActive(false);
        VehicleView vehicle = FindVehicleWithLowestHP();
        vehicle.SetTutorialArrowVisible(true);
		cleanup = () => {
			gameObject.SetActive(false);
			if (WorldView.Instance.VehicleViews.Contains(vehicle))
                vehicle.SetTutorialArrowVisible(false);
		};
	}
	
	void StepDropVehicleOnManager()
	{
		cleanup?.Invoke();
		currentStep = Step.DropVehicleOnManager;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialManagers");
		SetOkActive(false);
		cleanup = () => {
			gameObject.SetActive(false);
		};
	}
	
	void StepManagersSumary()
	{
		cleanup?.Invoke();
		currentStep = Step.ManagersSumary;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialManagers");
		SetOkActive(true);
		cleanup = () => {
			gameObject.SetActive(false);
		};
	}
	
	/// <summary>
	/// Looks up the country view by its Name. If none matches, no arrow is shown, but
	/// CountrySelected still advances. The cleanup uses the captured reference to remove exactly
	/// the arrow that was added.
	/// </summary>
	void StepSelectCountry()
	{
		cleanup?.Invoke();
		currentStep = Step.SelectCountry;
		gameObject.SetActive(false);
		SetOkActive(false);

		CountryView switzerland = null;
		foreach (var countryView in WorldView.Instance.CountryViews)
		{
			if (countryView.Country.Name == "Switzerland")
			{
				switzerland = countryView;
				break;
			}
		}

		if (switzerland != null)
			WorldView.Instance.AddCountryTutorialArrow(switzerland);

		cleanup = () => {
			if (switzerland != null)
				WorldView.Instance.RemoveCountryTutorialArrow(switzerland);
		};
	}
	
	/// <summary>
	/// The static flag makes the licence message box show its own arrow. The cleanup clears it.
	/// </summary>
	void StepBuyCountry()
	{
		cleanup?.Invoke();
		currentStep = Step.BuyCountry;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialCountryLicence");
		SetOkActive(false);
		uiCountryLicenceArrow.SetActive(true);
		BuyCountryLicenseMessageBox.TutorialArrow = true;
		cleanup = () => {
			gameObject.SetActive(false);
			uiCountryLicenceArrow.SetActive(false);
			BuyCountryLicenseMessageBox.TutorialArrow = false;
		};
	}

	void StepBuyCountrySumary() {
		cleanup?.Invoke();
		currentStep = Step.BuyCountrySumary;
		gameObject.SetActive(true);
		SetTutorialPage("TutorialCountryLicence");
		SetOkActive(true);
		cleanup = () => {
			gameObject.SetActive(false)
			;		};
	}
	
	/// <summary>
	/// Tick triggers the strike while in this state, and DriversStrike moves on.
	/// </summary>
	void StepWaitDriversStrike()
	{
		cleanup?.Invoke();
		currentStep = Step.WaitDriversStrike;
		gameObject.SetActive(false);
		cleanup = () => {
		};
	}
	
	void StepDriversArrow() {
		cleanup?.Invoke();
		currentStep = Step.DriversArrow;
		gameObject.SetActive(true);
		SetOkActive(false);
		SetTutorialPage("TutorialDrivers1");
		uiDriversArrow.SetActive(true);
		cleanup = () => {
			gameObject.SetActive(false);
			uiDriversArrow.SetActive(false);
		};
	}

	/// <summary>
	/// OK on this page finishes the tutorial in Ok.
	/// </summary>
	void StepDriversStrike()
	{
		cleanup?.Invoke();
		currentStep = Step.DriversStrike;
		gameObject.SetActive(true);
		SetOkActive(true);
		SetTutorialPage("TutorialDrivers2");
		HUD.Instance.SetBusDriversTutorialArrowVisible(true);
		cleanup = () => {
			gameObject.SetActive(false);
			HUD.Instance.SetBusDriversTutorialArrowVisible(false);
		};
	}
	
	/// <summary>
	/// Returns the station views whose country the player has unlocked, in WorldView.StationViews
	/// order. The picking helpers search only these.
	/// </summary>
	static List<StationView> CityList()
	{
		var player = WorldView.Instance.Player;
		var stationList = new List<StationView>();
		foreach (var stationView in WorldView.Instance.StationViews)
		{
			if (player.IsCountryUnlocked(stationView.Station.Country))
			{
				stationList.Add(stationView);
			}
		}
		return stationList;
	}
	
	/// <summary>
	/// Compares only the first two stations of each connection, in both orders, so A–B and B–A
	/// count as the same link.
	/// </summary>
	static bool HasConnection(StationView station1, StationView station2)
	{
		foreach (var connectionView in WorldView.Instance.ConnectionViews)
		{
			if (connectionView.Connection.Stations[0] == station1.Station && connectionView.Connection.Stations[1] == station2.Station)
				return true;
			if (connectionView.Connection.Stations[0] == station2.Station && connectionView.Connection.Stations[1] == station1.Station)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Checks every unordered pair of unlocked cities that are not yet linked. For each pair it
	/// asks for poor demand in both directions and keeps the lowest scoreMin. It returns the later
	/// city of the winning pair. For example, with list order A, B, C and scoreMin 5 for A–B and 2
	/// for C→A, C is returned. Ties keep the first pair found because the comparison is strict. It
	/// returns null if no pair has demand.
	/// </summary>
	static StationView PickFirstConnectionStation()
	{
		var citySet = CityList();
		var bestScore = float.MaxValue;
		StationView bestToStationView = null;
		for (var fromIndex = 0; fromIndex < citySet.Count; ++fromIndex)
		{
			var fromStationView = citySet[fromIndex];
			
			for (var toIndex = fromIndex + 1; toIndex < citySet.Count; ++toIndex)
			{
				var toStationView = citySet[toIndex];
				if (HasConnection(fromStationView, toStationView))
					continue;
				{
					var poorDemand = Demand.DemandPoor(fromStationView.Station, toStationView.Station);
					if (poorDemand != null && poorDemand.scoreMin < bestScore)
					{
						bestScore = poorDemand.scoreMin;
						bestToStationView = toStationView;
					}
				}
				{
					var poorDemand = Demand.DemandPoor(toStationView.Station, fromStationView.Station);
					if (poorDemand != null && poorDemand.scoreMin < bestScore)
					{
						bestScore = poorDemand.scoreMin;
						bestToStationView = toStationView;
					}
				}
			}
		}
		return bestToStationView;
	}

	/// <summary>
	/// Like PickFirstConnectionStation, but the from side is fixed to the currently selected
	/// station. The best partner is therefore searched over all unlocked cities for that one
	/// station.
	/// </summary>
	static StationView PickSecondConnectionStation()
	{
		var citySet = CityList();
		var bestScore = float.MaxValue;
		StationView bestToStationView = null;
		var fromStationView = WorldView.Instance.SelectedObject as StationView;
		for (var toIndex = 0; toIndex < citySet.Count; ++toIndex)
		{
			var toStationView = citySet[toIndex];
			if (HasConnection(fromStationView, toStationView))
				continue;
			{
				var poorDemand = Demand.DemandPoor(fromStationView.Station, toStationView.Station);
				if (poorDemand != null && poorDemand.scoreMin < bestScore)
				{
					bestScore = poorDemand.scoreMin;
					bestToStationView = toStationView;
				}
			}
			{
				var poorDemand = Demand.DemandPoor(toStationView.Station, fromStationView.Station);
				if (poorDemand != null && poorDemand.scoreMin < bestScore)
				{
					bestScore = poorDemand.scoreMin;
					bestToStationView = toStationView;
				}
			}
		}
		return bestToStationView;
	}

	/// <summary>
	/// Scores each unlocked city by summing road distances to every station of every connection. A
	/// station shared by two connections counts twice. With connections A–B and B–C, B scores
	/// d(B,A) + 2·d(B,B) + d(B,C). The lowest sum wins. With no connections all scores are 0 and
	/// the first city wins.
	/// </summary>
	static StationView PickBestDepotCandidateStation()
	{
		var bestDistance = float.MaxValue;
		StationView bestStationView = null;
		foreach (var stationView in CityList())
		{
			var fromIndex = stationView.Station.GlobalStationIndex;
			var score = 0f;
			foreach (var connectionView in WorldView.Instance.ConnectionViews)
			{
				foreach (var connectionStation in connectionView.Connection.Stations)
				{
					score += Map.CityDistance(TravelType.Road, fromIndex, connectionStation.GlobalStationIndex);
				}
			}
			if (score < bestDistance)
			{
				bestDistance = score;
				bestStationView = stationView;
			}
		}
		return bestStationView;
	}

	/// <summary>
	/// Linear scan with a strict comparison, so the first vehicle wins ties. It returns null when
	/// there are no vehicles.
	/// </summary>
	static VehicleView FindVehicleWithLowestHP()
	{
		var lowestHP = float.MaxValue;
		VehicleView lowestView = null;
		foreach (var vehicleView in WorldView.Instance.VehicleViews)
		{
			var hp = vehicleView.Vehicle.CurrentHP;
			if (hp < lowestHP)
			{
				lowestHP = hp;
				lowestView = vehicleView;
			}
		}
		return lowestView;
	}

	/// <summary>
	/// Returns the first station in StationViews whose road depot belongs to the local player, or
	/// null if there is none.
	/// </summary>
	static StationView FindDepotStation()
	{
		foreach (var stationView in WorldView.Instance.StationViews)
		{
			if (stationView.Station.RoadDepot != null && stationView.Station.RoadDepot.Player == WorldView.Instance.Player)
				return stationView;
		}
		return null;
	}

	/// <summary>
	/// Each event method below reacts only in the steps it lists and does nothing in any other
	/// step, so callers do not need to know the current step.
	/// </summary>
	public void CitySelected()
	{
		switch (currentStep)
		{
			case Step.SelectFirstConnectionCity:
				StepPressCreateConnection();
				break;
			case Step.SelectDepotCity:
				StepBuyDepot();
				break;
		}
	}

	public void ConnectionCreatingStarted()
	{
		switch (currentStep)
		{
			case Step.PressCreateConnection:
				StepSelectSecondConnectionCity();
				break;
		}
	}

	public void CityAddedToConnection()
	{
		switch (currentStep)
		{
			case Step.SelectSecondConnectionCity:
				StepFinishCreatingConnection();
				break;
		}
	}

	public void ConnectionCreated()
	{
		switch (currentStep)
		{
			case Step.FinishCreatingConnection:
				StepOpenShop();
				break;
		}
	}

	/// <summary>
	/// Cancelling goes back one step. The cleanup of the second-city step locks the connection
	/// button, and StepPressCreateConnection unlocks it again.
	/// </summary>
	public void ConnectionCreationCancelled()
	{
		switch (currentStep)
		{
			case Step.SelectSecondConnectionCity:
				StepPressCreateConnection();
				break;
		}
	}

	/// <summary>
	/// Flashes an error highlight on every unlocked city with poor demand in either direction from
	/// the selected city, then restarts at the connection button. The selection must still be a
	/// StationView here.
	/// </summary>
	public void InvalidConnection()
	{
		switch (currentStep)
		{
			case Step.FinishCreatingConnection:
				var fromStationView = WorldView.Instance.SelectedObject as StationView;
				foreach (var toStationView in CityList())
				{
					var bestDemand = Demand.DemandPoor(fromStationView.Station, toStationView.Station);
					var worstDemand = Demand.DemandPoor(toStationView.Station, fromStationView.Station);
					if (bestDemand != null || worstDemand != null)
						toStationView.ShowDemandErrorHighlight();
				}
				StepPressCreateConnection();
				break;
		}
	}

	public void DepotCreated()
	{
		switch (currentStep)
		{
			case Step.BuyDepot:
				StepGrabVehicle();
				break;
		}
	}

	public void DepotOpened()
	{
		switch (currentStep)
		{
			case Step.OpenDepot:
				StepSendVehicleBackToConnection();
				break;
			case Step.OpenDepotForOverhaul:
				StepOverhaul();
				break;
		}
	}

	public void VehicleBought()
	{
	}

	/// <summary>
	/// The same grab event advances both the depot and the manager drag steps.
	/// </summary>
	public void VehicleGrabbed()
	{
		switch (currentStep)
		{
			case Step.GrabVehicle:
				StepDropVehicleOnDepot();
				break;
			case Step.StartDraggingVehicleForManager:
				StepDropVehicleOnManager();
				break;
		}
	}

	/// <summary>
	/// When the vehicle is sent back from the depot, the first part ends. Cleanup runs, and only
	/// city, connection and vehicle selection, the connection button and the shop are unlocked. The
	/// goal panel is shown and remembered in goalPanelVisible, and the advisor is enabled.
	/// </summary>
	public void VehicleAssigned()
	{
		switch (currentStep)
		{
			case Step.SendVehicleBackToConnection:
				vehicleRepairedCount++;
				if (vehicleRepairedCount >= 1)
				{
					cleanup?.Invoke();
					currentStep = Step.Finished;
					WorldView.Instance.SelectCityAllowed = true;
					WorldView.Instance.SelectConnectionAllowed = true;
					WorldView.Instance.SelectVehicleAllowed = true;
					uiStationBottomPanel.SetRoadConnectionEnabled(true);
					HUD.Instance.SetShopEnabled(true);
					HUD.Instance.ShowGoalPanel();
					goalPanelVisible = true;
					gameObject.SetActive(false);
					uiAdvisor.Enabled = true;
				}
				else
				{
					StepGrabVehicle();
				}
				break;
			
			// The first assignment while waiting starts the price sub-tutorial. The current
			// selection is cleared before the player is asked to select a vehicle.
			case Step.WaitTutorial2:
				if (!priceChangeTutorial)
				{
					priceChangeTutorial = true;
					WorldView.Instance.Deselect();
					StepSelectVehicleForPriceChange();
				}
				break;
				
			// Any assignment while waiting in the third part starts the managers tutorial. The
			// panel is raised above its UI siblings.
			case Step.WaitTutorial3:
				StepOpenManagers();
				transform.SetAsLastSibling();
				break;
		}
	}

	public void VehicleNeedRepair()
	{
	}

	/// <summary>
	/// After the price change the tutorial hides again and the HUD shows its play-speed arrow.
	/// </summary>
	public void TicketPriceChanged()
	{
		switch (currentStep)
		{
			case Step.ChangePrice:
				StepWaitTutorial2();
                HUD.Instance.ShowPlay2xTutorialArrow();
				break;
		}
	}

	public void ManagersOpened()
	{
		switch (currentStep)
		{
			case Step.OpenManagers:
				StepBuyManagerOffice();
				break;
		}
	}
	
	public void ManagersOfficeBought()
	{
		switch (currentStep)
		{
			case Step.BuyManagerOffice:
				StepStartDraggingVehicleForManager();
				break;
		}
	}

	public void VehicleAssignedToManager()
	{
		switch (currentStep)
		{
			case Step.DropVehicleOnManager:
				StepManagersSumary();
				break;
		}
	}

	public void WindowMoved()
	{
	}

	public void MapZoomed()
	{
	}

	public void MapMoved()
	{
	}

	public void ShopOpen()
	{
		switch (currentStep)
		{
			case Step.OpenShop:
				StepStartDraggingVehicle();
				break;
		}
	}

	public void ShopClosed()
	{
		switch (currentStep)
		{
			case Step.StartDraggingVehicle:
				StepOpenShop();
				break;
		}
	}
	
	public void StartDraggingVehicleType()
	{
		switch (currentStep)
		{
			case Step.StartDraggingVehicle:
				StepDropVehicleOnConnection();
				break;
		}
	}

	/// <summary>
	/// A drag that ends without reaching its target returns to the matching grab step so the arrow
	/// reappears.
	/// </summary>
	public void DragEnded()
	{
		switch (currentStep)
		{
			case Step.DropVehicleOnConnection:
				StepStartDraggingVehicle();
				break;
			case Step.DropVehicleOnDepot:
				StepGrabVehicle();
				break;
			case Step.DropVehicleOnManager:
				StepStartDraggingVehicleForManager();
				break;
		}
	}

	/// <summary>
	/// StartDraggingVehicle is accepted too, so a drop still completes the step if the drag-start
	/// event was not seen.
	/// </summary>
	public void VehicleDroppedOnConnection()
	{
		switch (currentStep)
		{
			case Step.DropVehicleOnConnection:
			case Step.StartDraggingVehicle:
				HUD.Instance.SetShopEnabled(false);
				StepAssigningBusToConnectionCompleted();
				break;
		}
	}
	
	public void FirstMoneyEarned()
	{
	}
	
	public void ConnectionSelected()
	{
	}
	
	public void WindowOpened()
	{
	}

	public void CompetitionAppeared()
	{
	}

	void CompetitionTutorial()
	{
	}
	
	public void VehicleBroke()
	{
	}

	/// <summary>
	/// Also accepted from GrabVehicle, so the vehicle counts as sent to the depot even if the drop
	/// step was skipped.
	/// </summary>
	public void VehicleSentToRepair()
	{
		switch (currentStep)
		{
			case Step.GrabVehicle:
			case Step.DropVehicleOnDepot:
				StepWaitVehicleForRepair();
				break;
		}
	}

	public void VehicleCrashed()
	{
	}

	public void RoadClosed()
	{
	}

	public void VehicleSelected()
	{
		switch (currentStep)
		{
			case Step.SelectVehicleForPriceChange:
				StepChangePrice();
				break;
			case Step.SelectVehicleForFeedbackView:
				StepOpenVehicleWindowForFeedbackView();
				break;
		}
	}
	
	public void OpenVehicleWindow()
	{
		switch (currentStep)
		{
			case Step.OpenVehicleWindowForFeedbackView:
				StepOpenFeedbackTab();
				break;
		}
	}
	
	public void VehicleWindowFeedbackTabOpened()
	{
		switch (currentStep)
		{
			case Step.OpenFeedbackTab:
				StepPassengerFeedback();
				break;
		}
	}

	public void AlternativeRouteUsed()
	{
	}

	public void RoadOpen()
	{
	}

	public void EventHappened()
	{
	}

	public void CountrySelected()
	{
		switch (currentStep)
		{
			case Step.SelectCountry:
				StepBuyCountry();
				break;
		}
	}

	public void CountryLicenceBought()
	{
		switch (currentStep)
		{
			case Step.BuyCountry:
				StepBuyCountrySumary();
				break;
		}
	}
	
	/// <summary>
	/// If no depot window is open the player is pointed at the depot; otherwise the tutorial goes
	/// straight to the send-back arrow.
	/// </summary>
	public void VehicleRepaired()
	{
		switch (currentStep)
		{
			case Step.WaitVehicleForRepair:
				if(DepotWindow.Instances.Count == 0)
					StepOpenDepot();
				else
					StepSendVehicleBackToConnection();
				break;
		}
	}

	/// <summary>
	/// Only the first overhaul need while waiting starts this sub-tutorial. Like VehicleRepaired,
	/// it skips the open-depot step when a depot window is already open.
	/// </summary>
	public void VehicleNeedOverhaul()
	{
		switch (currentStep)
        {
            case Step.WaitTutorial2:
                if (!overhaulTutorial)
                {
	                overhaulTutorial = true;
	                if (DepotWindow.Instances.Count == 0)
		                StepOpenDepotForOverhaul();
	                else
		                StepOverhaul();
	                transform.SetAsLastSibling();
                }
                break;
		}
	}

	public void OverhaulStarted()
	{
		switch (currentStep)
		{
			case Step.Overhaul:
				StepWaitTutorial2();
				break;
		}
	}
	
	public void DriversStrike()
	{
		switch (currentStep)
        {
            case Step.WaitDriversStrike:
				StepDriversArrow();
                break;
		}
	}
	
	public void DriversPanelOpened()
	{
		switch (currentStep)
		{
			case Step.DriversArrow:
				StepDriversStrike();
				break;
		}
	}
	
	public void MouseHoverOverEvent()
	{
	}

	/// <summary>
	/// The day is the whole number of Time divided by RealSecsPerGameDay. With 10 seconds per day
	/// and Time 845 it gives 84, which starts the feedback sub-tutorial once. The entry step
	/// depends on whether a vehicle window is open or a vehicle is already selected. In
	/// WaitDriversStrike the strike call repeats on every Tick from day 83 until the DriversStrike
	/// event changes the step.
	/// </summary>
	public void Tick()
	{
		switch (currentStep)
        {
			case Step.WaitTutorial2:
                if ((int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay) >= 84 && WorldView.Instance.VehicleViews.Count >= 1 && !feedbackTutorial)
				{
					feedbackTutorial = true;
					if (VehicleWindow.VehicleWindowCount >= 1)
						StepOpenFeedbackTab();
					else if (WorldView.Instance.SelectedObject is VehicleView)
						StepOpenVehicleWindowForFeedbackView();
					 else
						StepSelectVehicleForFeedbackView();
					transform.SetAsLastSibling();
				}
				break;
				
			case Step.WaitDriversStrike:
				if ((int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay) >= 83 && WorldView.Instance.VehicleViews.Count >= 1)
				{
					World.Instance.TutorialCauseDriverStrike(WorldView.Instance.Player);
				}
				break;
		}
	}

	/// <summary>
	/// True only after Ok has ended the tutorial or Load has restored the Finished step.
	/// </summary>
	public bool IsFinished
	{
		get { return currentStep == Step.Finished; }
	}
	
	/// <summary>
	/// Runs the current cleanup, then unlocks every permission and hides every arrow and highlight,
	/// whatever step was active. currentStep is left unchanged.
	/// </summary>
	public void Skip()
	{
		gameObject.SetActive(false);
		World.Instance.AiStopped = false;
		cleanup?.Invoke();
		WorldView.Instance.SelectCityAllowed = true;
		WorldView.Instance.SelectCountryAllowed = true;
		WorldView.Instance.SelectConnectionAllowed = true;
		WorldView.Instance.SelectVehicleAllowed = true;
		WorldView.Instance.SelectCompetitionAllowed = true;
		HUD.Instance.SetShopEnabled(true);
		uiStationBottomPanel.SetRoadDepotEnabled(true);
		uiStationBottomPanel.SetRoadConnectionEnabled(true);
		uiVehicleBottomPanel.SetPriceChangeAllowed(true);
		
		BuyDepotMessageBox.TutorialArrow = false;
		WorldView.Instance.HideStationTutorialArrow();
		WorldView.Instance.SetStationTutorialFramesVisible(false);
		WorldView.Instance.SetPlayerVehicleTutorialFrameVisible(false);
		WorldView.Instance.SetCompetitionTutorialFrameVisible(false);
		WorldView.Instance.SetStationTutorialDepotVisible(false);
		WorldView.Instance.SetConnectionTutorialDropHighlight(false);
		WorldView.Instance.SetConnectionTutorialSelectHighlight(false);
		HUD.Instance.SetShopTutorialArrowVisible(false);
		BuyDepotMessageBox.TutorialArrow = false;
		uiOpenWindowArrow.SetActive(false);
		uiOpenFeedbackWindowTabArrow.SetActive(false);
		uiDepotArrow.SetActive(false);
		uiTicketPoorPriceArrow.SetActive(false);
		uiTicketRichPriceArrow.SetActive(false);
		uiTicketCargoPriceArrow.SetActive(false);
		uiConnectionArrow.SetActive(false);
		uiShopArrow.SetActive(false);
		uiCompetitionPanelHighlight.SetActive(false);
		uiEventsHighlight.SetActive(false);
		uiCountryLicenceArrow.SetActive(false);
		uiRerouteArrow.SetActive(false);
	}
	
	/// <summary>
	/// Write order must match Load exactly: two flags, goalPanelVisible, vehicleRepairedCount, then
	/// the step as Int32.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(priceChangeTutorial);
		writer.Write(overhaulTutorial);
		writer.Write(goalPanelVisible);
		writer.Write(vehicleRepairedCount);
		writer.Write((int)currentStep);
	}
	
	/// <summary>
	/// Must be called before this component's Start, which consumes the stream and closes it.
	/// </summary>
	public static void SetLoadStream(MemoryStream memoryStream) {
		Tutorial.memoryStream = memoryStream;
	}
	
	/// <summary>
	/// Reads in Save's order, then resumes at the first step of the group the saved step belongs
	/// to, because in-step UI state such as selection, drags or open windows is not saved. For
	/// example, a save made in DropVehicleOnDepot resumes at GrabVehicle. Steps of the first part
	/// reapply TutorialMission1Setting before resuming.
	/// </summary>
	void Load(BinaryReader reader) {
		priceChangeTutorial = reader.ReadBoolean();
		overhaulTutorial = reader.ReadBoolean();
		goalPanelVisible = reader.ReadBoolean();
		vehicleRepairedCount = reader.ReadInt32();
		currentStep = (Step)reader.ReadInt32();
		switch (currentStep)
		{
			case Step.Welcome:
				TutorialMission1Setting();
				StepWelcome();
				break;
			
			case Step.SelectFirstConnectionCity:
			case Step.PressCreateConnection:
			case Step.SelectSecondConnectionCity:
			case Step.FinishCreatingConnection:
				TutorialMission1Setting();
				StepSelectFirstConnectionCity();
				break;
			
			case Step.OpenShop:
				TutorialMission1Setting();
				StepOpenShop();
				break;
			
			case Step.StartDraggingVehicle:
			case Step.DropVehicleOnConnection:
				TutorialMission1Setting();
				StepStartDraggingVehicle();
				break;

			case Step.AssigningBusToConnectionCompleted:
				TutorialMission1Setting();
				StepAssigningBusToConnectionCompleted();
				break;

			case Step.SelectDepotCity:
			case Step.BuyDepot:
				TutorialMission1Setting();
				StepSelectDepotCity();
				break;

			case Step.GrabVehicle:
			case Step.DropVehicleOnDepot:
				TutorialMission1Setting();
				StepGrabVehicle();
				break;

			case Step.WaitVehicleForRepair:
				TutorialMission1Setting();
				StepWaitVehicleForRepair();
				break;

			case Step.OpenDepot:
			case Step.SendVehicleBackToConnection:
				TutorialMission1Setting();
				StepOpenDepot();
				break;

			case Step.WaitTutorial2:
				StepWaitTutorial2();
				break;

			case Step.OpenDepotForOverhaul:
			case Step.Overhaul:
				StepOpenDepotForOverhaul();
				break;

			case Step.SelectVehicleForPriceChange:
			case Step.ChangePrice:
				StepSelectVehicleForPriceChange();
				break;

			case Step.SelectVehicleForFeedbackView:
			case Step.OpenVehicleWindowForFeedbackView:
			case Step.OpenFeedbackTab:
				StepSelectVehicleForFeedbackView();
				break;
				
			case Step.PassengerFeedback:
				StepPassengerFeedback();
				break;
				
			case Step.WaitTutorial3:
				StepWaitTutorial3();
				break;
				
			case Step.OpenManagers:
			case Step.BuyManagerOffice:
				StepOpenManagers();
				break;
				
			case Step.StartDraggingVehicleForManager:
			case Step.DropVehicleOnManager:
				StepStartDraggingVehicleForManager();
				break;
				
			case Step.ManagersSumary:
				StepManagersSumary();
				break;
				
			case Step.SelectCountry:
			case Step.BuyCountry:
				StepSelectCountry();
				break;
				
			case Step.BuyCountrySumary:
				StepBuyCountrySumary();
				break;
				
			case Step.WaitDriversStrike:
				StepWaitDriversStrike();
				break;
				
			case Step.DriversArrow:
			case Step.DriversStrike:
				StepDriversArrow();
				break;
				
			case Step.Finished:
				gameObject.SetActive(false);
				break;
		}
		// Shows the goal panel again after a load when the first part had already finished.
		if (goalPanelVisible)
			HUD.Instance.ShowGoalPanel();
	}
}
