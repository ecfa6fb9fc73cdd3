/*
 * Shows the window for one depot, which offers the damage-depot action to the local player. Setup
 * stores the depot between PreInit and PostInit. Initialize then fills in the price, applies the
 * career lock and subscribes to depot and world events, and Shutdown removes the same three
 * handlers. The button state follows the local player's dirty actions, and the window destroys
 * itself when its depot is removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompetitionDepotWindow : InitBehaviour
{
    public Depot Depot { get; private set; }

    [SerializeField]
    private Image uiDamageDepotIcon;
    [SerializeField]
    private Image uiDamageDepotLock;
    [SerializeField]
    private Text uiDamageDepotLockText;
    [SerializeField]
    private GameObject uiDamageDepotDetail;
    [SerializeField]
    private Text uiDamageDepotPrice;
    [SerializeField]
    private Button uiDamageDepotButton;

    public void Setup(Depot depot)
    {
        PreInit();

        Depot = depot;

        PostInit();
    }

    protected override void Initialize()
    {
        DamageDepot damageDepot = GameData.Data.DirtyActions.DamageDepot;
        uiDamageDepotPrice.text = damageDepot.Price.ToString("N0");

        CheckDamageDepot();

        Depot.OnDirtyActionAdded += DisableDirtyActionButton;
        Depot.OnDirtyActionRemoved += EnableDirtyActionButton;
        World.Instance.OnDepotRemoved += CloseIfRemoved;
    }

    protected override void Shutdown()
    {
        Depot.OnDirtyActionAdded -= DisableDirtyActionButton;
        Depot.OnDirtyActionRemoved -= EnableDirtyActionButton;
        World.Instance.OnDepotRemoved -= CloseIfRemoved;
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(Depot.Station.Position);
    }

    public void DamageDepot()
    {
        WorldView.Instance.DamageDepot(Depot);
    }

    /// <summary>
    /// Reacts only to the local player's damage-depot action; other players or other actions leave
    /// the button unchanged.
    /// </summary>
    void DisableDirtyActionButton(Player player, ScriptableObject dirtyAction)
    {
        if (player != WorldView.Instance.Player) return;

        if (dirtyAction == GameData.Data.DirtyActions.DamageDepot)
        {
            uiDamageDepotButton.interactable = false;
        }
    }

    void EnableDirtyActionButton(Player player, ScriptableObject dirtyAction)
    {
        if (player != WorldView.Instance.Player) return;

        if (dirtyAction == GameData.Data.DirtyActions.DamageDepot)
        {
            uiDamageDepotButton.interactable = true;
        }
    }

    void CloseIfRemoved(Depot depot)
    {
        if (depot == Depot)
        {
            Destroy(gameObject);
        }
    }

    void CheckDamageDepot()
    {
        // Locked only in career mode, and only while unlockMission is not below MissionIndex. With
        // unlockMission 3, mission index 3 stays locked and mission index 4 unlocks the action.
        bool locked = World.Instance.CareerMode && !(GameData.Data.DirtyActions.DamageDepot.unlockMission < World.Instance.MissionIndex);
        uiDamageDepotIcon.color = locked ? new Color(1, 1, 1, 0.5f) : new Color(1, 1, 1, 1);
        uiDamageDepotLock.gameObject.SetActive(locked);
        uiDamageDepotLockText.gameObject.SetActive(locked);
        uiDamageDepotDetail.gameObject.SetActive(!locked);
    }

    /// <summary>
    /// Re-checked every frame so the lock lifts as soon as the mission index advances.
    /// </summary>
    private void Update()
    {
        CheckDamageDepot();
    }
}
