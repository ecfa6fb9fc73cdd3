/*
 * One row of the competition list: the player's name in their colour, plus one value item per
 * tracked measure. Sandbox mode shows a single item with no victory condition. Other modes walk
 * the victory condition tree and add an item for each leaf that has an icon name. The row follows
 * name changes and destroys itself when its player is eliminated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
 
public class ItemCompetition : InitBehaviour {
    [SerializeField]
    private ValueItemCompetition uiValuePrototype;

    [SerializeField]
    private Text uiName;

    [SerializeField]
    private Transform uiValues;

    public Player Player { get; private set; }
 
    public void Setup(Player player) {
        PreInit();
        Player = player;
        PostInit();
    }
 
    protected override void Initialize() {
        int index = Array.IndexOf(World.Instance.Players, Player);
        uiName.text = Player.Name;
        uiName.color = PlayerColors.GetColor(index);
        if (World.Instance.GameSettings.mode == GameSettings.Mode.Sandbox) {
            Instantiate(uiValuePrototype, uiValues).Setup(Player, null);
        } else {
            AddValue(World.Instance.GameSettings.victoryCondition);
        }

        World.Instance.OnPlayerEliminated += DestroyItem;
        Player.OnNameChanged += UpdateName;
    }

    protected override void Shutdown() {
        World.Instance.OnPlayerEliminated -= DestroyItem;
        Player.OnNameChanged -= UpdateName;
    }

    private void UpdateName(string name) {
        uiName.text = name;
    }
    
    private void AddValue(VictoryCondition victoryCondition) {
        // Compound conditions are flattened recursively, so nested compounds still yield their
        // leaves.
        if (victoryCondition is CompoundVictoryCondition) {
            foreach (VictoryCondition condition in (victoryCondition as CompoundVictoryCondition).conditions) {
                AddValue(condition);
            }
        } else if (victoryCondition.iconName?.Length > 0) {
            Instantiate(uiValuePrototype, uiValues).Setup(Player, victoryCondition);
        }
    }

    private void DestroyItem(Player player) {
        if (player == Player) {
            Destroy(gameObject);
        }
    }
}
