using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using UI = UnityEngine.UI;

/// <summary>
/// DragItem を受け取る領域
/// </summary>
public class DropArea : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler {

    /// <summary>
    /// 通常時の Image
    /// </summary>
    [SerializeField]
    private Sprite uiNormalSprite;

    /// <summary>
    /// ハイライト時の Image
    /// </summary>
    [SerializeField]
    private Sprite uiHighlightSprite;


    /// <summary>
    /// ドロップされて解放したときに呼ばれる UnityEvent
    /// </summary>
    [Serializable]
    public class DropEvent : UnityEvent<DropEventData> {
    }

    /// <summary>
    /// イベントで渡される情報
    /// </summary>
    public class DropEventData {

        /// <summary>
        /// DragItem が扱うオブジェクト
        /// </summary>
        public object obj { get; private set; }

        /// <summary>
        /// ドロップされ解放直後か
        /// </summary>
        public bool drop { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DropEventData(object obj, bool drop) {
            this.obj = obj;
            this.drop = drop;
            // Acceptance starts false, so the area is only shown when a listener opts in.
            this.accept = false;
        }

        /// <summary>
        /// 受け入れるなら true
        /// </summary>
        public bool accept;
    }

    /// <summary>
    /// Listeners decide whether the dragged object is accepted by setting accept; drop is false
    /// while dragging and true on release.
    /// </summary>
    public DropEvent onDropEvent;

    /// <summary>
    /// 初期化
    /// </summary>
    void Start() {
        DragItem.draggingEvent.AddListener(Dragging);
        // Hidden until a drag starts; Dragging shows it only for accepted objects.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroy 時
    /// </summary>
    void OnDestroy() {
        // The listener was added to DragItem's shared event in Start, so it must be removed here
        // or it would still be called after destruction.
        DragItem.draggingEvent.RemoveListener(Dragging);
    }

    /// <summary>
    /// ドラッグ中のものが変わるたびに呼ばれるイベントリスナー
    /// </summary>
    void Dragging(object obj) {
        // A null object means nothing is being dragged any more.
        if (obj == null) {
            // ドロップ先無し
            gameObject.SetActive(false);
            return;
        }
        var data = new DropEventData(obj, false);
        onDropEvent?.Invoke(data);
        // With no listeners, accept stays false and the area stays hidden.
        gameObject.SetActive(data.accept);
    }

    /// <summary>
    /// ドロップされた際に呼ばれるイベントハンドラ
    /// </summary>
    public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData) {
        var obj = DragItem.CurrentDragObject;
        // A drop that arrives with no current drag object is ignored.
        if (obj == null){
            return;
        }
        var data = new DropEventData(obj, true);
        onDropEvent?.Invoke(data);
    }

    /// <summary>
    /// 要素に入ったときのイベントハンドラ
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        GetComponent<UI.Image>().sprite = uiHighlightSprite;
    }

    /// <summary>
    /// 要素から出たときのイベントハンドラ
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {
        GetComponent<UI.Image>().sprite = uiNormalSprite;
    }
}
