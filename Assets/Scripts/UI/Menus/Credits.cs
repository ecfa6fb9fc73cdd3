/*
 * Reads the backers list from streaming assets and shows it in pages of twelve names across three
 * text columns. The panel destroys itself after the last page, or when Escape is pressed.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
	[SerializeField]
	private Text uiBackers1;
	[SerializeField]
	private Text uiBackers2;
	[SerializeField]
	private Text uiBackers3;

	private string[] backers;
	private int nextBacker;

	private void Start()
	{
		// Get Backers text
		var text = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Backers.txt"));
		backers = text.Split('\n');
	}

	private void OnEnable()
	{
		nextBacker = 0;
	}

	public void FillBackers()
	{
		// Once every name has been shown, the next call closes the credits rather than showing an
		// empty page.
		if (nextBacker >= backers.Length)
		{
			Back();
			return;
		}
		uiBackers1.text = NextBacker() + "\n" + NextBacker() + "\n" + NextBacker() + "\n" + NextBacker();
		uiBackers2.text = NextBacker() + "\n" + NextBacker() + "\n" + NextBacker() + "\n" + NextBacker();
		uiBackers3.text = NextBacker() + "\n" + NextBacker() + "\n" + NextBacker() + "\n" + NextBacker();
	}

	private string NextBacker()
	{
		// Past the end this returns an empty string, so a last page with fewer than twelve names
		// leaves blank lines.
		return nextBacker < backers.Length ? backers[nextBacker++] : "";
	}

	public void Back()
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Back();
		}
	}
}
