/*
 * Builds one goal item per leaf victory condition of the game settings. Once the best opponent's
 * accomplished value reaches the career best opponent value, the panel's background starts pulsing
 * between its normal colour and an accent colour. From then on it keeps pulsing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoalPanel : MonoBehaviour
{
    public bool Highlight
    {
        get => highlight;
        // Setting the flag also records the time, so the pulse starts from its midpoint: sin 0
        // gives t = 0.5.
        set
        {
            highlight = value;
            startTime = Time.time;
        }
    }

    [SerializeField]
    private ItemGoalPanel uiItemPrototype = null;

    [SerializeField]
    private Transform uiContent = null;

    private bool highlight = false;
    private float startTime = 0;

    private void Start()
    {
        AddGoal(World.Instance.GameSettings.victoryCondition);
    }

    /// <summary>
    /// Compound conditions are flattened recursively, and only leaf conditions get an item.
    /// </summary>
    private void AddGoal(VictoryCondition condition)
    {
        if (condition is CompoundVictoryCondition)
        {
            foreach (VictoryCondition subCondition in (condition as CompoundVictoryCondition).conditions)
            {
                AddGoal(subCondition);
            }
            return;
        }

        ItemGoalPanel item = Instantiate(uiItemPrototype, uiContent);
        item.Setup(condition);
    }

    private void Update()
    {
        // The Highlight == false check stops startTime from being reset every frame.
        if(WorldView.Instance.BestOpponentAccomplished >= GameData.Data.CareerBestOpponentValue && Highlight == false)
        {
            Highlight = true;
        }

        if (highlight)
        {
            // t swings between 0 and 1 with a period of 2π/5, about 1.26 s. A t of 0 gives colour
            // A and a t of 1 gives colour B.
            float t = Mathf.Sin((Time.time - startTime) * 5) * 0.5f + 0.5f;
            Color A = new Color(0, 0.16078432f, 0.08627451f); // normal background color
            Color B = new Color(1f, 0.7764706f, 0f);// new(255, 198,0) from #FFC600
            GetComponent<Image>().color = A * (1 - t) + B * t;
        }
    }
}
