/// <summary>
/// The three transport modes that vehicles, depots, connections and subsidiaries are keyed by.
/// </summary>
public enum TravelType {
    Road,
    Rail,
    Air
}
