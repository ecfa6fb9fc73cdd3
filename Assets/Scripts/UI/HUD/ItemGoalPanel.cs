/*
 * Shows a compact goal entry. The icon is looked up in the icon table by the condition's iconName,
 * and the text is rebuilt every frame from the condition's current and target values for the local
 * player.
 */
using System.Transactions;
using UnityEngine;
using UnityEngine.UI;

public class ItemGoalPanel : MonoBehaviour
{
    #region Public properties
    public VictoryCondition VictoryCondition { get; private set; }
    #endregion

    #region Private serializable fields

    [SerializeField]
    private Image uiIcon = null;

    [SerializeField]
    private Text uiText = null;

    [SerializeField]
    private CompetitionIconTable iconTable = null;

    #endregion

    #region Public methods

    public void Setup(VictoryCondition condition)
    {
        VictoryCondition = condition;

        // The first table item with a matching name supplies the icon. Without a match, the icon
        // keeps its prefab sprite.
        foreach (CompetitionIconTable.Item item in iconTable.items)
        {
            if(item.name == VictoryCondition.iconName)
            {
                uiIcon.sprite = item.icon;
                return;
            }
        }
    }

    /// <summary>
    /// Bankruptcy conditions get a fixed text, one for Easy difficulty and another for all other
    /// difficulties. Every other condition fills {current} and {target} in its translated
    /// targetText. For example, 3 and 10 in "{current}/{target}" give "3/10".
    /// </summary>
    public string GetTargetText()
    {
        if(VictoryCondition is BackruptcyVictoryCondition)
        {
            if(World.Instance.GameSettings.difficulty == GameSettings.Difficulty.Easy)
            {
                return TextDatabase.Translate("victory_condition.chapter11.bankrupt_easy");
            }
            else
            {
                return TextDatabase.Translate("victory_condition.chapter11.bankrupt");
            }
        }

        string current = VictoryCondition.GetCurrent(WorldView.Instance.Player);
        string target = VictoryCondition.GetTarget();

        return TextDatabase.Translate(VictoryCondition.targetText).Replace("{current}", current).Replace("{target}", target);
    }

    #endregion

    #region MonoBehaviour methods

    private void Update()
    {
        uiText.text = GetTargetText();
    }
    #endregion
}
