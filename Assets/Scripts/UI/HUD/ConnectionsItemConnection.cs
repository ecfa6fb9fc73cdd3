/*
 * One row in the connections list, showing a connection's station names, balance and vehicle
 * count. Initialize fills the labels once and subscribes to the connection's events and to
 * language changes, and Shutdown removes the same handlers. The row can also move the camera to
 * the connection, open its window or delete it. While the pointer is over the row, the
 * connection's view in the world glows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class ConnectionsItemConnection : InitBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField]
    private MovingText uiName;

    [SerializeField]
    private Text uiProfit;

    [SerializeField]
    private Text uiVehicleCount;

    public Connection Connection { get; private set; }
 
    public void Setup(Connection connection) {
        PreInit();
        Connection = connection;
        PostInit();
    }
 
    protected override void Initialize() {
        UpdateName();
        UpdateProfit(0, 0);
        UpdateVehicleCount(null);
        Connection.OnPathChanged += UpdateName;
        Connection.OnStatisticsChanged += UpdateProfit;
        Connection.OnVehicleAdded += UpdateVehicleCount;
        Connection.OnVehicleRemoved += UpdateVehicleCount;

        TextDatabase.OnCurrentLanguageChanged += UpdateName;
    }

    protected override void Shutdown() {
        Connection.OnPathChanged -= UpdateName;
        Connection.OnStatisticsChanged -= UpdateProfit;
        Connection.OnVehicleAdded -= UpdateVehicleCount;
        Connection.OnVehicleRemoved -= UpdateVehicleCount;

        TextDatabase.OnCurrentLanguageChanged -= UpdateName;
    }

    private void UpdateName() {
        uiName.Text = GenerateConnectionName();
    }

    /// <summary>
    /// Joins the translated station names in order with " - ", so stations A, B and C give "A - B -
    /// C". At least one station is needed, since Stations[0] is always read.
    /// </summary>
    private string GenerateConnectionName() {
        string name = TextDatabase.Translate(Connection.Stations[0].Name);
        for (int i = 1; i < Connection.Stations.Count; i++) {
            name += " - ";
            name += TextDatabase.Translate(Connection.Stations[i].Name);
        }
        return name;
    }

    /// <summary>
    /// The label shows Connection.Balance, while the colour comes from the balance argument: red
    /// below zero, white otherwise.
    /// </summary>
    private void UpdateProfit(int transportedPassengers, int balance) {
        uiProfit.text = Connection.Balance.ToString("N0");
        uiProfit.color = balance >= 0 ? Color.white : Color.red;
    }

    private void UpdateVehicleCount(Vehicle vehicle) {
        uiVehicleCount.text = Connection.Vehicles.Count.ToString();
    }

    public void Locate() {
        WorldView.Instance.SetCameraPosition(Connection.Position);
    }

    public void OpenWindow() {
        HUD.Instance.ShowConnectionWindow(Connection);
    }

    public void Delete() {
        World.Instance.DeleteConnection(Connection);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Only the first view holding this connection glows; OnPointerExit clears that same one.
        foreach (ConnectionView cv in WorldView.Instance.ConnectionViews) {
            if (cv.Connection == Connection) {
                cv.Glow = true;
                break;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        foreach (ConnectionView cv in WorldView.Instance.ConnectionViews) {
            if (cv.Connection == Connection) {
                cv.Glow = false;
                break;
            }
        }
    }
}
