/*
 * Shows one value for a player in the player's colour and refreshes it every frame. It shows the
 * victory condition's current value when a condition is set, and the net worth otherwise. The icon
 * is picked from the table by the condition's iconName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
 
public class ValueItemCompetition : InitBehaviour {
    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private Text uiValue;

    [SerializeField]
    private CompetitionIconTable iconTable;

    public Player Player { get; private set; }

    public VictoryCondition VictoryCondition { get; private set; }
 
    public void Setup(Player player, VictoryCondition victoryCondition) {
        PreInit();
        Player = player;
        VictoryCondition = victoryCondition;
        PostInit();
    }
 
    protected override void Initialize() {
        Color color = PlayerColors.GetColor(Array.IndexOf(World.Instance.Players, Player));
        uiIcon.color = color;
        uiValue.color = color;
        if (VictoryCondition != null) {
            // The first entry whose name matches wins; with no match or no condition, the prefab's
            // sprite is kept.
            foreach (CompetitionIconTable.Item icon in iconTable.items) {
                if (icon.name == VictoryCondition.iconName) {
                    uiIcon.sprite = icon.icon;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Nothing to undo, because Initialize subscribes to no events.
    /// </summary>
    protected override void Shutdown() {

    }
    
    private void Update() {
        if (VictoryCondition != null) {
            uiValue.text = VictoryCondition.GetCurrent(Player);
        } else {
            uiValue.text = Player.NetWorth.ToString("N0");
        }
    }
}
