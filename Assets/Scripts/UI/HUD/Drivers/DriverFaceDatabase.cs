using UnityEngine;

/// <summary>
/// Database class for ドライバーの shape sprite.
/// </summary>
public static class DriverFaceDatabase {
	/// <summary>
	/// Sprites that represent the driver shape 'hair' man.
	/// </summary>
	public static Sprite[] ManHairSprites;

	/// <summary>
	/// Sprites that represent the driver shape 'eyes' man.
	/// </summary>
	public static Sprite[] ManEyesSprites;

	/// <summary>
	/// Sprites that represent the driver shape 'mouth/beard' man.
	/// </summary>
	public static Sprite[] ManMouthSprites;

	/// <summary>
	/// Sprites that represent the driver shape 'hair' woman.
	/// </summary>
	public static Sprite[] WomanHairSprites;

	/// <summary>
	/// Sprites that represent the driver shape 'eyes' woman.
	/// </summary>
	public static Sprite[] WomanEyesSprites;

	/// <summary>
	/// Sprites that represent the driver shape 'mouth/lips' woman.
	/// </summary>
	public static Sprite[] WomanMouthSprites;

	/// <summary>
	/// ドライバーの shape sprite を読み込みます。
	/// </summary>
	public static void Load() {
		// This must run before DriverImage.Setup, because the arrays stay null until then. If a
		// folder is empty, its array has length zero and the modulo in Setup throws.
		ManHairSprites = Resources.LoadAll<Sprite>("Drivers/Man/hair/");
		ManEyesSprites = Resources.LoadAll<Sprite>("Drivers/Man/eyes/");
		// Mouth sprites come from the beard folder for men and the lips folder for women.
		ManMouthSprites = Resources.LoadAll<Sprite>("Drivers/Man/beard/");

		WomanHairSprites = Resources.LoadAll<Sprite>("Drivers/Woman/hair/");
		WomanEyesSprites = Resources.LoadAll<Sprite>("Drivers/Woman/eyes/");
		WomanMouthSprites = Resources.LoadAll<Sprite>("Drivers/Woman/lips/");
	}
}
