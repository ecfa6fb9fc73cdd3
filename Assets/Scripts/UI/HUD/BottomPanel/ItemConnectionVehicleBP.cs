/*
 * Shows one vehicle in a connection's vehicle list: its sprite, health bars and an overlay once
 * the vehicle is no longer on this connection. Initialize subscribes to the vehicle's events and
 * Shutdown removes them, so both must see the same Vehicle that Setup stored between PreInit and
 * PostInit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemConnectionVehicleBP : InitBehaviour
{
    public Vehicle Vehicle { get; private set; }
    public Connection Connection { get; private set; }

    [SerializeField] private Image uiVehicle;
    [SerializeField] private HpBar uiHp = default;
    [SerializeField] private HpBar uiIrreparableHp = default;
    [SerializeField] private Image uiCanceledOverlay = default;

    public void Setup(Vehicle vehicle, Connection connection)
    {
        PreInit();
        Vehicle = vehicle;
        Connection = connection;
        PostInit();
    }

    protected override void Initialize()
    {
        uiVehicle.sprite = Vehicle.VehicleType.SmallSprite;
        uiVehicle.SetNativeSize();

        // Refreshes the row once before subscribing, so it is correct before any event fires.
        UpdateCapacity();
        UpdateState(Vehicle.GetState);

        Vehicle.OnPassengersChange += UpdateCapacity;
        Vehicle.OnStateChanged += UpdateState;
    }

    protected override void Shutdown()
    {
        Vehicle.OnPassengersChange -= UpdateCapacity;
        Vehicle.OnStateChanged -= UpdateState;
    }

    /// <summary>
    /// Puts this row's vehicle into the dragged item.
    /// </summary>
    public void DragVehicle(DragItem.Item item) => item.item = Vehicle;

    private void UpdateCapacity()
    {
    }

    private void UpdateState(Vehicle.State state)
    {
        // The overlay marks a vehicle whose current state belongs to a different connection than
        // this row's.
        uiCanceledOverlay.gameObject.SetActive(state.GetConnection != Connection);
    }

    private void Update()
    {
        uiHp.Value = Vehicle.CurrentHP / Vehicle.MaxFullHP;
        // The irreparable bar is the share of MaxFullHP the vehicle can no longer recover.
        uiIrreparableHp.Value = 1.0f - Vehicle.CurrentFullHP / Vehicle.MaxFullHP;
    }
}
