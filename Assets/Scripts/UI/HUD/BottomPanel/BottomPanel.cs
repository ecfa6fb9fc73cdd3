/*
 * Drives the bottom HUD strip for the current world selection. On each selection change, the
 * selected station, connection, vehicle or country goes to the matching sub-panel, and the rest
 * get null. The same change enables the locate and window buttons and decides whether
 * previous/next cycling is possible. Locate, OpenWindow, SelectPrevious and SelectNext all act on
 * WorldView.Instance.SelectedObject. They are reached from the buttons and from keyboard shortcuts
 * polled every frame. Shortcut hints are rebuilt whenever key bindings or the language change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BottomPanel : MonoBehaviour
{
    [SerializeField]
    private StationBottomPanel uiStation;

    [SerializeField]
    private ConnectionBottomPanel uiConnection;

    [SerializeField]
    private VehicleBottomPanel uiVehicle;

    [SerializeField]
    private CountryBottomPanel uiCountry;

    [SerializeField]
    private IconButton uiPrevious;

    [SerializeField]
    private IconButton uiNext;

    [SerializeField]
    private IconButton uiLocate;

    [SerializeField]
    private IconButton uiWindow;

    [SerializeField]
    private Text uiPreviousHint;

    [SerializeField]
    private Text uiNextHint;

    [SerializeField]
    private Text uiLocateHint;

    [SerializeField]
    private Text uiWindowHint;

    // Start is called before the first frame update
    private void Start()
    {
        WorldView.Instance.OnSelectionChanged += UpdateSelection;

        // Fills the hints once right away, so they are correct before any binding or language
        // change event arrives.
        UpdateShortcuts();
        KeyBindings.OnBindingsChanged += UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged += UpdateShortcuts;
    }

    private void OnDestroy()
    {
        KeyBindings.OnBindingsChanged -= UpdateShortcuts;
        TextDatabase.OnCurrentLanguageChanged -= UpdateShortcuts;
    }

    private void UpdateShortcuts()
    {
        // Each hint reads "translated label (key)". Locate and window read the rebindable
        // KeyBindings keys, while previous/next show the fixed Comma, Tab and Period keys that
        // HandleInput checks, so a change to those keys must be made in both places.
        uiLocateHint.text = TextDatabase.Translate("hud.bottom_panel.locate") + " (" + KeyBindings.ToString(KeyBindings.Locate) + ")";
        uiWindowHint.text = TextDatabase.Translate("hud.bottom_panel.open_window") + " (" + KeyBindings.ToString(KeyBindings.OpenInfoWindow) + ")";
        uiPreviousHint.text = TextDatabase.Translate("hud.bottom_panel.select_previous") + " (" + KeyBindings.ToString(KeyCode.Comma) + ")";
        uiNextHint.text = TextDatabase.Translate("hud.bottom_panel.select_next") + " (" + KeyBindings.ToString(KeyCode.Tab) + " " + TextDatabase.Translate("hud.bottom_panel.or") + " " + KeyBindings.ToString(KeyCode.Period) + ")";
    }

    private void UpdateSelection(MonoBehaviour obj)
    {
        // A sub-panel gets its model only when the selection has the matching view type, and null
        // otherwise. A null selection gives null to all four, and a CompetitionView selection also
        // gives null to every sub-panel.
        uiStation.Setup(obj != null && obj is StationView ? (obj as StationView).Station : null);
        uiConnection.Setup(obj != null && obj is ConnectionView ? (obj as ConnectionView).Connection : null);
        uiVehicle.Setup(obj != null && obj is VehicleView ? (obj as VehicleView).Vehicle : null);
        uiCountry.Setup(obj != null && obj is CountryView ? (obj as CountryView).Country : null);
        uiLocate.interactable = obj != null;
        uiWindow.interactable = obj != null;
        // update animation
        GetComponent<Drawer>().Change(obj != null);
        // The panel is activated here for a non-empty selection; this method never deactivates it.
        if (obj != null)
        {
            gameObject.SetActive(true);
        }
        // interactability
        if (obj)
        {
            // stations
            if (obj is StationView)
            {
                // Station cycling walks the player's depots rather than all stations (see
                // SelectPrevious), so it needs at least two depots; with one depot both arrows are
                // disabled.
                uiPrevious.interactable = WorldView.Instance.Player.Depots.Count >= 2;
            }
            // lines
            else if (obj as ConnectionView)
            {
                uiPrevious.interactable = WorldView.Instance.ConnectionViews.Count >= 2;
            }
            // vehicles
            else if (obj as VehicleView)
            {
                // Enablement counts Player.Vehicles, while SelectNext and SelectPrevious step
                // through WorldView.Instance.VehicleViews.
                uiPrevious.interactable = WorldView.Instance.Player.Vehicles.Count >= 2;
            }
            else if (obj as CountryView)
            {
                uiPrevious.interactable = false;
            }
            else if (obj as CompetitionView)
            {
                uiPrevious.interactable = false;
            }
            else
            {
                uiPrevious.interactable = false;
            }
        }
        // Next is enabled exactly when Previous is. With a null selection the block above is
        // skipped, so both keep their earlier state.
        uiNext.interactable = uiPrevious.interactable;
    }

    // Show the object on the map
    public void Locate()
    {
        // get selected object
        var obj = WorldView.Instance.SelectedObject;
        // Unity's bool test on the selection skips both a null and a destroyed object.
        if (obj)
        {
            // get object position
            Vector2 position;
            // Each view type maps to its model's Position, and a CompetitionView uses its
            // vehicle's position. An unrecognised view type moves the camera to (0, 0).
            if (obj is StationView)
            {
                position = (obj as StationView).Station.Position;
            }
            else if (obj as ConnectionView)
            {
                position = (obj as ConnectionView).Connection.Position;
            }
            else if (obj as VehicleView)
            {
                position = (obj as VehicleView).Vehicle.Position;
            }
            else if (obj as CountryView)
            {
                position = (obj as CountryView).Country.Position;
            }
            else if (obj as CompetitionView)
            {
                position = (obj as CompetitionView).Vehicle.Position;
            }
            else
            {
                position = new Vector2(0, 0);
            }
            // move camera
            WorldView.Instance.SetCameraPosition(position);
        }
    }

    // Opens info window 
    public void OpenWindow()
    {
        // get selected object
        var obj = WorldView.Instance.SelectedObject;
        if (obj)
        {
            // Country selections open no window here, although Locate handles them.
            if (obj is StationView)
            {
                HUD.Instance.ShowStationWindow((obj as StationView).Station);
            }
            else if (obj as ConnectionView)
            {
                HUD.Instance.ShowConnectionWindow((obj as ConnectionView).Connection);
            }
            else if (obj as VehicleView)
            {
                HUD.Instance.ShowVehicleWindow((obj as VehicleView).Vehicle);
            }
            else if (obj as CompetitionView)
            {
                HUD.Instance.ShowCompetitionVehicleWindow((obj as CompetitionView).Vehicle);
            }
        }
    }

    // Returns index of item in the list or -1
    private int IndexOf<T>(System.Collections.Generic.IReadOnlyList<T> list, T item) where T : class
    {
        // Compares by reference and returns the first match, so an item that is not in the list
        // yields -1.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == item)
            {
                return i;
            }
        }
        return -1;
    }

    // Returns index of the station's depot in the list or -1
    private int IndexOfDepot(System.Collections.Generic.IReadOnlyList<Depot> depots, Station station)
    {
        // Matches depots by the station they stand on, not by depot identity.
        for (int i = 0; i < depots.Count; i++)
        {
            if (depots[i].Station == station)
            {
                return i;
            }
        }
        return -1;
    }

    // Select a station by its depot
    private void SelectDepotStation(Depot depot)
    {
        // search for station
        foreach (var stationView in WorldView.Instance.StationViews)
        {
            // The loop does not stop at the first match, so every StationView on the depot's
            // station is selected in turn. No match leaves the selection unchanged.
            if (stationView.Station == depot.Station)
            {
                WorldView.Instance.SelectStation(stationView, true);
            }
        }
    }

    // Selects previous transport object around the player
    public void SelectPrevious()
    {
        // get selected object
        var obj = WorldView.Instance.SelectedObject;
        if (obj)
        {
            // lines
            if (obj is ConnectionView)
            {
                var connections = WorldView.Instance.ConnectionViews;
                // search for index
                int index = IndexOf(connections, obj as ConnectionView);
                // Wraps to the last connection when the current one is first (index 0) or was not
                // found (-1); for example, with 3 connections, index 0 selects index 2.
                WorldView.Instance.SelectConnection(connections[index > 0 ? index - 1 : connections.Count - 1], true);
            }
            // vehicles
            else if (obj is VehicleView)
            {
                var vehicles = WorldView.Instance.VehicleViews;
                // search for index
                int index = IndexOf(vehicles, obj as VehicleView);
                // Same wrap rule as connections, applied to the vehicle views.
                WorldView.Instance.SelectVehicle(vehicles[index > 0 ? index - 1 : vehicles.Count - 1], true);
            }
            // ports
            else if (obj is StationView)
            {
                var depots = WorldView.Instance.Player.Depots;
                int index = IndexOfDepot(depots, (obj as StationView).Station);
                // A station that is not one of the player's depots is not cycled at all, unlike
                // unmatched connections and vehicles, which jump to an end of the list.
                if (index != -1)
                {
                    // Example: with depots [D0, D1, D2] and D0's station selected, D2's station is
                    // selected.
                    SelectDepotStation(depots[index > 0 ? index - 1 : depots.Count - 1]);
                }
            }
        }
    }

    // Selects next transport object around the player
    public void SelectNext()
    {
        // get selected object
        var obj = WorldView.Instance.SelectedObject;
        if (obj)
        {
            // lines
            if (obj is ConnectionView)
            {
                var connections = WorldView.Instance.ConnectionViews;
                // search for index
                int index = IndexOf(connections, obj as ConnectionView);
                // Modulo wraps forward: with 3 connections, index 2 gives 0, and a not-found index
                // of -1 also gives 0, the first item.
                WorldView.Instance.SelectConnection(connections[(index + 1) % connections.Count], true);
            }
            // vehicles
            else if (obj is VehicleView)
            {
                var vehicles = WorldView.Instance.VehicleViews;
                // search for index
                int index = IndexOf(vehicles, obj as VehicleView);
                // Same forward wrap as connections, applied to the vehicle views.
                WorldView.Instance.SelectVehicle(vehicles[(index + 1) % vehicles.Count], true);
            }
            // ports
            else if (obj is StationView)
            {
                var depots = WorldView.Instance.Player.Depots;
                int index = IndexOfDepot(depots, (obj as StationView).Station);
                if (index != -1)
                {
                    // Example: with depots [D0, D1, D2] and D2's station selected, D0's station is
                    // selected.
                    SelectDepotStation(depots[(index + 1) % depots.Count]);
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        HandleInput();
    }

    // Some base input operations
    private void HandleInput()
    {
        // if someone is typing
        InputField inputField;
        // Shortcuts are ignored while an InputField has focus, so typing ',', '.' or Tab into a
        // text field does not change the selection. Message boxes, the in-game menu and the final
        // screen block them too.
        if ((EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.TryGetComponent(out inputField)) ||
            HUD.Instance.IsMessageBox || HUD.Instance.IsIngameMenu || WorldView.Instance.IsFinalScreen())
        {
            return;
        }

        // Open info window
        if (Input.GetKeyDown(KeyBindings.OpenInfoWindow))
        {
            OpenWindow();
        }

        // Locate
        if (Input.GetKeyDown(KeyBindings.Locate))
        {
            Locate();
        }

        // select next
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Period))
        {
            SelectNext();
        }

        // select previous
        if (Input.GetKeyDown(KeyCode.Comma))
        {
            SelectPrevious();
        }
    }
}
