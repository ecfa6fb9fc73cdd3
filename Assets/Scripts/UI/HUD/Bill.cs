using UnityEngine;
using UnityEngine.UI;

public class Bill : MonoBehaviour
{
    #region attributes
    private float timeLeft = 3; //seconds
    private Vector2 position;
    #endregion

    #region methods
    /// <summary>
    /// Inits the bill
    /// </summary>
    /// <param name="money"></param>
    /// <param name="position"></param>
    public void Init(long money, Vector2 position)
    {
        this.position = position;
        Text t = GetComponent<Text>();
        // "+" sign cannot be properly displayed, so need to manually add + before the value
        t.color = money > 0 ? new Color(0, 1, 0) : new Color(1, 0, 0);
        t.text = (money > 0) ? "+" + money.ToString() : money.ToString();
        GetComponentInChildren<Image>().color = t.color;

        // Runs one frame's step right away so the bill is placed and tinted before it is first
        // drawn.
        Update();
    }

    public void Update()
    {
        timeLeft -= Time.deltaTime;
        // Rises 10 world units per second, about 30 over its lifetime.
        position.y += Time.deltaTime * 10;
        transform.position = WorldView.Instance.MainCamera.WorldToScreenPoint(position);
        Text t = GetComponent<Text>();
        Color c = t.color;
        // Fades linearly from 1 to 0; with 1.5 seconds left alpha is 0.5. The divisor must match
        // the starting timeLeft.
        c.a = timeLeft / 3;
        t.color = c;
        GetComponentInChildren<Image>().color = c;

        if (timeLeft <= 0)
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
