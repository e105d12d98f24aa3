/*
 * Stage clear screen. On enable it shows the highscore, the score, the remaining time and the
 * achievement stars from the battle's Score, then queues CalcurateScore on the TaskChainService.
 * CalcurateScore adds the time bonus and tweens the time down to 0 and the score up to its new
 * value. A tap during the tweens skips them. When the score tween finishes, a new highscore is
 * shown with its record icon.
 */
using UnityEngine;

public class ClearView : MonoBehaviour
{
    [SerializeField]
    private UISpriteNumber highscoreNumber;

    [SerializeField]
    private UISpriteNumber scoreNumber;

    [SerializeField]
    private UISpriteNumber timeNumber;

    [SerializeField]
    private UISpriteArray starArray;

    [SerializeField]
    private GameObject newIcon;

    private Score mScore;
    private bool mCanSkipCalcurateScore;

    public static ClearView Find(Transform uiRoot)
    {
        return uiRoot.Find("View/Clear").GetComponent<ClearView>();
    }

    void OnEnable()
    {
        mScore = BattleController.Instance.Score;

        highscoreNumber.number = mScore.GetHighscore();
        scoreNumber.number     = mScore.GetValue();
        timeNumber.number      = mScore.GetRemainTime();

        starArray.SetActive(mScore.GetAchievement());

        GameKit.TaskChainService service = GameKit.ServiceUtil.Service<GameKit.TaskChainService>();
        var taskQueue = service.TaskQueue();
        taskQueue.Add(CalcurateScore, 1f);
        service.DoTaskChain(taskQueue);
    }

    private void CalcurateScore()
    {
        mCanSkipCalcurateScore = true;

        // The duration is taken before AddTimeBonus runs and is a tenth of the remaining time, so
        // 30 left gives a 3 second tween.
        float tweenDuration = mScore.GetRemainTime() * 0.1f;
        mScore.AddTimeBonus();

        // Tween to gain time bonus score
        timeNumber.TweenNumberTo(0, tweenDuration, null);

        // Tween to gain score
        scoreNumber.TweenNumberTo( mScore.GetValue(), tweenDuration, OnFinishedCalcurate );
    }

    private void OnFinishedCalcurate()
    {
        if(mScore.IsHighscore())
        {
            highscoreNumber.number = mScore.GetHighscore();
            newIcon.SetActive(true);
            newIcon.GetComponent<Animation>().Play(); // Play new record particle
        }

        // Taps skip the tweens only from their start until the score tween's completion callback.
        mCanSkipCalcurateScore = false;
    }

    void Update()
    {
        if(mCanSkipCalcurateScore && Input.GetMouseButtonDown(0) )
        {
            timeNumber.SkipTween();
            scoreNumber.SkipTween();
        }
    }

    void OnDisable()
    {
        // Reverses UIDisable on this object when the view closes.
        UIDisable.EnableUI(gameObject);
    }
}
