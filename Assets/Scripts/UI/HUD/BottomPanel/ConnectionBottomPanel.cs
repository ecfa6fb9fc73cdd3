/*
 * Shows the selected connection in the bottom HUD: a translated title built from its station
 * names, a scrollable row with one item per assigned vehicle, and a delete button. Setup swaps the
 * connection between PreInit and PostInit. Initialize subscribes to language, key binding and
 * vehicle events, and Shutdown removes them under the same checks. Vehicle events add or remove
 * row items and re-check whether deletion is allowed. Dropping a vehicle or vehicle type onto the
 * panel assigns or buys a vehicle for the connection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConnectionBottomPanel : InitBehaviour
{
    public Connection Connection { get; private set; }

    [SerializeField]
    private ItemConnectionVehicleBP uiItemVehicle;

    [SerializeField]
    private MovingTextRight uiTitle;

    [SerializeField]
    private RectTransform uiVehicleList;

    [SerializeField]
    private ScrollRect uiScrollRect;

    [SerializeField]
    private IconButton uiRemoveConnection;

    [SerializeField]
    private Text uiRemoveConnectionHint;

    public void Setup(Connection connection)
    {
        PreInit();
        this.Connection = connection;
        PostInit();
        // The panel is shown only for a non-null connection; BottomPanel passes null when
        // something else is selected.
        gameObject.SetActive(connection != null);
    }

    protected override void Initialize()
    {
        UpdateShortcuts();
        KeyBindings.OnBindingsChanged += UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged += UpdateShortcuts;

        // With no connection, only the shortcut hint is kept current: no title, list or vehicle
        // handlers are set up.
        if (Connection != null)
        {
            UpdateTitle();
            TextDatabase.OnCurrentLanguageChanged += UpdateTitle;

            Connection.OnVehicleAdded += AddVehicle;
            Connection.OnVehicleRemoved += RemoveVehicle;
            Connection.OnCurrentVehicleAdded += AddCurrentVehicle;
            Connection.OnCurrentVehicleRemoved += RemoveCurrentVehicle;

            // destroy all line items
            for (int i = uiVehicleList.childCount - 1; i >= 0; i--)
            {
                Destroy(uiVehicleList.GetChild(i).gameObject);
            }
            // add new items
            foreach (var vehicle in Connection.Vehicles)
            {
                AddVehicle(vehicle);
            }
            UpdateCurrentVehicleCount();
        }
    }

    protected override void Shutdown()
    {
        KeyBindings.OnBindingsChanged -= UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged -= UpdateShortcuts;
        // Mirrors the conditions in Initialize, so every handler added there is removed here; the
        // two methods must be changed together.
        if (Connection != null)
        {
            TextDatabase.OnCurrentLanguageChanged -= UpdateTitle;

            Connection.OnVehicleAdded -= AddVehicle;
            Connection.OnVehicleRemoved -= RemoveVehicle;
            Connection.OnCurrentVehicleAdded -= AddCurrentVehicle;
            Connection.OnCurrentVehicleRemoved -= RemoveCurrentVehicle;
        }
    }

    private void UpdateTitle()
    {
        uiTitle.Text = GenerateConnectionName();
    }

    string GenerateConnectionName()
    {
        // Joins the translated station names with " - "; for example, stations A, B, C give "A - B
        // - C". At least one station is needed, because index 0 is read directly.
        string name = TextDatabase.Translate(Connection.Stations[0].Name);
        for (int i = 1; i < Connection.Stations.Count; i++)
        {
            name += " - ";
            name += TextDatabase.Translate(Connection.Stations[i].Name);
        }
        return name;
    }

    private void UpdateShortcuts()
    {
        uiRemoveConnectionHint.text = TextDatabase.Translate("hud.connection.delete_connection") + " (" + KeyBindings.ToString(KeyBindings.DeleteRoute) + ")";
    }

    private void UpdateCurrentVehicleCount()
    {
        // Deletion is allowed only while no vehicle is currently travelling the connection, and
        // never in the tutorial. The same interactable flag gates the delete shortcut in
        // HandleInput.
        uiRemoveConnection.interactable = Connection.CurrentVehicles.Count == 0 && !World.Instance.IsTutorial;
    }

    // Switches to vehicles tab
    public void OpenVehiclesTab()
    {
        HUD.Instance.ShowConnectionWindow(Connection).OpenVehiclesTab();
    }

    // Switches to management tab
    public void OpenManagementTab()
    {
        HUD.Instance.ShowConnectionWindow(Connection).OpenManagementTab();
    }

    // Deletes connection from player
    public void DeleteConnection()
    {
        // send command
        World.Instance.DeleteConnection(Connection);
    }

    // Adds an icon of vehicle to the view
    private void AddVehicle(Vehicle vehicle)
    {
        if (Connection == null)
            return;
        var item = Instantiate(uiItemVehicle);
        item.transform.SetParent(uiVehicleList, false);
        item.Setup(vehicle, Connection);
    }

    // Removes an icon of vehicle from the view
    private void RemoveVehicle(Vehicle vehicle)
    {
        for (int i = 0; i < uiVehicleList.childCount; i++)
        {
            var item = uiVehicleList.GetChild(i);
            // Removes only the first item showing the vehicle; the loop returns right after the
            // match.
            if (item.GetComponent<ItemConnectionVehicleBP>().Vehicle == vehicle)
            {
                Destroy(item.gameObject);
                return;
            }
        }
    }

    // Updates the remove button when a vehicle starts travelling the connection
    private void AddCurrentVehicle(Vehicle vehicle)
    {
        // Only the button state depends on current vehicles; the item row follows
        // Connection.Vehicles through AddVehicle and RemoveVehicle.
        UpdateCurrentVehicleCount();
    }

    // Updates the remove button when a vehicle stops travelling the connection
    private void RemoveCurrentVehicle(Vehicle vehicle)
    {
        UpdateCurrentVehicleCount();
    }

    // Drag&Drop support
    public void Drop(DropArea.DropEventData data)
    {
        // check if a vehicle
        if (data.obj is Vehicle)
        {
            // accept is set both when drop is false and on the actual drop; the action itself runs
            // only when data.drop is true.
            data.accept = true;
            // add the vehicle to the connection
            if (data.drop)
            {
                WorldView.Instance.SendVehicleToConnection(data.obj as Vehicle, Connection);
            }
        }
        else if (data.obj is VehicleType)
        {
            VehicleType type = data.obj as VehicleType;
            data.accept = true;
            // buy the vehicle and send it to the connection
            if (data.drop)
            {
                // A vehicle type is bought only while the player can add vehicles. A null result
                // from BuyVehicle is reported as lack of money, and only a successful purchase is
                // sent to Analytics.
                if (WorldView.Instance.Player.CanBuyAdditionalVehicle)
                {
                    if (World.Instance.BuyVehicle(data.obj as VehicleType, Connection) == null)
                    {
                        HUD.Instance.ShowNoMoneyError();
                    }
                    else
                    {
                        Analytics.VehicleBought(type.Name, type.TravelType, WorldView.GameSettings.mode, World.Instance.Time, WorldView.GameSettings.missionIndex);
                    }
                }
                else
                {
                    HUD.Instance.ShowVehicleLimitError();
                }
            }
        }
    }

    public void ScrollLeft()
    {
        // calculate delta
        float viewWidth = uiVehicleList.rect.width;
        // viewWidth is the width of the vehicle row (the content), and listWidth is the width of
        // the scroll viewport. Their difference is the scrollable range that
        // horizontalNormalizedPosition maps onto 0..1.
        float listWidth = ((RectTransform)uiScrollRect.transform).rect.width;
        // skip if the list is too small
        if (viewWidth > listWidth && uiVehicleList.childCount > 0)
        {
            // get item size
            float itemWidth = ((RectTransform)uiVehicleList.GetChild(0)).rect.width;
            // calculate the new position
            float newPos = uiScrollRect.horizontalNormalizedPosition - itemWidth / (viewWidth - listWidth);
            // Moves by one item's share of that range, taking the first item's width as the step.
            // For example, a 1000-wide row in a 400-wide viewport with 100-wide items moves by 100
            // / 600 ≈ 0.167, clamped to 0.
            uiScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(newPos);
        }
    }

    public void ScrollRight()
    {
        // calculate delta
        float viewWidth = uiVehicleList.rect.width;
        float listWidth = ((RectTransform)uiScrollRect.transform).rect.width;
        // skip if the list is too small
        if (viewWidth > listWidth && uiVehicleList.childCount > 0)
        {
            // get item size
            float itemWidth = ((RectTransform)uiVehicleList.GetChild(0)).rect.width;
            // calculate the new position
            float newPos = uiScrollRect.horizontalNormalizedPosition + itemWidth / (viewWidth - listWidth);
            // Same step as ScrollLeft in the other direction, clamped to 1 at the right end.
            uiScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(newPos);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // The delete shortcut is polled only while a connection is shown.
        if (Connection != null)
        {
            HandleInput();
        }
    }

    // Some base input operations
    private void HandleInput()
    {
        // if someone is typing
        InputField inputField;
        // Uses the same exclusions as BottomPanel.HandleInput, so the delete key does nothing
        // while typing or behind a message box, the menu or the final screen.
        if ((EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.TryGetComponent(out inputField)) ||
            HUD.Instance.IsMessageBox || HUD.Instance.IsIngameMenu || WorldView.Instance.IsFinalScreen())
        {
            return;
        }

        if (Input.GetKeyDown(KeyBindings.DeleteRoute) && uiRemoveConnection.interactable)
        {
            // Invoking the button's onClick runs the same handlers as a mouse click, instead of
            // calling DeleteConnection directly.
            uiRemoveConnection.onClick?.Invoke();
        }
    }
}
