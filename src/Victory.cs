using UnityEngine;

public class Victory : MonoBehaviour
{
    [SerializeField] private GameObject winPanel;
    [SerializeField] private GameObject losePanel;
    [SerializeField] private GameObject[] stars;

    /// <summary>
    /// Shows the first starCount stars and hides the rest; 0 or less hides all.
    /// </summary>
    public void Win(int starCount)
    {
        winPanel.SetActive(true);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < starCount);
        }
    }

    public void Lose()
    {
        losePanel.SetActive(true);
    }
}
