/*
 * Shows one victory condition as a goal line: translated title, goal and target texts, plus the
 * local player's current value and the best opponent's name and value in that opponent's colour.
 * Setup stores the condition between the base class's PreInit and PostInit. The Initialize
 * override fills the static texts and fills them again whenever the language changes, and Shutdown
 * removes that subscription. Update refreshes the live values every frame.
 */
using System;
using System.Transactions;
using UnityEngine;
using UnityEngine.UI;

public class ItemGoal : InitBehaviour
{

    #region Public properties
    public VictoryCondition VictoryCondition { get; private set; }
    #endregion

    #region Private serializable fields

    [SerializeField]
    private string title = "";

    [SerializeField]
    private string goalText = "";

    [SerializeField]
    private string goalTarget = "";

    [SerializeField]
    private Text uiTitle = null;

    [SerializeField]
    private Text uiGoal = null;

    [SerializeField]
    private Text uiGoalTarget = null;

    [SerializeField]
    private string playerValueText = "";

    [SerializeField]
    private Text uiPlayerValueText = null;

    [SerializeField]
    private Text uiPlayerValue = null;

    [SerializeField]
    private string bestOpponentNameText = "";

    [SerializeField]
    private Text uiBestOpponentNameText = null;

    [SerializeField]
    private Text uiBestOpponentName = null;

    [SerializeField]
    private string bestOpponentValueText = "";

    [SerializeField]
    private Text uiBestOpponentValueText = null;

    [SerializeField]
    private Text uiBestOpponentValue = null;

    #endregion

    #region Public methods
    /// <summary>
    /// UpdateTexts reads the condition for its target text, so the condition has to be assigned
    /// before the static texts are filled.
    /// </summary>
    public void Setup(VictoryCondition condition)
    {
        PreInit();
        VictoryCondition = condition;
        PostInit();
    }
    #endregion

    #region Private methods
    protected override void Initialize()
    {
        UpdateTexts();

        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    protected override void Shutdown()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }


    /// <summary>
    /// GetBestOpponent returns an index into Players, or -1 when there is no best opponent. The
    /// same index picks both the player's name and its colour.
    /// </summary>
    private void Update()
    {
        uiPlayerValue.text = VictoryCondition.GetCurrent(WorldView.Instance.Player);

        Player[] players = World.Instance.Players;
        (int bestOpponentIndex, string bestOpponentValue) = VictoryCondition.GetBestOpponent(players);
        if(bestOpponentIndex != -1)
        {
            uiBestOpponentName.text = players[bestOpponentIndex].Name;
            uiBestOpponentName.color = PlayerColors.GetColor(bestOpponentIndex);
            uiBestOpponentValue.text = bestOpponentValue;
            uiBestOpponentValue.color = PlayerColors.GetColor(bestOpponentIndex);
            uiBestOpponentName.gameObject.SetActive(true);
            uiBestOpponentValue.gameObject.SetActive(true);
        }
        else
        {
            // Without a best opponent the name and value are hidden, while their captions stay
            // visible.
            uiBestOpponentName.gameObject.SetActive(false);
            uiBestOpponentValue.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Title, goal and target are always translated, and the target template gets {target} replaced
    /// by the condition's target text. The three optional captions are translated only when their
    /// key is set; otherwise they keep their current text.
    /// </summary>
    private void UpdateTexts()
    {
        uiTitle.text = TextDatabase.Translate(title);
        uiGoal.text = TextDatabase.Translate(goalText);
        uiGoalTarget.text = TextDatabase.Translate(goalTarget).Replace("{target}", VictoryCondition.GetTarget());
        if(playerValueText != null && playerValueText.Length > 0)
        {
            uiPlayerValueText.text = TextDatabase.Translate(playerValueText);
        }
        if (bestOpponentNameText != null && bestOpponentNameText.Length > 0)
        {
            uiBestOpponentNameText.text = TextDatabase.Translate(bestOpponentNameText);
        }
        if(bestOpponentValueText != null &&  bestOpponentValueText.Length > 0)
        {
            uiBestOpponentValueText.text = TextDatabase.Translate(bestOpponentValueText);
        }
    }
    #endregion
}
