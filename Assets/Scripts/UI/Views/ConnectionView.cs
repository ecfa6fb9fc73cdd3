/*
 * Draws one connection on the map as a way line and picks its material from a set of highlight
 * flags. Setup stores the Connection. Initialize then builds the line, copies the two pulsing
 * materials, applies the material and subscribes to path and language changes, and Shutdown
 * removes the path and language handlers. Each flag property stores its value and calls
 * UpdateMaterial, and Highlight and VehicleHighlight also mark the connection's stations through
 * WorldView's station views. Update animates the alpha of the tutorial glow and highlight
 * materials each frame while those flags are set.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class ConnectionView : InitBehaviour
{
	public Connection Connection { get; private set; }

	[SerializeField] private Material materialNormal;
	[SerializeField] private Material materialHighlight;
	[SerializeField] private Material materialVehicleHighlight;
	[SerializeField] private Material materialDropHighlight;
	[SerializeField] private Material materialDropHighlight2;
	[SerializeField] private Material materialGlow;
	[SerializeField] private Material materialTutorialGlow;

	private bool highlight;
	private bool vehicleHighlight;
	private bool dropHighlight;
	private bool dropHighlight2;
	private bool glow;
	private bool tutorialGlow;
	private Color color;

	private float lineWidthFactor = 1.0f;

	public void Setup(Connection connection)
	{
		// Setup connection
		PreInit();
		// Initialize and every property below dereference Connection, so it has to be assigned
		// here before any of them run.
		this.Connection = connection;
		PostInit();
	}

	protected override void Initialize()
	{
		this.Connection.OnPathChanged += PathChanged;
		// Only notifies the tutorial; the null-conditional skips the call when no tutorial
		// instance exists.
		this.Connection.OnVehicleAdded += (Vehicle Vehicle) => { Tutorial.Instance?.VehicleAssigned(); };

		// Create visual entity
		GenerateVisualPath();

		// Check achivements
		if (this.Connection.Player == WorldView.Instance.Player)
		{
			Achievements.CheckTravellingSalesman(this.Connection);
		}

		// The station highlight colour is read from the highlight material before that material is
		// copied. Its alpha is forced to 1 so stations show it fully opaque while Update dims the
		// material itself.
		color = materialHighlight.color;
		color.a = 1.0f;

		// new Material makes a copy, so the per-frame alpha changes in Update land on this view's
		// copies and leave the assigned materials unchanged.
		materialTutorialGlow = new Material(materialTutorialGlow);
		materialHighlight = new Material(materialHighlight);

		UpdateMaterial();

		// A Highlight set before this point showed the stations with color still at its default
		// value, so they are shown again with the colour just read.
		if (highlight == true)
		{
			// Update connection highlight
			foreach (Station station in this.Connection.Stations)
			{
				WorldView.Instance.StationViews[station.GlobalStationIndex].ShowRouteHighlight(color);
			}
		}

		// Update name on language change
		TextDatabase.OnCurrentLanguageChanged += UpdateName;
	}

	protected override void Shutdown()
	{
		// Unregister events
		this.Connection.OnPathChanged -= PathChanged;
		TextDatabase.OnCurrentLanguageChanged -= UpdateName;
	}

	private void UpdateName()
	{
		name = GenerateConnectionName();
	}

	private void PathChanged()
	{
		GenerateVisualPath();

		// Check achivements
		if (this.Connection.Player == WorldView.Instance.Player)
		{
			Achievements.CheckTravellingSalesman(this.Connection);
		}
	}

	/// <summary>
	/// Rebuilds the line from the connection's subconnection routes. It runs once from Initialize
	/// and again on every path change, and it also refreshes the object name.
	/// </summary>
	private void GenerateVisualPath()
	{
		// Update name
		name = GenerateConnectionName();

		List<Vector2> positions;

		// With one subconnection the route's own position list is passed straight to the renderer,
		// without building a new list.
		if (this.Connection.Subconnections.Count == 1)
		{
			// Find position entries
			positions = this.Connection.Subconnections[0].Route.Positions;
		}
		else
		{
			// Find total amount of positions
			int count = 0;
			foreach (Connection.Subconnection subconnection in this.Connection.Subconnections)
			{
				count = subconnection.Route.NodeCount;
			}

			// Gather all position entries
			positions = new List<Vector2>(count);
			// Later routes drop their first position, so the point where two routes meet is added
			// once. For example, routes of 3 and 4 points give 3 + 3 = 6 positions.
			positions.AddRange(this.Connection.Subconnections[0].Route.Positions);
			for (int i = 1; i < this.Connection.Subconnections.Count; i++)
			{
				List<Vector2> localPositions = this.Connection.Subconnections[i].Route.Positions;
				// GetRange(1, Count - 1) expects each later route to hold at least one position;
				// an empty list gives a count of -1 and throws.
				positions.AddRange(localPositions.GetRange(1, localPositions.Count - 1));
			}
		}

		// Draw line
		switch (this.Connection.TravelType)
		{
		// Road routes are drawn plain, rail routes with crosses and air routes dashed. Any other
		// travel type leaves the renderer as it was.
		case TravelType.Road:
			GetComponent<WayRenderer>().Setup(positions);
			break;

		case TravelType.Rail:
			GetComponent<WayRenderer>().SetupWithCross(positions);
			break;

		case TravelType.Air:
			GetComponent<WayRenderer>().SetupDashed(positions);
			break;
		}

		// Route highlights are cleared on every station view, including stations outside this
		// connection, before this connection's new station set is marked.
		if (highlight == true)
		{
			// Update station highlights
			foreach (StationView stationView in WorldView.Instance.StationViews)
			{
				stationView.HideRouteHighlight();
			}

			// Update connection highlight
			foreach (Station station in this.Connection.Stations)
			{
				WorldView.Instance.StationViews[station.GlobalStationIndex].ShowRouteHighlight(color);
			}
		}
	}

	/// <summary>
	/// Joins the translated station names in order, for example "A - B - C". It needs at least one
	/// station, because Stations[0] is read unconditionally.
	/// </summary>
	private string GenerateConnectionName()
	{
		string name = TextDatabase.Translate(this.Connection.Stations[0].Name);
		for (int i = 1; i < this.Connection.Stations.Count; i++)
		{
			name += " - ";
			name += TextDatabase.Translate(this.Connection.Stations[i].Name);
		}
		return name;
	}

	public bool Highlight
	{
		get { return highlight; }
		set
		{
			highlight = value;

			// Marks or unmarks every station of this connection. The material is then chosen by
			// UpdateMaterial, where other flags can take precedence.
			if (value == true)
			{
				foreach (Station station in this.Connection.Stations)
				{
					WorldView.Instance.StationViews[station.GlobalStationIndex].ShowRouteHighlight(color);
				}
			}
			else
			{
				foreach (Station station in this.Connection.Stations)
				{
					WorldView.Instance.StationViews[station.GlobalStationIndex].HideRouteHighlight();
				}
			}

			UpdateMaterial();
		}
	}

	public bool VehicleHighlight
	{
		get { return vehicleHighlight; }
		set
		{
			vehicleHighlight = value;

			if (value == true)
			{
				foreach (Station station in this.Connection.Stations)
				{
					// Vehicle highlighting uses this fixed colour instead of the colour taken from
					// the highlight material.
					WorldView.Instance.StationViews[station.GlobalStationIndex].ShowRouteHighlight(new Color(161.0f / 255.0f, 219.0f / 255.0f, 0.0f));
				}
			}
			else
			{
				foreach (Station station in this.Connection.Stations)
				{
					WorldView.Instance.StationViews[station.GlobalStationIndex].HideRouteHighlight();
				}
			}

			UpdateMaterial();
		}
	}

	public bool DropHighlight
	{
		get { return dropHighlight; }
		set
		{
			dropHighlight = value;

			UpdateMaterial();
		}
	}

	public bool DropHighlight2
	{
		get { return dropHighlight2; }
		set
		{
			dropHighlight2 = value;

			UpdateMaterial();
		}
	}

	public bool Glow
	{
		get { return glow; }
		set
		{
			glow = value;

			UpdateMaterial();
		}
	}

	public bool TutorialGlow
	{
		get { return tutorialGlow; }
		set
		{
			tutorialGlow = value;

			UpdateMaterial();
		}
	}

	/// <summary>
	/// Flags are checked in a fixed precedence: tutorial glow, drop highlight 2, drop highlight,
	/// glow, vehicle highlight, highlight, and finally the normal material. Only the first set flag
	/// decides the material.
	/// </summary>
	private void UpdateMaterial()
	{
		if (tutorialGlow == true)
		{
			GetComponent<MeshRenderer>().material = materialTutorialGlow;
		}
		else
		{
            if (dropHighlight2 == true)
            {
                GetComponent<MeshRenderer>().material = materialDropHighlight2;
            }
            else  if (dropHighlight == true)
			{
				GetComponent<MeshRenderer>().material = materialDropHighlight;
			}
			else if (glow == true)
			{
				GetComponent<MeshRenderer>().material = materialGlow;
			}
			else if (vehicleHighlight == true)
			{
				GetComponent<MeshRenderer>().material = materialVehicleHighlight;
			}
			else if (highlight)
			{
				GetComponent<MeshRenderer>().material = materialHighlight;
			}
			else
			{
				GetComponent<MeshRenderer>().material = materialNormal;
			}
		}
	}

	public float LineWidthFactor
	{
		get { return lineWidthFactor; }
		set
		{
			lineWidthFactor = value;

			// All seven materials receive the same shader thickness factor, so the width stays the
			// same whichever material UpdateMaterial picks.
			materialNormal.SetFloat("_ThicknessFactor", value);
			materialHighlight.SetFloat("_ThicknessFactor", value);
			materialVehicleHighlight.SetFloat("_ThicknessFactor", value);
			materialDropHighlight.SetFloat("_ThicknessFactor", value);
            materialDropHighlight2.SetFloat("_ThicknessFactor", value);
            materialGlow.SetFloat("_ThicknessFactor", value);
			materialTutorialGlow.SetFloat("_ThicknessFactor", value);
		}
	}

	void Update()
	{
		// Update glow
		if (tutorialGlow == true)
		{
			Color color = materialTutorialGlow.GetColor("_Color");
			Color outlineColor = materialTutorialGlow.GetColor("_OutlineColor");
			// Sin lies in [-1, 1], so the alpha swings between 0.4 and 1.0. At 5 radians per
			// second one cycle takes about 1.26 seconds.
			color.a = Mathf.Sin(Time.time * 5.0f) * 0.3f + 0.7f;
			outlineColor.a = color.a;
			materialTutorialGlow.SetColor("_Color", color);
			materialTutorialGlow.SetColor("_OutlineColor", outlineColor);
		}

		// Update highlight
		if (highlight == true)
		{
			Color color = materialHighlight.GetColor("_Color");
			Color outlineColor = materialHighlight.GetColor("_OutlineColor");
			color.a = Mathf.Sin(Time.time * 5.0f) * 0.3f + 0.7f;
			outlineColor.a = color.a;
			materialHighlight.SetColor("_Color", color);
			materialHighlight.SetColor("_OutlineColor", outlineColor);
		}
	}
}
