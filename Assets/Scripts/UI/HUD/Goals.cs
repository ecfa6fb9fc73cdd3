/*
 * Fills the content transform with one goal item per leaf victory condition. For each condition it
 * uses the prototype whose object name equals the condition's itemGoalName.
 */
using UnityEngine;

public class Goals : MonoBehaviour
{
    #region Private serializable fields

    [SerializeField]
    private Transform uiContent = null;

    [SerializeField]
    private ItemGoal[] goalPrototypes = null;

    #endregion

    #region MonoBehavour methods

    private void Start()
    {
        AddGoal(World.Instance.GameSettings.victoryCondition);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Compound conditions recurse into their parts. The first prototype whose name matches is
    /// cloned and set up; when none matches, the condition gets no item and no error is raised.
    /// </summary>
    private void AddGoal(VictoryCondition condition)
    {
        if(condition is CompoundVictoryCondition)
        {
            foreach (VictoryCondition subCondition in (condition as CompoundVictoryCondition).conditions)
            {
                AddGoal(subCondition);
            }
            return;
        }

        foreach (ItemGoal goalPrototype in goalPrototypes)
        {
            if (goalPrototype.name == condition.itemGoalName)
            {
                GameObject itemGameObject = Instantiate(goalPrototype, uiContent).gameObject;
                ItemGoal item = itemGameObject.GetComponent<ItemGoal>();
                item.Setup(condition);
                return;
            }
        }
    }

    #endregion
}
