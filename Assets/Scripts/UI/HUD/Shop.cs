/*
 * Builds the vehicle shop. Shop creates one ItemShop card per vehicle type from the game data,
 * files it under the road, rail or air list, and shows licence panels in place of the rail and air
 * lists until the player owns those licences. Each card fills itself from its VehicleType in Init.
 * It then listens to money, connection and depot events so its overlay and buy button follow
 * affordability and route availability. Buying opens a popup of the player's matching connections,
 * while dragging hands the vehicle type to the drag item. In career mode, types unlocked by a
 * later mission are hidden and drawn locked.
 */
#pragma warning disable CS0649

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using DG.Tweening;

/// <summary>
/// One shop card. Init must run before any other member, because every handler reads VehicleType.
/// </summary>
public class ItemShop : MonoBehaviour
{
    public VehicleType VehicleType { get; private set; }

    [SerializeField] private Image uiImage;

    [SerializeField] private GameObject uiPeoplePoorCargo;
    [SerializeField] private GameObject uiPeoplePoorComfort;
    [SerializeField] private GameObject uiPeoplePoorCapacity;
    [SerializeField] private GameObject uiCargoCapacity;
    [SerializeField] private GameObject uiPeopleRich;

    [SerializeField] private Stars uiComfort2;
    [SerializeField] private Stars uiComfort1;

    [SerializeField] private Text uiCapacityCargo;
    [SerializeField] private Text uiCapacity2;
    [SerializeField] private Text uiCapacity1;

    [SerializeField] private Text uiSpeed;
    [SerializeField] private Text uiConsumption;

    [SerializeField] private Text uiPrice;

    [SerializeField] private Text uiHP;

    [SerializeField] private GameObject uiOverlay;

    [SerializeField] private IconButton uiBuyButton;
    [SerializeField] private Text uiBuyButtonHint;
    [SerializeField] private Text uiDescriptionHint;
    [SerializeField] private GameObject uiTutorialArrow;
    [SerializeField] private GameObject uiTutorialGlow;

    [SerializeField] private Text uiLockText;
    [SerializeField] private Image uiLock;

    [SerializeField] private GameObject uiStats;

    [SerializeField] private Sprite newVehicleSprite;

    /// <summary>
    /// Set once in Init; CheckLock and UpdateOverlay compute the same condition again instead of
    /// reading this field.
    /// </summary>
    private bool locked = true;
    /// <summary>
    /// Starts true, and UpdateBuyButton changes the hint only when the route state differs. If a
    /// matching route exists on the first call, the hint keeps the prefab's text.
    /// </summary>
    private bool hasDepotOrConnection = true;

    public void Init(VehicleType vehicleType)
    {
        VehicleType = vehicleType;
        uiImage.sprite = vehicleType.SmallSprite;
        uiImage.SetNativeSize();

        // Capacity2 feeds both the passenger and the cargo capacity texts. The Cargo flag further
        // down chooses which of the two groups is shown.
        uiPeoplePoorCargo.SetActive(vehicleType.Capacity2 > 0);
        uiPeopleRich.SetActive(vehicleType.Capacity1 > 0);

        uiComfort2.SetStarCount(vehicleType.Comfort2, vehicleType.Comfort2);
        uiComfort1.SetStarCount(vehicleType.Comfort1, vehicleType.Comfort1);

        uiCapacity2.text = vehicleType.Capacity2.ToString();
        uiCapacityCargo.text = vehicleType.Capacity2.ToString();
        uiCapacity1.text = vehicleType.Capacity1.ToString();
        uiSpeed.text = vehicleType.Speed.ToString();
        uiConsumption.text = vehicleType.FuelConsumption.ToString();
        uiPrice.text = vehicleType.Price.ToString("N0");
        uiHP.text = vehicleType.HP.ToString("N0");

        uiDescriptionHint.text = TextDatabase.Translate(VehicleType.Description);

        uiPeoplePoorComfort.SetActive(!vehicleType.Cargo);
        uiPeoplePoorCapacity.SetActive(!vehicleType.Cargo);
        uiCargoCapacity.SetActive(vehicleType.Cargo);

        // Any money change re-checks affordability for the overlay and the buy button.
        WorldView.Instance.Player.OnMoneyChange += (long totalMoney, long change, Vector2? position) =>
            { UpdateOverlay(); };

        // Locked in career mode when the unlock mission is above the current mission index, for
        // example unlockMission 3 while on mission 2.
        locked = World.Instance.CareerMode && (VehicleType.unlockMission > World.Instance.MissionIndex);

        if(locked)
            gameObject.SetActive(false);

        // This runs after the lock check and overrides it. A tutorial bus shows only in career
        // mission 0, whatever its lock state.
        if(vehicleType.TutorialBus)
            gameObject.SetActive(World.Instance.CareerMode && World.Instance.MissionIndex == 0);

        UpdateBuyButton();

        CheckLock();

        // Adding or removing a connection or depot can change route availability, so each of these
        // events re-runs UpdateBuyButton.
        World.Instance.OnConnectionAdded += (Connection _, bool isNew) => 
            { UpdateBuyButton(); };
        World.Instance.OnConnectionRemoved += (Connection _) => 
            { UpdateBuyButton(); };
        World.Instance.OnDepotAdded += (Depot _, bool isNew) => 
            { UpdateBuyButton(); };
        World.Instance.OnDepotRemoved += (Depot _) => 
            { UpdateBuyButton(); };
    }

    /// <summary>
    /// A route counts as available when any ConnectionView in the world view has this travel type.
    /// The local variable shadows the field so a change can be detected, and the hint and overlay
    /// are updated only on a change.
    /// </summary>
    void UpdateBuyButton()
    {
        bool hasDepotOrConnection = false;
        foreach (ConnectionView connectionView in WorldView.Instance.ConnectionViews)
        {
            if (connectionView.Connection.TravelType == VehicleType.TravelType)
            {
                hasDepotOrConnection = true;
                break;
            }
        }
        if (this.hasDepotOrConnection != hasDepotOrConnection)
        {
            this.hasDepotOrConnection = hasDepotOrConnection;
            uiBuyButtonHint.text = TextDatabase.Translate(hasDepotOrConnection ? "shop.item.buy" : "shop.item.no_route");
            UpdateOverlay();
        }
    }

    public void Drag(DragItem.Item item)
    {
        item.item = VehicleType;

        // The tutorial is told only during an actual drag. The null-conditional call skips it when
        // no Tutorial instance exists.
        if(item.drag)
            Tutorial.Instance?.StartDraggingVehicleType();
    }

    public void Buy()
    {
        PopupWindow popup = HUD.Instance.ShowPopup();

        // Only the viewing player's connections with a matching travel type are offered. Each
        // popup entry captures its own connection, since a foreach variable is fresh on every
        // iteration.
        foreach (Connection connection in World.Instance.Connections)
        {
            if (connection.Player == WorldView.Instance.Player && connection.TravelType == VehicleType.TravelType)
                popup.Add(WorldView.Instance.GetConnectionTypeIcon(connection), GenerateConnectionName(connection), () =>
                {
                    WorldView.Instance.BuyVehicle(VehicleType, connection);
                    Tutorial.Instance?.VehicleDroppedOnConnection();
                });
        }
    }

    /// <summary>
    /// Joins translated station names with " - ", giving for example A - B - C. Stations[0] is read
    /// directly, so at least one station is expected.
    /// </summary>
    private string GenerateConnectionName(Connection connection)
    {
        string str = TextDatabase.Translate(connection.Stations[0].Name);
        for (int i = 1; i < connection.Stations.Count; i++)
        {
            str += " - ";
            str += TextDatabase.Translate(connection.Stations[i].Name);
        }

        return str;
    }

    public void SetTutorialArrowVisible(bool b)
    {
        uiTutorialArrow.SetActive(b);
        uiTutorialGlow.SetActive(b);
    }

    private void CheckLock()
    {
        // Same condition as in Init; this sets only the lock visuals and the stats panel.
        bool locked = World.Instance.CareerMode && (VehicleType.unlockMission > World.Instance.MissionIndex);

        uiLock.gameObject.SetActive(locked);
        uiLockText.gameObject.SetActive(locked);

        uiStats.SetActive(!locked);

        UpdateOverlay();
    }

    private void UpdateOverlay()
    {
        // The overlay shows when the price exceeds the player's money or the type is
        // career-locked. The buy button also needs a route, and during the tutorial it is hidden
        // outright.
        bool overlayActive = WorldView.Instance.Player.Money < VehicleType.Price || (World.Instance.CareerMode && (VehicleType.unlockMission > World.Instance.MissionIndex));

        uiOverlay.SetActive(overlayActive);

        uiBuyButton.interactable = !overlayActive && hasDepotOrConnection && !World.Instance.IsTutorial;
        uiBuyButton.gameObject.SetActive(!World.Instance.IsTutorial);
    }
}

public class Shop : MonoBehaviour
{
    [SerializeField] private ItemShop itemShopPrototype;
    [SerializeField] private Transform busTruckList;
    [SerializeField] private Transform trainList;
    [SerializeField] private Transform planeList;
    

    [SerializeField] private GameObject uiTrainLicence;
    [SerializeField] private GameObject uiTrainList;
    [SerializeField] private GameObject uiPlaneLicence;
    [SerializeField] private GameObject uiPlaneList;

    [SerializeField] private TabToggle uiTrainTab;
    [SerializeField] private TabToggle uiPlaneTab;


    [SerializeField] private AudioSource buyLicence;

    private void Start()
    {
        foreach (VehicleType vehicleType in GameData.Data.Vehicles.Vehicles)
        {
            // Cargo vehicle types are skipped unless the game settings allow cargo.
            if (World.Instance.GameSettings.allowedCargo || !vehicleType.Cargo)
            {
                // A travel type other than road, rail or air leaves parent null, so that card gets
                // no list parent.
                Transform parent = null;
                switch (vehicleType.TravelType)
                {
                    case TravelType.Road:
                        parent = busTruckList;
                        break;
                    case TravelType.Rail:
                        parent = trainList;
                        break;
                    case TravelType.Air:
                        parent = planeList;
                        break;
                }

                ItemShop item = Instantiate(itemShopPrototype);
                // Passing false keeps the prototype's local layout values under the list instead
                // of its world position.
                item.transform.SetParent(parent, false);
                item.Init(vehicleType);
            }
        }

        // These events switch the licence panels. UnlockTrains and UnlockPlanes only play the
        // sound or show the error.
        WorldView.Instance.Player.OnRailsUnlocked += UpdateUnlockTrains;
        WorldView.Instance.Player.OnAirUnlocked += UpdateUnlockPlanes;

        uiTrainTab.interactable = World.Instance.GameSettings.allowedTrains;
        uiPlaneTab.interactable = World.Instance.GameSettings.allowedPlanes;
        
        // The {value} placeholder in the translated text is replaced by the licence cost with
        // thousands separators.
        uiTrainLicence.GetComponentInChildren<Text>().text = TextDatabase.Translate("shop.no_rail_licence").Replace("{value}", GameData.Data.TrainsLicenceCost.ToString("N0"));
        uiPlaneLicence.GetComponentInChildren<Text>().text = TextDatabase.Translate("shop.no_air_licence").Replace("{value}", GameData.Data.PlanesLicenceCost.ToString("N0"));
        
        // Initial sync, so a licence the player already owns shows its list at once.
        UpdateUnlockTrains();
        UpdateUnlockPlanes();
    }

    public void SetTutorialArrowVisible(bool visible)
    {
        // Targets the first card under the road list, which is the first road type Start created.
        busTruckList.GetChild(0).GetComponent<ItemShop>().SetTutorialArrowVisible(visible);
    }

    public void UnlockTrains()
    {
        // The World call decides success, and false shows the no-money error. The rail list itself
        // is switched by UpdateUnlockTrains through the OnRailsUnlocked subscription.
        if(World.Instance.BuyTrainsLicence(WorldView.Instance.Player))
        {
            buyLicence.Play();
        }
        else
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public void UnlockPlanes()
    {
        if(World.Instance.BuyPlanesLicence(WorldView.Instance.Player))
        {
            buyLicence.Play();
        }
        else
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    private void UpdateUnlockTrains()
    {
        Player player = WorldView.Instance.Player;

        // The licence panel and the list are exact opposites, so exactly one of them is active.
        uiTrainLicence.SetActive(!player.UnlockedRails);
        uiTrainList.SetActive(player.UnlockedRails);
    }

    private void UpdateUnlockPlanes()
    {
        Player player = WorldView.Instance.Player;

        uiPlaneLicence.SetActive(!player.UnlockedAir);
        uiPlaneList.SetActive(player.UnlockedAir);
    }
}
