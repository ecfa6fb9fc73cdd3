/// <summary>
/// Holds a tag's data together with incoming and outgoing bonuses, each rolled at creation as a
/// random float between the data's minimum and maximum. GenerateBonuses rolls them again, and
/// Serialize stores the data reference with both rolled values.
/// </summary>
public class Tag : Serializer.SerializableObject {
    private TagData data;
    private float incomingBonus;
    private float outgoingBonus;

    public TagData Data => data;
    public float IncomingBonus => incomingBonus;
    public float OutgoingBonus => outgoingBonus;

    public Tag(Serializer.LoadConstructor loadConstructor) { }
    internal Tag(TagData data) {
        this.data = data;
        GenerateBonuses();
    }

    public void GenerateBonuses() {
        incomingBonus = UnityEngine.Random.Range(Data.MinIncomingBonus, Data.MaxIncomingBonus);
        outgoingBonus = UnityEngine.Random.Range(Data.MinOutgoingBonus, Data.MaxOutgoingBonus);
    }

    void Serializer.SerializableObject.Serialize(Serializer serializer) {
        serializer.Serialize(ref data);
        serializer.Serialize(ref incomingBonus);
        serializer.Serialize(ref outgoingBonus);
    }
}
