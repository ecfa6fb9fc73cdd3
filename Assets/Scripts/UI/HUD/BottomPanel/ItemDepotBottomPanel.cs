/*
 * Shows one vehicle in a depot's list, with its sprite, health bars, a repair icon and an overlay
 * when the vehicle has left this depot. Initialize reads the depot and vehicle state once and then
 * subscribes to their change events, and Shutdown unsubscribes, so Vehicle and Depot must stay the
 * ones Setup stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDepotBottomPanel : InitBehaviour
{
    public Vehicle Vehicle { get; private set; }
    public Depot Depot { get; private set; }

    [SerializeField] private Image uiImage = default;
    [SerializeField] private HpBar uiHp = default;
    [SerializeField] private HpBar uiIrreparableHp = default;
    [SerializeField] private GameObject uiRepair = default;
    [SerializeField] private GameObject uiOverlay = default;

    public void Setup(Vehicle vehicle, Depot depot)
    {
        PreInit();
        Vehicle = vehicle;
        Depot = depot;
        PostInit();
    }

    protected override void Initialize()
    {
        uiImage.sprite = Vehicle.VehicleType.SmallSprite;

        // Synchronises the repair icon and overlay with the current state before the subscriptions
        // take over.
        UpdateRepairStatus(Depot.CurrentlyRepairing);
        RefreshState(Vehicle.GetState);

        Depot.OnCurrentlyRepairingChanged += UpdateRepairStatus;
        Vehicle.OnStateChanged += RefreshState;
    }

    protected override void Shutdown()
    {
        Depot.OnCurrentlyRepairingChanged -= UpdateRepairStatus;
        Vehicle.OnStateChanged -= RefreshState;
    }

    /// <summary>
    /// Only a vehicle with no Subsidiary can be dragged; otherwise the item is left unchanged.
    /// </summary>
    public void DragVehicle(DragItem.Item item) { if (Vehicle.Subsidiary == null) item.item = Vehicle; }

    /// <summary>
    /// The icon shows only when the depot's currently repaired vehicle is this row's vehicle.
    /// </summary>
    private void UpdateRepairStatus(Vehicle vehicle) => uiRepair.SetActive(vehicle == Vehicle);
    /// <summary>
    /// Ignores the passed state and compares the vehicle's depot with this row's depot.
    /// </summary>
    private void RefreshState(Vehicle.State state) => uiOverlay.SetActive(Vehicle.GetDepot != Depot);

    private void Update()
    {
        uiHp.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
        uiIrreparableHp.Value = 1.0f - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;
    }
}
