/*
 * Shows one player's row in a stats menu. Setup binds the row to a player by index and stores a
 * callback. Update then refreshes the name and the latest vehicle, transported and net worth
 * figures every frame, and the visibility toggle forwards the row's player index to that callback.
 */
#pragma warning disable CS0649
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System;

public class ItemStatPlayer : MonoBehaviour
{
    public int PlayerIndex { get; private set; }
    public Player Player { get; private set; }

    [SerializeField] private Text uiPlayerName;
    [SerializeField] private Text uiTransportedCount;
    [SerializeField] private Text uiVehicleCount;
    [SerializeField] private Text uiNetworth;

    Action<int, bool> ToggleVisibilityAction;

    /// <summary>
    /// Must run before the first Update, because UpdateStats reads Player.
    /// </summary>
    public void Setup(int playerIndex, Action<int, bool> toggleVisibility)
    {
        ToggleVisibilityAction = toggleVisibility;
        PlayerIndex = playerIndex;
        Player = World.Instance.Players[playerIndex];

        uiPlayerName.text = Player.Name;
        uiPlayerName.color = PlayerColors.GetColor(playerIndex);
        UpdateStats();
    }

    public void UpdateStats()
    {
        uiPlayerName.text = Player.Name;
        // Each figure is the last entry of its history, or 0 when that history is empty, shown
        // with thousands separators.
        uiVehicleCount.text = (Player.VehicleCountHistory.Count > 0 ? Player.VehicleCountHistory[Player.VehicleCountHistory.Count - 1] : 0).ToString("N0");
        uiTransportedCount.text = (Player.TransportedHistory.Count > 0 ? Player.TransportedHistory[Player.TransportedHistory.Count - 1] : 0).ToString("N0");
        uiNetworth.text = (Player.NetworthHistory.Count > 0 ? Player.NetworthHistory[Player.NetworthHistory.Count - 1] : 0).ToString("N0");
    }

    public void ToggleVisibility(bool b)
    {
        ToggleVisibilityAction(PlayerIndex, b);
    }
    
    void Update()
    {
        UpdateStats();
    }
}
