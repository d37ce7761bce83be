/*
 * Shows one side's score as a slider bar with a floating +N label and a bonus line. AddScore
 * counts points at once in currentScore but queues them in scoreAdd. The ScoreUpdate coroutine
 * started in Start drains that queue into the bar over several frames, so GetScore can run ahead
 * of the bar. Each addition is also forwarded to an optional topScore bar.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PlayerScore : MonoBehaviour
{
    [SerializeField]private Slider score;
    /// <summary>
    /// Optional bar that receives every addition, without the bonus text.
    /// </summary>
    [SerializeField]private PlayerScore topScore;
    [SerializeField]private Text name;
    [SerializeField]private TMPro.TextMeshProUGUI scoreText;
    [SerializeField]private TMPro.TextMeshProUGUI scoreAddText;
    [SerializeField]private Text bonusText;
    [SerializeField]private float speed = 10;

    public int GetScore => currentScore;

    private int currentScore;
    /// <summary>
    /// Points added but not yet shown on the bar.
    /// </summary>
    private float scoreAdd;
    /// <summary>
    /// Set by the first hit of a burst and cleared by ScoreUpdate 0.7 seconds later, so only that
    /// hit punches the label and moves it.
    /// </summary>
    private bool _tweening;
    private bool _tweeningBonus;
    private Camera _cam;
    [SerializeField] private Canvas _canvas;

    void Start()
    {
        
        StartCoroutine(ScoreUpdate());
        _cam = Camera.main;
        // The label moves under the root object, whose Canvas AddScore uses to place it at a
        // screen position.
        scoreAddText.transform.SetParent(gameObject.transform.root);
        _canvas = gameObject.transform.root.GetComponent<Canvas>();
    }

    public void SetName(string _name)
    {
        name.text = _name;
    }

    public string GetName()
    {
        return name.text;
    }

    /// <summary>
    /// Resets the score to zero and sets the bar maximum; GameManager.Init passes the combined
    /// building maximum.
    /// </summary>
    public void SetScore(int maxScore)
    {
        currentScore = 0;
        score.minValue = 0;
        score.value = 0;
        score.maxValue = maxScore;
        scoreText.text = $"{(int)score.value}/{(int)score.maxValue}";
        scoreAddText.text = "";
        bonusText.text = "";
    }

    public void AddScore(int _score,string bonus = "")
    {
        scoreAdd+=_score;
        currentScore += _score;
        // The amount shown is capped at the room left on the bar: with maximum 700, value 650 and
        // 100 pending, it shows +50.
        scoreAddText.text = scoreAdd > 0 ? $"+{Mathf.Clamp((int)scoreAdd,0,(int)score.maxValue-(int)score.value)}" : "";
        
        if(!_tweening)
        {
            scoreAddText.transform.DOPunchScale(Vector3.one*0.1f, 0.6f, 10,1);
            _tweening = true;
            var screenPos = _cam.WorldToScreenPoint(BombTrigger.collisionPoint);
            // The world hit point becomes screen pixels, and dividing by the canvas scale factor
            // turns them into canvas units.
            scoreAddText.GetComponent<RectTransform>().anchoredPosition = screenPos / _canvas.scaleFactor;
        }

        if (!string.IsNullOrEmpty(bonus) && !_tweeningBonus)
        {
            bonusText.transform.DOPunchScale(Vector3.one*0.1f, 0.6f, 10,1);
            bonusText.text = bonus;
            _tweeningBonus = true;
        }
        if (topScore)
        {
            topScore.AddScore(_score);
        }
    }

    /// <summary>
    /// Runs for the object's lifetime. When points are pending it first waits 0.7 seconds, during
    /// which further hits join the same burst, then resets the punch flags, scales and bonus text
    /// and fills the bar frame by frame. Between passes it sleeps half a second.
    /// </summary>
    IEnumerator ScoreUpdate()
    {
        while (true)
        {
            if (scoreAdd > 0)
            {
                yield return new WaitForSeconds(0.7f);
                _tweening = false;
                _tweeningBonus = false;
            
                scoreAddText.transform.localScale = Vector3.one;
                bonusText.transform.localScale = Vector3.one;
                bonusText.text = "";
            }

            while (scoreAdd > 0)
            {
                // Fills at speed × maxValue per second, so speed 10 with a maximum of 700 gives
                // 7000 per second.
                var add = Mathf.Min(Time.deltaTime * speed * score.maxValue, scoreAdd);
                score.value += add;
                scoreAdd -= add;
                scoreAddText.text = scoreAdd > 0 ? $"+{Mathf.Clamp((int)scoreAdd,0,(int)score.maxValue-(int)score.value)}" : "";
                scoreText.text = $"{Mathf.RoundToInt(score.value)}/{(int)score.maxValue}";
                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

}
