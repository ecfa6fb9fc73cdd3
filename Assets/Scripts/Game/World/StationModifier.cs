/// <summary>
/// Holds a demand modifier attached to a station: separate factor sets for people and cargo plus a
/// maximum distance, fixed at construction and exposed read-only. Station.AddModifier and
/// RemoveModifier attach and detach it, and that triggers a demand recalculation for the station.
/// The nested Factors struct serializes and dumps its own fields, and the modifier calls it for
/// people first, then cargo, then writes maxDistance.
/// </summary>
public class StationModifier : Serializer.SerializableObject
{
    public struct Factors
    {
        public float IncomingFactor;
        public float OutgoingFactor;
        public bool DisableIncoming;
        public bool DisableOutgoing;
        public bool CountryQuarantine;

        /// <summary>
        /// Field order here is the saved layout of each factor set, so it must stay fixed.
        /// </summary>
        public void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref IncomingFactor);
            serializer.Serialize(ref OutgoingFactor);
            serializer.Serialize(ref DisableIncoming);
            serializer.Serialize(ref DisableOutgoing);
            serializer.Serialize(ref CountryQuarantine);
        }

        public void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"IncomingFactor = {IncomingFactor}");
            feedbackDump.AddValue($"OutgoingFactor = {OutgoingFactor}");
            feedbackDump.AddValue($"DisableIncoming = {DisableIncoming}");
            feedbackDump.AddValue($"DisableOutgoing = {DisableOutgoing}");
            feedbackDump.AddValue($"CountryQuarantine = {CountryQuarantine}");
        }
    }

    /// <summary>
    /// Factors is a struct, so these properties return copies; changing a returned copy does not
    /// alter the modifier.
    /// </summary>
    public Factors PeopleFactors { get { return this.peopleFactors; } }
    public Factors CargoFactors { get { return this.cargoFactors; } }
    public float MaxDistance { get { return this.maxDistance; } }

    Factors peopleFactors;
    Factors cargoFactors;
    float maxDistance;

    public StationModifier(Serializer.LoadConstructor loadConstructor) { }
    internal StationModifier(Factors peopleFactors, Factors cargoFactors, float maxDistance)
    {
        this.peopleFactors = peopleFactors;
        this.cargoFactors = cargoFactors;
        this.maxDistance = maxDistance;
    }

    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        this.peopleFactors.Serialize(serializer);
        this.cargoFactors.Serialize(serializer);
        serializer.Serialize(ref this.maxDistance);
    }

    /// <summary>
    /// Each factor set is written inside its own named section, after maxDistance.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue($"maxDistance = {maxDistance}");
        feedbackDump.BeginSection("PeopleFactors");
        peopleFactors.Dump(feedbackDump);
        feedbackDump.EndSection();
        feedbackDump.BeginSection("CargoFactors");
        cargoFactors.Dump(feedbackDump);
        feedbackDump.EndSection();
    }
}
