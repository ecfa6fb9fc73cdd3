/*
 * Runs the bottom HUD panel for one selected station: it shows the station's depot, hangar, hub
 * and route-creation controls with hints that say why each is available or not, and lists the
 * vehicles held in the player's own depots there. Setup assigns the station, and the Initialize
 * and Shutdown overrides add and remove handlers on the station, its depots, the player, key
 * bindings and language changes. Depot and unlock events re-run the matching Update methods, which
 * only set visibility, interactability and hints. Button, toggle and drop handlers pass the work
 * to WorldView or HUD, and Update refreshes depot highlights and reads keyboard shortcuts every
 * frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StationBottomPanel : InitBehaviour
{
	[SerializeField]
	private ItemDepotBottomPanel uiItemDepotPrototype;

	[SerializeField]
	private MovingTextRight uiTitle;

	[SerializeField]
	private IconButton uiRoadDepot;

	[SerializeField]
	private IconButton uiRoadDepotBuild;

	[SerializeField]
	private GameObject uiHintOpenRoadDepot;

	[SerializeField]
	private GameObject uiHintOpponentRoadDepot;

	[SerializeField]
	private GameObject uiHintNoRoads;

	[SerializeField]
	private GameObject uiHintBuildRoadDepot;

	[SerializeField]
	private IconButton uiRailDepot;

	[SerializeField]
	private IconButton uiRailDepotBuild;

	[SerializeField]
	private GameObject uiHintOpenRailDepot;

	[SerializeField]
	private GameObject uiHintOpponentRailDepot;

	[SerializeField]
	private GameObject uiHintNoRails;

	[SerializeField]
	private GameObject uiHintNoRailLicence;

	[SerializeField]
	private GameObject uiHintBuildRailDepot;

	[SerializeField]
	private IconButton uiHangar;

	[SerializeField]
	private IconButton uiHangarBuild;

	[SerializeField]
	private GameObject uiHintOpenHangar;

	[SerializeField]
	private GameObject uiHintOpponentHangar;

	[SerializeField]
	private GameObject uiHintNoAirport;

	[SerializeField]
	private GameObject uiHintNoAirLicence;

	[SerializeField]
	private GameObject uiHintBuildHangar;

	[SerializeField]
	private IconToggle uiCreateRoadConnection;

	[SerializeField]
	private IconToggle uiCreateRailConnection;

	[SerializeField]
	private IconToggle uiCreateAirConnection;

	[SerializeField]
	private GameObject uiHintCreateRoadConnection;

	[SerializeField]
	private GameObject uiHintNoRoadConnection;

	[SerializeField]
	private GameObject uiHintCreateRailConnection;

	[SerializeField]
	private GameObject uiHintNoRailsConnection;

	[SerializeField]
	private GameObject uiHintNoRailLicenceConnection;

	[SerializeField]
	private GameObject uiHintCreateAirConnection;

	[SerializeField]
	private GameObject uiHintNoAirportConnection;

	[SerializeField]
	private GameObject uiHintNoAirLicenceConnection;

	[SerializeField]
	private Text uiRoadDepotPrice;

	[SerializeField]
	private Text uiRailDepotPrice;

	[SerializeField]
	private Text uiHangarPrice;

	[SerializeField]
	private RectTransform uiVehicleList;

	[SerializeField]
	private ScrollRect uiScrollRect;

	[SerializeField]
	private GameObject uiLeftArrow;

	[SerializeField]
	private GameObject uiRightArrow;

	[SerializeField]
	private GameObject uiRoadDepotHighlight;

	[SerializeField]
	private GameObject uiRailDepotHighlight;

	[SerializeField]
	private GameObject uiHangarHighlight;

	[SerializeField]
	private Text uiCreateRoadRouteHint;

	[SerializeField]
	private Text uiCreateRailRouteHint;

	[SerializeField]
	private Text uiCreateAirRouteHint;

	[SerializeField]
	private Text uiBuildRoadDepotHint;

	[SerializeField]
	private Text uiBuildRailDepotHint;

	[SerializeField]
	private Text uiBuildAirDepotHint;

	[SerializeField]
	private Text uiOpenRoadDepotHint;

	[SerializeField]
	private Text uiOpenRailDepotHint;

	[SerializeField]
	private Text uiOpenAirDepotHint;

	[SerializeField]
	private IconButton uiOpenRoadSubsidiary;

	[SerializeField]
	private IconButton uiBuildRoadSubsidiary;

	[SerializeField]
	private IconButton uiOpenRailSubsidiary;

	[SerializeField]
	private IconButton uiBuildRailSubsidiary;

	[SerializeField]
	private IconButton uiOpenAirSubsidiary;

	[SerializeField]
	private IconButton uiBuildAirSubsidiary;

	[SerializeField]
	private Text uiRoadSubsidiaryHintText;

	[SerializeField]
	private Text uiRailSubsidiaryHintText;

	[SerializeField]
	private Text uiAirSubsidiaryHintText;

	[SerializeField]
	private IconButton uiOpenHub;

	[SerializeField]
	private IconButton uiBuildHub;

	[SerializeField]
	private Text uiHubHintText;

	/// <summary>
	/// The road depot whose vehicle events this panel subscribes to and whose highlight Update
	/// refreshes. Initialize sets it only when the player owns the depot, but
	/// UpdateRoadDepotCallbacks stores any depot it receives, so Update also checks the owner.
	/// </summary>
	private Depot roadDepot;

	private Depot railDepot;

	private Depot hangar;

	public Station Station { get; private set; }

	/// <summary>
	/// External gate set through SetRoadDepotEnabled. It only narrows when the build button can be
	/// used, together with Station.HasRoads, and does not affect an existing depot.
	/// </summary>
	private bool roadDepotEnabled = true;

	/// <summary>
	/// External gate set through SetRoadConnectionEnabled, combined with Station.HasRoads in
	/// UpdateRoadConnection. Rail and air have no such gate.
	/// </summary>
	private bool roadConnectionEnabled = true;

	/// <summary>
	/// Shows the panel only for a non-null station. Station is assigned between PreInit and
	/// PostInit, and both Shutdown and Initialize branch on Station, so with null most
	/// subscriptions are skipped and only the key-binding handler is added and removed.
	/// </summary>
	public void Setup(Station station)
	{
		gameObject.SetActive(station != null);
		PreInit();
		Station = station;
		PostInit();
	}

	protected override void Initialize()
	{
		// Shortcut hints are filled and the binding handler is added even with no station, which
		// matches the unconditional removal in Shutdown.
		UpdateShortcuts();
		KeyBindings.OnBindingsChanged += UpdateShortcuts;

		if (Station != null)
		{
			uiTitle.Text = TextDatabase.Translate(Station.Name);
			TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
			// Two handlers go on each depot event: one refreshes the buttons and hints, and the
			// other moves the vehicle-event subscription to the new depot.
			Station.OnRoadDepotSet += UpdateRoadDepot;
			Station.OnRailDepotSet += UpdateRailDepot;
			Station.OnHangarSet += UpdateHangar;
			Station.OnRoadDepotSet += UpdateRoadDepotCallbacks;
			Station.OnRailDepotSet += UpdateRailDepotCallbacks;
			Station.OnHangarSet += UpdateHangarCallbacks;

			// The build, open, hub and subsidiary controls are put into their starting state here,
			// before any event has fired. Later changes arrive through the handlers added above.
			UpdateRoadConnection();
			UpdateRailConnection();
			UpdateAirConnection();
			UpdateRoadDepot(Station.RoadDepot);
			UpdateRailDepot(Station.RailDepot);
			UpdateHangar(Station.Hangar);
			UpdateSubsidiaries(null);
			UpdateHub(Station.Hub);

			// "N0" formats the cost with group separators and no decimals in the current culture,
			// so 25000 shows as 25,000 in English.
			uiRoadDepotPrice.text = Depot.CalcBuyingCost(TravelType.Road).ToString("N0");
			uiRailDepotPrice.text = Depot.CalcBuyingCost(TravelType.Rail).ToString("N0");
			uiHangarPrice.text = Depot.CalcBuyingCost(TravelType.Air).ToString("N0");
			uiRoadSubsidiaryHintText.text = GameData.Data.GetSubsidiaryData(TravelType.Road).Price.ToString("N0");
			uiRailSubsidiaryHintText.text = GameData.Data.GetSubsidiaryData(TravelType.Rail).Price.ToString("N0");
			uiAirSubsidiaryHintText.text = GameData.Data.GetSubsidiaryData(TravelType.Air).Price.ToString("N0");
			uiHubHintText.text = GameData.Data.Hub.BaseCost.ToString("N0");
			// Vehicle entries are listed only for depots the local player owns. Each existing
			// vehicle is added once here, and later additions and removals come through the depot
			// events.
			if (Station.RoadDepot != null && Station.RoadDepot.Player == WorldView.Instance.Player)
			{
				roadDepot = Station.RoadDepot;
				Station.RoadDepot.OnVehicleAdded += AddVehicle;
				Station.RoadDepot.OnVehicleRemoved += RemoveVehicle;
				foreach (var item in Station.RoadDepot.Vehicles)
				{
					AddVehicle(item);
				}
			}

			if (Station.RailDepot != null && Station.RailDepot.Player == WorldView.Instance.Player)
			{
				railDepot = Station.RailDepot;
				Station.RailDepot.OnVehicleAdded += AddVehicle;
				Station.RailDepot.OnVehicleRemoved += RemoveVehicle;
				foreach (var item in Station.RailDepot.Vehicles)
				{
					AddVehicle(item);
				}
			}

			if (Station.Hangar != null && Station.Hangar.Player == WorldView.Instance.Player)
			{
				hangar = Station.Hangar;
				Station.Hangar.OnVehicleAdded += AddVehicle;
				Station.Hangar.OnVehicleRemoved += RemoveVehicle;
				foreach (var item in Station.Hangar.Vehicles)
				{
					AddVehicle(item);
				}
			}

			WorldView.Instance.Player.OnRailsUnlocked += RailsUnlocked;
			WorldView.Instance.Player.OnAirUnlocked += AirUnlocked;

			WorldView.Instance.Player.OnSubsidiaryAdded += UpdateSubsidiaries;
			WorldView.Instance.Player.OnSubsidiaryRemoved += UpdateSubsidiaries;
			WorldView.Instance.Player.OnHubAdded += UpdateHub;
			WorldView.Instance.Player.OnHubRemoved += UpdateHub;

			// The scroll arrows are shown only once the existing vehicles have been added and the
			// list has at least one entry.
			uiLeftArrow.SetActive(uiVehicleList.childCount != 0);
			uiRightArrow.SetActive(uiVehicleList.childCount != 0);
		}
	}

	protected override void Shutdown()
	{
		KeyBindings.OnBindingsChanged -= UpdateShortcuts;

		if (Station != null)
		{
			TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
			Station.OnRoadDepotSet -= UpdateRoadDepot;
			Station.OnRailDepotSet -= UpdateRailDepot;
			Station.OnHangarSet -= UpdateHangar;
			Station.OnRoadDepotSet -= UpdateRoadDepotCallbacks;
			Station.OnRailDepotSet -= UpdateRailDepotCallbacks;
			Station.OnHangarSet -= UpdateHangarCallbacks;
			// Only the depot fields are unsubscribed, because those are the depots whose events
			// were added. Removing a handler that was never added to a C# event does nothing, so
			// depots the player does not own are harmless here.
			if (roadDepot != null)
			{
				roadDepot.OnVehicleAdded -= AddVehicle;
				roadDepot.OnVehicleRemoved -= RemoveVehicle;
			}
			if (railDepot != null)
			{
				railDepot.OnVehicleAdded -= AddVehicle;
				railDepot.OnVehicleRemoved -= RemoveVehicle;
			}
			if (hangar != null)
			{
				hangar.OnVehicleAdded -= AddVehicle;
				hangar.OnVehicleRemoved -= RemoveVehicle;
			}
			// Vehicle entries belong to this station. They are removed so the next station set
			// through Setup starts with an empty list.
			for (int i = 0; i < uiVehicleList.childCount; i++)
			{
				Destroy(uiVehicleList.GetChild(i).gameObject);
			}

			WorldView.Instance.Player.OnRailsUnlocked -= RailsUnlocked;
			WorldView.Instance.Player.OnAirUnlocked -= AirUnlocked;
			WorldView.Instance.Player.OnSubsidiaryAdded -= UpdateSubsidiaries;
			WorldView.Instance.Player.OnSubsidiaryRemoved -= UpdateSubsidiaries;
			WorldView.Instance.Player.OnHubAdded -= UpdateHub;
			WorldView.Instance.Player.OnHubRemoved -= UpdateHub;
		}
	}

	/// <summary>
	/// Each hint is the translated title, the current key for that action in parentheses and, for
	/// route hints, a translated description on the next line. The build and open hints for a depot
	/// type share one binding, because HandleInput uses a single key for both.
	/// </summary>
	private void UpdateShortcuts()
	{
		uiCreateRoadRouteHint.text = TextDatabase.Translate("hud.station.create_road_route.title") + " (" + KeyBindings.ToString(KeyBindings.CreateRoadRoute) + ")\n" + TextDatabase.Translate("hud.station.create_road_route.text");
		uiCreateRailRouteHint.text = TextDatabase.Translate("hud.station.create_rail_route.title") + " (" + KeyBindings.ToString(KeyBindings.CreateRailRoute) + ")\n" + TextDatabase.Translate("hud.station.create_rail_route.text");
		uiCreateAirRouteHint.text = TextDatabase.Translate("hud.station.create_air_route.title") + " (" + KeyBindings.ToString(KeyBindings.CreateAirRoute) + ")\n" + TextDatabase.Translate("hud.station.create_air_route.text");
		uiBuildRoadDepotHint.text = TextDatabase.Translate("hud.station.build_road_depot") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenRoadDepot) + ")";
		uiBuildRailDepotHint.text = TextDatabase.Translate("hud.station.build_rail_depot") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenRailDepot) + ")";
		uiBuildAirDepotHint.text = TextDatabase.Translate("hud.station.build_hangar") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenAirDepot) + ")";
		uiOpenRoadDepotHint.text = TextDatabase.Translate("hud.station.open_road_depot") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenRoadDepot) + ")";
		uiOpenRailDepotHint.text = TextDatabase.Translate("hud.station.open_rail_depot") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenRailDepot) + ")";
		uiOpenAirDepotHint.text = TextDatabase.Translate("hud.station.open_hangar") + " (" + KeyBindings.ToString(KeyBindings.BuildOpenAirDepot) + ")";
	}

	/// <summary>
	/// Runs on language change: the station name is translated again and the shortcut hints are
	/// rebuilt, because they contain translated text.
	/// </summary>
	private void UpdateTexts()
	{
		uiTitle.Text = TextDatabase.Translate(Station.Name);
		UpdateShortcuts();
	}

	/// <summary>
	/// A rail licence changes what the rail build button and the rail connection toggle allow, so
	/// both are refreshed from the station's current state.
	/// </summary>
	private void RailsUnlocked()
	{
		UpdateRailDepot(Station.RailDepot);
		UpdateRailConnection();
	}

	private void AirUnlocked()
	{
		UpdateHangar(Station.Hangar);
		UpdateAirConnection();
	}

	/// <summary>
	/// The toggle can be used only when the station has roads and the external gate is open. The
	/// hint explains a missing road, but not a closed gate.
	/// </summary>
	private void UpdateRoadConnection()
	{
		if (Station == null)
		{
			return;
		}

		uiCreateRoadConnection.interactable = Station.HasRoads && roadConnectionEnabled;
		if (!Station.HasRoads)
		{
			uiCreateRoadConnection.uiHint = uiHintNoRoadConnection;
		}
		else
		{
			uiCreateRoadConnection.uiHint = uiHintCreateRoadConnection;
		}
	}

	/// <summary>
	/// The hint is chosen in priority order: a station without rails shows the no-rails hint even
	/// when the licence is also missing, and the licence hint shows only when rails exist. The
	/// create hint shows only when both conditions hold, which is also when the toggle can be used.
	/// </summary>
	private void UpdateRailConnection()
	{
		uiCreateRailConnection.interactable = Station.HasRails && WorldView.Instance.Player.UnlockedRails;
		if (!Station.HasRails)
		{
			uiCreateRailConnection.uiHint = uiHintNoRailsConnection;
		}
		else if (!WorldView.Instance.Player.UnlockedRails)
		{
			uiCreateRailConnection.uiHint = uiHintNoRailLicenceConnection;
		}
		else
		{
			uiCreateRailConnection.uiHint = uiHintCreateRailConnection;
		}
	}

	private void UpdateAirConnection()
	{
		uiCreateAirConnection.interactable = Station.HasAirport && WorldView.Instance.Player.UnlockedAir;
		if (!Station.HasAirport)
		{
			uiCreateAirConnection.uiHint = uiHintNoAirportConnection;
		}
		else if (!WorldView.Instance.Player.UnlockedAir)
		{
			uiCreateAirConnection.uiHint = uiHintNoAirLicenceConnection;
		}
		else
		{
			uiCreateAirConnection.uiHint = uiHintCreateAirConnection;
		}
	}

	/// <summary>
	/// Has three states: a depot owned by the player shows the open button and hides the build
	/// button; a depot owned by someone else keeps the build button visible but disabled, with the
	/// opponent hint; no depot shows the build button, usable only with roads and the external
	/// gate, and hinted by whether roads exist.
	/// </summary>
	private void UpdateRoadDepot(Depot depot)
	{
		if (depot != null)
		{
			if (depot.Player == WorldView.Instance.Player)
			{
				uiRoadDepotBuild.gameObject.SetActive(false);
				uiRoadDepot.gameObject.SetActive(true);
				uiRoadDepotBuild.interactable = true;
				uiRoadDepotBuild.uiHint = uiHintOpenRoadDepot;
			}
			else
			{
				uiRoadDepotBuild.gameObject.SetActive(true);
				uiRoadDepot.gameObject.SetActive(false);
				uiRoadDepotBuild.interactable = false;
				uiRoadDepotBuild.uiHint = uiHintOpponentRoadDepot;
			}
		}
		else
		{
			uiRoadDepotBuild.gameObject.SetActive(true);
			uiRoadDepot.gameObject.SetActive(false);
			uiRoadDepotBuild.interactable = Station.HasRoads && roadDepotEnabled;
			if (!Station.HasRoads)
			{
				uiRoadDepotBuild.uiHint = uiHintNoRoads;
			}
			else
			{
				uiRoadDepotBuild.uiHint = uiHintBuildRoadDepot;
			}
		}
	}

	/// <summary>
	/// Follows the same three states as the road depot. When no depot exists, the build button also
	/// needs the rail licence, and a missing rail takes priority over a missing licence in the
	/// hint.
	/// </summary>
	private void UpdateRailDepot(Depot depot)
	{
		if (depot != null)
		{
			if (depot.Player == WorldView.Instance.Player)
			{
				uiRailDepotBuild.gameObject.SetActive(false);
				uiRailDepot.gameObject.SetActive(true);
				uiRailDepotBuild.interactable = true;
				uiRailDepotBuild.uiHint = uiHintOpenRailDepot;
			}
			else
			{
				uiRailDepotBuild.gameObject.SetActive(true);
				uiRailDepot.gameObject.SetActive(false);
				uiRailDepotBuild.interactable = false;
				uiRailDepotBuild.uiHint = uiHintOpponentRailDepot;
			}
		}
		else
		{
			uiRailDepotBuild.gameObject.SetActive(true);
			uiRailDepot.gameObject.SetActive(false);
			uiRailDepotBuild.interactable = Station.HasRails && WorldView.Instance.Player.UnlockedRails;
			if (!Station.HasRails)
			{
				uiRailDepotBuild.uiHint = uiHintNoRails;
			}
			else if (!WorldView.Instance.Player.UnlockedRails)
			{
				uiRailDepotBuild.uiHint = uiHintNoRailLicence;
			}
			else
			{
				uiRailDepotBuild.uiHint = uiHintBuildRailDepot;
			}
		}
	}

	/// <summary>
	/// Follows the same three states for the hangar. Building needs both an airport and the air
	/// licence, with the no-airport hint taking priority over the licence hint.
	/// </summary>
	private void UpdateHangar(Depot depot)
	{
		if (depot != null)
		{
			if (depot.Player == WorldView.Instance.Player)
			{
				uiHangarBuild.gameObject.SetActive(false);
				uiHangar.gameObject.SetActive(true);
				uiHangarBuild.interactable = true;
				uiHangarBuild.uiHint = uiHintOpenHangar;
			}
			else
			{
				uiHangarBuild.gameObject.SetActive(true);
				uiHangar.gameObject.SetActive(false);
				uiHangarBuild.interactable = false;
				uiHangarBuild.uiHint = uiHintOpponentHangar;
			}
		}
		else
		{
			uiHangarBuild.gameObject.SetActive(true);
			uiHangar.gameObject.SetActive(false);
			uiHangarBuild.interactable = Station.HasAirport && WorldView.Instance.Player.UnlockedAir;
			if (!Station.HasAirport)
			{
				uiHangarBuild.uiHint = uiHintNoAirport;
			}
			else if (!WorldView.Instance.Player.UnlockedAir)
			{
				uiHangarBuild.uiHint = uiHintNoAirLicence;
			}
			else
			{
				uiHangarBuild.uiHint = uiHintBuildHangar;
			}
		}
	}

	/// <summary>
	/// Moves the vehicle-event subscription from the stored depot to the new one. Handlers are
	/// removed only when the old depot was the player's, because those are the only ones Initialize
	/// or this method would have subscribed to. The field takes the new depot even if an opponent
	/// owns it.
	/// </summary>
	private void UpdateRoadDepotCallbacks(Depot depot)
	{
		if (roadDepot != null && roadDepot.Player == WorldView.Instance.Player)
		{
			roadDepot.OnVehicleAdded -= AddVehicle;
			roadDepot.OnVehicleRemoved -= RemoveVehicle;
		}
		roadDepot = depot;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			depot.OnVehicleAdded += AddVehicle;
			depot.OnVehicleRemoved += RemoveVehicle;
		}
	}

	private void UpdateRailDepotCallbacks(Depot depot)
	{
		if (railDepot != null && railDepot.Player == WorldView.Instance.Player)
		{
			railDepot.OnVehicleAdded -= AddVehicle;
			railDepot.OnVehicleRemoved -= RemoveVehicle;
		}
		railDepot = depot;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			depot.OnVehicleAdded += AddVehicle;
			depot.OnVehicleRemoved += RemoveVehicle;
		}
	}

	private void UpdateHangarCallbacks(Depot depot)
	{
		if (hangar != null && hangar.Player == WorldView.Instance.Player)
		{
			hangar.OnVehicleAdded -= AddVehicle;
			hangar.OnVehicleRemoved -= RemoveVehicle;
		}
		hangar = depot;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			depot.OnVehicleAdded += AddVehicle;
			depot.OnVehicleRemoved += RemoveVehicle;
		}
	}

	/// <summary>
	/// Runs at start and on every subsidiary change the player makes. It hides all six subsidiary
	/// buttons whatever subsidiary is passed, so those controls never show on this panel.
	/// </summary>
	private void UpdateSubsidiaries(Subsidiary a)
	{
		uiOpenRoadSubsidiary.gameObject.SetActive(false);
		uiBuildRoadSubsidiary.gameObject.SetActive(false);
		uiOpenRailSubsidiary.gameObject.SetActive(false);
		uiBuildRailSubsidiary.gameObject.SetActive(false);
		uiOpenAirSubsidiary.gameObject.SetActive(false);
		uiBuildAirSubsidiary.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reads Station.Hub rather than the hub passed by the player event, so any hub change
	/// refreshes this station's state. In career mode hubs need the mission to allow them, and
	/// otherwise they are always allowed. The open and build buttons never show together.
	/// </summary>
	private void UpdateHub(Hub a)
	{
		bool allowed = !World.Instance.CareerMode || World.Instance.Mission.allowedHubs;
		uiOpenHub.gameObject.SetActive(Station.Hub != null && allowed);
		uiBuildHub.gameObject.SetActive(Station.Hub == null && allowed);
	}

	public void CreateRoadConnection()
	{
		WorldView.Instance.NewConnection(TravelType.Road, Station);
	}

	public void CreateRailConnection()
	{
		WorldView.Instance.NewConnection(TravelType.Rail, Station);
	}

	public void CreateAirConnection()
	{
		WorldView.Instance.NewConnection(TravelType.Air, Station);
	}

	/// <summary>
	/// Opens the depot window only for a depot the player owns; other clicks do nothing. Only the
	/// road depot reports to the tutorial, and the null-conditional call skips that when no
	/// tutorial instance exists.
	/// </summary>
	public void OpenRoadDepot()
	{
		var depot = Station.RoadDepot;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			Tutorial.Instance?.DepotOpened();
			HUD.Instance.ShowDepotWindow(depot);
		}
	}

	/// <summary>
	/// Shows a purchase confirmation only when the station has no road depot at all. The rail and
	/// air variants below also require the matching licence.
	/// </summary>
	public void BuyRoadDepot()
	{
		if (Station.RoadDepot == null)
		{
			HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Station);
		}
	}

	public void OpenRailDepot()
	{
		var depot = Station.RailDepot;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			HUD.Instance.ShowDepotWindow(depot);
		}
	}

	public void BuyRailDepot()
	{
		if (Station.RailDepot == null && WorldView.Instance.Player.UnlockedRails)
		{
			HUD.Instance.ShowBuyDepotMessageBox(TravelType.Rail, Station);
		}
	}

	public void OpenHangar()
	{
		var depot = Station.Hangar;
		if (depot != null && depot.Player == WorldView.Instance.Player)
		{
			HUD.Instance.ShowDepotWindow(depot);
		}
	}

	public void BuyHangar()
	{
		if (Station.Hangar == null && WorldView.Instance.Player.UnlockedAir)
		{
			HUD.Instance.ShowBuyDepotMessageBox(TravelType.Air, Station);
		}
	}

	/// <summary>
	/// Opens the first road subsidiary of the player whose countries include this station's
	/// country. The break stops a second window from opening when several subsidiaries match, and
	/// nothing opens when none match.
	/// </summary>
	public void OpenRoadSubsidiary()
	{
		foreach (var subsidiary in WorldView.Instance.Player.Subsidiaries)
		{
			if (subsidiary.TravelType == TravelType.Road)
			{
				if (subsidiary.Countries.Contains(Station.Country))
				{
					HUD.Instance.ShowSubsidiaryWindow(subsidiary);
					break;
				}
			}
		}
	}

	public void OpenRailSubsidiary()
	{
		foreach (var subsidiary in WorldView.Instance.Player.Subsidiaries)
		{
			if (subsidiary.TravelType == TravelType.Rail)
			{
				if (subsidiary.Countries.Contains(Station.Country))
				{
					HUD.Instance.ShowSubsidiaryWindow(subsidiary);
					break;
				}
			}
		}
	}

	public void OpenAirSubsidiary()
	{
		foreach (var subsidiary in WorldView.Instance.Player.Subsidiaries)
		{
			if (subsidiary.TravelType == TravelType.Air)
			{
				if (subsidiary.Countries.Contains(Station.Country))
				{
					HUD.Instance.ShowSubsidiaryWindow(subsidiary);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Asks HUD for a purchase confirmation for the station's country, with no check here on
	/// whether such a subsidiary already exists.
	/// </summary>
	public void BuildRoadSubsidiary()
	{
		HUD.Instance.ShowBuySubsidiaryMessageBox(TravelType.Road, Station.Country);
	}

	public void BuildRailSubsidiary()
	{
		HUD.Instance.ShowBuySubsidiaryMessageBox(TravelType.Rail, Station.Country);
	}

	public void BuildAirSubsidiary()
	{
		HUD.Instance.ShowBuySubsidiaryMessageBox(TravelType.Air, Station.Country);
	}

	public void OpenHub()
	{
		var hub = Station.Hub;
		if (hub != null && hub.Player == WorldView.Instance.Player)
		{
			HUD.Instance.ShowHubWindow(hub);
		}
	}

	public void BuildHub()
	{
		HUD.Instance.ShowBuyHubMessageBox(Station);
	}

	/// <summary>
	/// Handles a route toggle changing. The end handler is removed first, so a repeated call never
	/// subscribes it twice. When a toggle turns on, the other two are switched off before the
	/// handler is subscribed and the connection starts, so only one route mode stays on and any
	/// handling their change triggers runs first. When a toggle turns off, the pending connection
	/// is cancelled.
	/// </summary>
	private void CreateNewConnection(bool b, TravelType travelType, Toggle toggle)
	{
		WorldView.Instance.OnNewConnectionEnd -= EndNewConnection;
		if (b)
		{
			if (uiCreateRoadConnection != toggle && uiCreateRoadConnection.isOn)
			{
				uiCreateRoadConnection.isOn = false;
			}
			if (uiCreateRailConnection != toggle && uiCreateRailConnection.isOn)
			{
				uiCreateRailConnection.isOn = false;
			}
			if (uiCreateAirConnection != toggle && uiCreateAirConnection.isOn)
			{
				uiCreateAirConnection.isOn = false;
			}
			WorldView.Instance.OnNewConnectionEnd += EndNewConnection;
			WorldView.Instance.NewConnection(travelType, Station);
		}
		else
		{
			WorldView.Instance.CancelNewConnection();
		}
	}

	/// <summary>
	/// One-shot handler: it unsubscribes itself and turns off any toggle still on, so the toggles
	/// match WorldView once connection creation ends. The isOn checks avoid setting a toggle that
	/// is already off.
	/// </summary>
	private void EndNewConnection()
	{
		WorldView.Instance.OnNewConnectionEnd -= EndNewConnection;
		if (uiCreateRoadConnection.isOn)
		{
			uiCreateRoadConnection.isOn = false;
		}
		if (uiCreateRailConnection.isOn)
		{
			uiCreateRailConnection.isOn = false;
		}
		if (uiCreateAirConnection.isOn)
		{
			uiCreateAirConnection.isOn = false;
		}
	}

	public void NewRoadConnection(bool b)
	{
		CreateNewConnection(b, TravelType.Road, uiCreateRoadConnection);
	}

	public void NewRailConnection(bool b)
	{
		CreateNewConnection(b, TravelType.Rail, uiCreateRailConnection);
	}

	public void NewAirConnection(bool b)
	{
		CreateNewConnection(b, TravelType.Air, uiCreateAirConnection);
	}

	/// <summary>
	/// Called both while something is dragged over the panel and when it is dropped. data.accept
	/// marks the target as valid, and the action runs only when data.drop is set. A dragged vehicle
	/// is sent to the player's own depot of its travel type, and a dragged vehicle type is bought
	/// there. Anything else, or a missing or foreign depot, is left unaccepted.
	/// </summary>
	public void Drop(DropArea.DropEventData data)
	{
		if (Station == null)
		{
			return;
		}

		if (data.obj is Vehicle)
		{
			Vehicle vehicle = data.obj as Vehicle;
			switch (vehicle.TravelType)
			{
				case TravelType.Road:
					if (Station.RoadDepot != null && Station.RoadDepot.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.SendVehicleToDepot(vehicle, Station.RoadDepot);
						}
					}
					break;
				case TravelType.Rail:
					if (Station.RailDepot != null && Station.RailDepot.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.SendVehicleToDepot(vehicle, Station.RailDepot);
						}
					}
					break;
				case TravelType.Air:
					if (Station.Hangar != null && Station.Hangar.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.SendVehicleToDepot(vehicle, Station.Hangar);
						}
					}
					break;
			}
		}
		else if (data.obj is VehicleType)
		{
			VehicleType vehicle = data.obj as VehicleType;
			switch (vehicle.TravelType)
			{
				case TravelType.Road:
					if (Station.RoadDepot != null && Station.RoadDepot.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.BuyVehicle(vehicle, Station.RoadDepot);
						}
					}
					break;
				case TravelType.Rail:
					if (Station.RailDepot != null && Station.RailDepot.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.BuyVehicle(vehicle, Station.RailDepot);
						}
					}
					break;
				case TravelType.Air:
					if (Station.Hangar != null && Station.Hangar.Player == WorldView.Instance.Player)
					{
						data.accept = true;

						if (data.drop)
						{
							WorldView.Instance.BuyVehicle(vehicle, Station.Hangar);
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// The depot comes from this station by the vehicle's travel type, not from the depot that
	/// raised the event. A vehicle whose type has no depot at this station gets no entry.
	/// </summary>
	private void AddVehicle(Vehicle vehicle)
	{
		Depot depot = null;
		switch (vehicle.TravelType)
		{
			case TravelType.Road:
				depot = Station.RoadDepot;
				break;
			case TravelType.Rail:
				depot = Station.RailDepot;
				break;
			case TravelType.Air:
				depot = Station.Hangar;
				break;
		}
		if (depot != null)
		{
			Instantiate(uiItemDepotPrototype, uiVehicleList).Setup(vehicle, depot);
			uiLeftArrow.SetActive(uiVehicleList.childCount != 0);
			uiRightArrow.SetActive(uiVehicleList.childCount != 0);
		}
	}

	/// <summary>
	/// Finds the entry by comparing each child's vehicle and destroys only the first match. Nothing
	/// happens when the vehicle is not listed.
	/// </summary>
	private void RemoveVehicle(Vehicle vehicle)
	{
		for (int i = 0; i < uiVehicleList.childCount; i++)
		{
			if (uiVehicleList.GetChild(i).GetComponent<ItemDepotBottomPanel>().Vehicle == vehicle)
			{
				Destroy(uiVehicleList.GetChild(i).gameObject);
				break;
			}
		}
		uiLeftArrow.SetActive(uiVehicleList.childCount != 0);
		uiRightArrow.SetActive(uiVehicleList.childCount != 0);
	}

	/// <summary>
	/// Moves the view left by one item width. ScrollRect positions are normalized over the
	/// scrollable range, contentWidth - maskWidth, so the offset is itemWidth divided by that
	/// range. For example, with content 1000, mask 400 and item 120, the step is 120/600 = 0.2, so
	/// position 0.5 becomes 0.3. The guard skips content that already fits, where the range would
	/// be zero or negative. Clamp01 stops at either end.
	/// </summary>
	public void ScrollLeft()
	{
		float contentWidth = uiVehicleList.rect.width;
		float maskWidth = (uiScrollRect.transform as RectTransform).rect.width;
		if (contentWidth > maskWidth && uiVehicleList.childCount > 0)
		{
			float itemWidth = (uiVehicleList.GetChild(0) as RectTransform).rect.width;
			float normalizedOffset = uiScrollRect.horizontalNormalizedPosition - (itemWidth / (contentWidth - maskWidth));
			uiScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(normalizedOffset);
		}
	}

	/// <summary>
	/// Mirrors ScrollLeft: it adds the one-item step, so 0.9 plus 0.2 clamps to 1, the right end.
	/// The first child's width is used as the step for every item.
	/// </summary>
	public void ScrollRight()
	{
		float contentWidth = uiVehicleList.rect.width;
		float maskWidth = (uiScrollRect.transform as RectTransform).rect.width;
		if (contentWidth > maskWidth && uiVehicleList.childCount > 0)
		{
			float itemWidth = (uiVehicleList.GetChild(0) as RectTransform).rect.width;
			float normalizedOffset = uiScrollRect.horizontalNormalizedPosition + (itemWidth / (contentWidth - maskWidth));
			uiScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(normalizedOffset);
		}
	}

	/// <summary>
	/// Refreshes the road depot buttons at once when a station is set, so the new gate takes effect
	/// without waiting for a depot event.
	/// </summary>
	public void SetRoadDepotEnabled(bool enabled)
	{
		roadDepotEnabled = enabled;

		if (Station != null)
		{
			UpdateRoadDepot(Station.RoadDepot);
		}
	}

	public void SetRoadConnectionEnabled(bool enabled)
	{
		roadConnectionEnabled = enabled;
		UpdateRoadConnection();
	}

	/// <summary>
	/// The highlight flags are checked every frame, because repairs raise no event this panel
	/// listens to. A highlight shows only for a depot the player owns that holds a repaired
	/// vehicle.
	/// </summary>
	private void Update()
	{
		Player player = WorldView.Instance.Player;
		uiRoadDepotHighlight.SetActive(roadDepot != null && roadDepot.Player == player && roadDepot.ContainsRepairedVehicle());
		uiRailDepotHighlight.SetActive(railDepot != null && railDepot.Player == player && railDepot.ContainsRepairedVehicle());
		uiHangarHighlight.SetActive(hangar != null && hangar.Player == player && hangar.ContainsRepairedVehicle());

		if (Station != null)
		{
			HandleInput();
		}
	}

	/// <summary>
	/// Shortcuts are ignored while an input field has focus, so typing does not trigger them. They
	/// are also ignored while a message box, the in-game menu or the final screen is open.
	/// </summary>
	private void HandleInput()
	{
		if (EventSystem.current.currentSelectedGameObject != null &&
			EventSystem.current.currentSelectedGameObject.TryGetComponent(out InputField inputField))
		{
			return;
		}

		if (HUD.Instance.IsMessageBox || HUD.Instance.IsIngameMenu || WorldView.Instance.IsFinalScreen())
		{
			return;
		}

		// Route shortcuts only turn on a toggle that can be used, going through the same control a
		// click would. Pressing a key again does not turn the toggle off.
		if (Input.GetKeyDown(KeyBindings.CreateRoadRoute))
		{
			if (uiCreateRoadConnection.IsInteractable())
			{
				uiCreateRoadConnection.isOn = true;
			}
		}
		if (Input.GetKeyDown(KeyBindings.CreateRailRoute))
		{
			if (uiCreateRailConnection.IsInteractable())
			{
				uiCreateRailConnection.isOn = true;
			}
		}
		if (Input.GetKeyDown(KeyBindings.CreateAirRoute))
		{
			if (uiCreateAirConnection.IsInteractable())
			{
				uiCreateAirConnection.isOn = true;
			}
		}

		// One key serves both build and open. The build button is tried first and the open button
		// only when the build button cannot be used. The button's own click listeners run, so the
		// key behaves like a click.
		if (Input.GetKeyDown(KeyBindings.BuildOpenRoadDepot))
		{
			if (uiRoadDepotBuild.IsInteractable())
			{
				uiRoadDepotBuild.onClick?.Invoke();
			}
			else if (uiRoadDepot.IsInteractable())
			{
				uiRoadDepot.onClick?.Invoke();
			}
		}
		if (Input.GetKeyDown(KeyBindings.BuildOpenRailDepot))
		{
			if (uiRailDepotBuild.IsInteractable())
			{
				uiRailDepotBuild.onClick?.Invoke();
			}
			else if (uiRailDepot.IsInteractable())
			{
				uiRailDepot.onClick?.Invoke();
			}
		}
		if (Input.GetKeyDown(KeyBindings.BuildOpenAirDepot))
		{
			if (uiHangarBuild.IsInteractable())
			{
				uiHangarBuild.onClick?.Invoke();
			}
			else if (uiHangar.IsInteractable())
			{
				uiHangar.onClick?.Invoke();
			}
		}
	}
}
