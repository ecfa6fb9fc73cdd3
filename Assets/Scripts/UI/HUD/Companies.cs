/*
 * Fills a list once in Start with one item per other player who is still playing, each copied from
 * the prototype under uiContent.
 */
using UnityEngine;

public class Companies : MonoBehaviour {

    [SerializeField] private ItemCompany uiItemCompanyPrototype;
    [SerializeField] private Transform uiContent;

    void Start() {
        var player = WorldView.Instance.Player;
        foreach (var item in World.Instance.Players) {
            if (item != player && item.IsPlaying) {
                var uiItem = Instantiate(uiItemCompanyPrototype, uiContent);
                uiItem.Setup(item);
            }
        }
    }
}
