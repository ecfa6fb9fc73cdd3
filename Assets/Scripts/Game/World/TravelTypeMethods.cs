/// <summary>
/// Maps a vehicle kind name to its travel type and a cargo flag; e.g. "CargoTrain" gives (Rail,
/// true), and any unknown name falls back to (Road, false).
/// </summary>
public static class TravelTypeMethods {
    public static (TravelType, bool) FromString(string s) {
        return s switch {
            "Bus" => (TravelType.Road, false),
            "Train" => (TravelType.Rail, false),
            "Plane" => (TravelType.Air, false), 
            "Truck" => (TravelType.Road, true),
            "CargoTrain" => (TravelType.Rail, true),
            "CargoPlane" => (TravelType.Air, true),
            _ => (TravelType.Road, false),
        };
    }
}
