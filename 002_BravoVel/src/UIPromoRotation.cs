using UnityEngine;

/// <summary>Shows the main menu's promotions one at a time, moving on every interval seconds.</summary>
public class UIPromoRotation : MonoBehaviour
{
    public GameObject[] promos = new GameObject[0];
    public float interval = 6f;

    private int current;
    private float timer;

    private void OnEnable()
    {
        timer = 0f;
        Show();
    }

    private void Update()
    {
        if (promos.Length < 2)
        {
            return;
        }
        // Real time, so the rotation continues while the game is paused.
        timer += Time.unscaledDeltaTime;
        if (timer >= interval)
        {
            timer = 0f;
            current = (current + 1) % promos.Length;
            Show();
        }
    }

    private void Show()
    {
        for (int i = 0; i < promos.Length; i++)
        {
            if (promos[i] != null)
            {
                promos[i].SetActive(i == current);
            }
        }
    }
}
