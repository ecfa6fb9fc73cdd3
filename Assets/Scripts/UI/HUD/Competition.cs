/*
 * Builds the competition list once at start, adding one ItemCompetition row under uiList for each
 * player whose IsPlaying is true.
 */
using UnityEngine;
 
public class Competition : MonoBehaviour {
    [SerializeField]
    private ItemCompetition itemCompetitionPrototype;

    [SerializeField]
    private RectTransform uiList;

    private void Start() {
        foreach (Player player in World.Instance.Players) {
            if (player.IsPlaying) {
                Instantiate(itemCompetitionPrototype, uiList).Setup(player);
            }
        }
    }
}
