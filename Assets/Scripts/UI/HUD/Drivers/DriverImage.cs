using UnityEngine;
using UI = UnityEngine.UI;

/// <summary>
/// Image component visualizing a driver.
/// </summary>
public class DriverImage : MonoBehaviour {

	/// <summary>
	/// image for hair
	/// </summary>
	[SerializeField]
	private UI.Image uiHair;

	/// <summary>
	/// image for eyes
	/// </summary>
	[SerializeField]
	private UI.Image uiEyes;

	/// <summary>
	/// image for mouth
	/// </summary>
	[SerializeField]
	private UI.Image uiMouth;

	/// <summary>
	/// image for male
	/// </summary>
	[SerializeField]
	private Sprite man;

	/// <summary>
	/// image for female
	/// </summary>
	[SerializeField]
	private Sprite woman;

	/// <summary>
	/// visualized driver face.
	/// </summary>
	public Vehicle.Face Face { get; private set; }

	/// <summary>
	/// Setup driver image.
	/// </summary>
	public void Setup(Vehicle.Face face) {
		Face = face;
		// Each index wraps with modulo, so Hair 7 with 5 sprites uses index 2. The values must be
		// non-negative, and DriverFaceDatabase.Load must have run first.
		if (face.Woman) {
            // female
            GetComponent<UI.Image>().sprite = woman;
			uiHair.sprite = DriverFaceDatabase.WomanHairSprites[face.Hair % DriverFaceDatabase.WomanHairSprites.Length];
			uiEyes.sprite = DriverFaceDatabase.WomanEyesSprites[face.Eyes % DriverFaceDatabase.WomanEyesSprites.Length];
			uiMouth.sprite = DriverFaceDatabase.WomanMouthSprites[face.Mouth % DriverFaceDatabase.WomanMouthSprites.Length];
		} else {
            // male
            GetComponent<UI.Image>().sprite = man;
            uiHair.sprite = DriverFaceDatabase.ManHairSprites[face.Hair % DriverFaceDatabase.ManHairSprites.Length];
			uiEyes.sprite = DriverFaceDatabase.ManEyesSprites[face.Eyes % DriverFaceDatabase.ManEyesSprites.Length];
			uiMouth.sprite = DriverFaceDatabase.ManMouthSprites[face.Mouth % DriverFaceDatabase.ManMouthSprites.Length];
		}
	}
}
