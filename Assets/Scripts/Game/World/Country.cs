using System.Collections.Generic;
using UnityEngine;

public class Country : Serializer.SerializableObject {
    private int countryIndex;
    private int licenseCost;

    /// <summary>
    /// The license cost of the country.
    /// </summary>
    public int LicenseCost {
        get {
            return licenseCost;
        }
    }

    /// <summary>
    /// The number of cities in the country.
    /// </summary>
    public int CityCount {
        get {
            // Counts stations, so each city is taken to have one station.
            return stations.Count;
        }
    }

    /// <summary>
    /// The name of the country.
    /// </summary>
    public string Name {
        get {
            // Name and shape come from Map.countries and are not saved, so countryIndex must stay
            // valid there.
            return Map.countries[countryIndex].name;
        }
    }

    /// <summary>
    /// The vertices of the country.
    /// </summary>
    public Vector2[] Vertices {
        get {
            return Map.countries[countryIndex].vertices;
        }
    }

    /// <summary>
    /// The indices into the vertices of the country that form triangles.
    /// </summary>
    public int[] Indices {
        get {
            return Map.countries[countryIndex].indices;
        }
    }

    /// <summary>
    /// The position of the country
    /// </summary>
    public Vector2 Position {
        get {
            return Map.countries[countryIndex].position;
        }
    }

    /// <summary>
    /// The list of stations in the country.
    /// </summary>
    public IReadOnlyList<Station> Stations {
        get {
            // This is the live list behind a read-only interface, so later AddStation calls show
            // up in it.
            return stations;
        }
    }

    private List<Station> stations = new List<Station>();



    public Country(Serializer.LoadConstructor loadConstructor) {
    }

    internal Country(int countryIndex) {
        this.countryIndex = countryIndex;
    }


    /// <summary>
    /// Adds a new station and updates licensing prices.
    /// </summary>
    internal void AddStation(Station station) {
        // A station size not listed adds nothing to the cost, but the station is still counted.
        int licenseCost = 0;
        switch (station.Size) {
            case StationSize.Small:
                licenseCost = GameData.Data.SmallCityLicenseCost;
                break;
            case StationSize.Medium:
                licenseCost = GameData.Data.MediumCityLicenseCost;
                break;
            case StationSize.Large:
                licenseCost = GameData.Data.LargeCityLicenseCost;
                break;
        }

        // The cost builds up per station: a small city costing 100 and a large one costing 300
        // give a license cost of 400.
        this.licenseCost += licenseCost;
        stations.Add(station);
    }


    void Serializer.SerializableObject.Serialize(Serializer serializer) {
        serializer.Serialize(ref countryIndex);
        // The saved total is loaded as it is and not rebuilt from the stations.
        serializer.Serialize(ref licenseCost);

        serializer.SerializeList(ref stations, delegate (ref Station station) { serializer.Serialize(ref station); });
    }
}
