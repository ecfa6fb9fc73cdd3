/*
 * Window for another vehicle that offers three paid actions against it: damaging it, crashing it
 * and closing its road. Setup stores the vehicle between PreInit and PostInit. Initialize fills in
 * the travel-type icon and the prices, shows each action as locked or available, and subscribes to
 * vehicle and world events that toggle the action buttons or destroy the window. Shutdown removes
 * those same subscriptions. The public methods pass the vehicle to WorldView, which moves the
 * camera or carries out the action.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CompetitionVehicleWindow : InitBehaviour
{
    [SerializeField] Image uiWindowIcon;
    [SerializeField] Sprite busIcon;
    [SerializeField] Sprite trainIcon;
    [SerializeField] Sprite planeIcon;
    [Space]
    [SerializeField] Image uiDamageVehicleIcon;
    [SerializeField] Image uiDamageVehicleLock;
    [SerializeField] Text uiDamageVehicleLockText;
    [SerializeField] GameObject uiDamageVehicleDetail;
    [SerializeField] Text uiDamageVehicleDesc;
    [SerializeField] Text uiDamageVehiclePrice;
    [SerializeField] Button uiDamageVehicleButton;
    [Space]
    [SerializeField] Image uiCrashVehicleIcon;
    [SerializeField] Image uiCrashVehicleLock;
    [SerializeField] Text uiCrashVehicleLockText;
    [SerializeField] GameObject uiCrashVehicleDetail;
    [SerializeField] Text uiCrashVehicleDesc;
    [SerializeField] Text uiCrashVehiclePrice;
    [SerializeField] Button uiCrashVehicleButton;
    [Space]
    [SerializeField] Image uiCloseRoadIcon;
    [SerializeField] Image uiCloseRoadLock;
    [SerializeField] Text uiCloseRoadLockText;
    [SerializeField] GameObject uiCloseRoadDetail;
    [SerializeField] Text uiCloseRoadDesc;
    [SerializeField] Text uiCloseRoadPrice;
    [SerializeField] Button uiCloseRoadButton;
    [Space]
    [SerializeField] GameObject uiCloseRoad;

    public Vehicle Vehicle { get; private set; }

    public void Setup(Vehicle vehicle)
    {
        PreInit();

        Vehicle = vehicle;

        PostInit();
    }

    protected override void Initialize()
    {
        // Vehicle is used without a null check, so Setup must have supplied one. Any other travel
        // type leaves the icon as it was set in the scene.
        switch (Vehicle.TravelType)
        {
            case TravelType.Road: uiWindowIcon.sprite = busIcon; break;
            case TravelType.Rail: uiWindowIcon.sprite = trainIcon; break;
            case TravelType.Air: uiWindowIcon.sprite = planeIcon; break;
        }

        DirtyActions dirtyActions = GameData.Data.DirtyActions;

        DamageVehicle damageVehicle = dirtyActions.DamageVehicle;
        // The price scales with the vehicle type's price. A factor of 0.5 on a price of 20000
        // shows 10,000, rounded to whole units with the current culture's grouping.
        uiDamageVehiclePrice.text = (damageVehicle.PriceFactor * Vehicle.VehicleType.Price).ToString("N0");

        CrashVehicle crashVehicle = dirtyActions.CrashVehicle;
        uiCrashVehiclePrice.text = (crashVehicle.PriceFactor * Vehicle.VehicleType.Price).ToString("N0");

        CloseRoad closeRoad = dirtyActions.CloseRoad;
        // Closing a road has a fixed price that does not depend on the vehicle.
        uiCloseRoadPrice.text = closeRoad.Price.ToString("N0");

        CheckDamageVehicle();
        CheckCrashVehicle();
        CheckCloseRoad();

        Vehicle.OnDirtyActionAdded += DisableDirtyActionButton;
        Vehicle.OnDirtyActionRemoved += EnableDirtyActionButton;
        Vehicle.OnVisibilityChanged += DestroyIfNotVisible;
        // Air vehicles have no road to close, so that row is hidden for them.
        uiCloseRoad.SetActive(Vehicle.TravelType != TravelType.Air);

        World.Instance.OnVehicleRemoved += DestroyWindow;
    }

    protected override void Shutdown()
    {
        Vehicle.OnDirtyActionAdded -= DisableDirtyActionButton;
        Vehicle.OnDirtyActionRemoved -= EnableDirtyActionButton;
        Vehicle.OnVisibilityChanged -= DestroyIfNotVisible;

        World.Instance.OnVehicleRemoved -= DestroyWindow;
    }

    void DisableDirtyActionButton(Player player, ScriptableObject dirtyAction)
    {
        // Only actions by this view's own player disable the buttons, and other players' actions
        // on the same vehicle are ignored. The action is matched by reference against the three
        // DirtyActions assets.
        if (player != WorldView.Instance.Player) return;

        if (dirtyAction == GameData.Data.DirtyActions.DamageVehicle) uiDamageVehicleButton.interactable = false;
        if (dirtyAction == GameData.Data.DirtyActions.CrashVehicle) uiCrashVehicleButton.interactable = false;
        if (dirtyAction == GameData.Data.DirtyActions.CloseRoad) uiCloseRoadButton.interactable = false;
    }

    void EnableDirtyActionButton(Player player, ScriptableObject dirtyAction)
    {
        // This mirrors DisableDirtyActionButton and re-enables the matching button once the local
        // player's action is removed.
        if (player != WorldView.Instance.Player) return;

        if (dirtyAction == GameData.Data.DirtyActions.DamageVehicle) uiDamageVehicleButton.interactable = true;
        if (dirtyAction == GameData.Data.DirtyActions.CrashVehicle) uiCrashVehicleButton.interactable = true;
        if (dirtyAction == GameData.Data.DirtyActions.CloseRoad) uiCloseRoadButton.interactable = true;
    }

    void DestroyWindow(Vehicle vehicle)
    {
        // The world reports every removed vehicle, so only the one shown here closes the window.
        if (vehicle == Vehicle) Destroy(gameObject);
    }

    void DestroyIfNotVisible(bool visible)
    {
        if (!visible) Destroy(gameObject);
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(Vehicle.Position);
    }

    public void DamageVehicle()
    {
        WorldView.Instance.DamageVehicle(Vehicle);
    }

    public void CrashVehicle()
    {
        WorldView.Instance.CrashVehicle(Vehicle);
    }

    public void CloseRoad()
    {
        WorldView.Instance.CloseRoad(Vehicle);
    }

    void CheckDamageVehicle()
    {
        // An action is locked only in career mode, while its unlock mission is at or above the
        // current mission index. With unlockMission 3, missions 0 to 3 are locked and mission 4
        // unlocks it. Outside career mode it is never locked.
        bool locked = World.Instance.CareerMode && GameData.Data.DirtyActions.DamageVehicle.unlockMission >= World.Instance.MissionIndex;

        // A locked action shows a half-transparent icon with its lock and lock text, and hides its
        // detail object.
        uiDamageVehicleIcon.color = locked ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f);
        uiDamageVehicleLock.gameObject.SetActive(locked);
        uiDamageVehicleLockText.gameObject.SetActive(locked);
        uiDamageVehicleDetail.gameObject.SetActive(!locked);
    }

    void CheckCrashVehicle()
    {
        bool locked = World.Instance.CareerMode && GameData.Data.DirtyActions.CrashVehicle.unlockMission >= World.Instance.MissionIndex;

        uiCrashVehicleIcon.color = locked ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f);
        uiCrashVehicleLock.gameObject.SetActive(locked);
        uiCrashVehicleLockText.gameObject.SetActive(locked);
        uiCrashVehicleDetail.gameObject.SetActive(!locked);
    }

    void CheckCloseRoad()
    {
        bool locked = World.Instance.CareerMode && GameData.Data.DirtyActions.CloseRoad.unlockMission >= World.Instance.MissionIndex;

        uiCloseRoadIcon.color = locked ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f);
        uiCloseRoadLock.gameObject.SetActive(locked);
        uiCloseRoadLockText.gameObject.SetActive(locked);
        uiCloseRoadDetail.gameObject.SetActive(!locked);
    }
}
