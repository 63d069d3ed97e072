/*
 * Fills the end-of-level window from SetUpWinWindow and keeps the level and the next level so the
 * restart and next buttons can replay them. A win with stars starts a coroutine that counts the
 * score up from zero, revealing stars as it passes thresholds. Otherwise the score is shown at
 * once, and a loss plays the game-over sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MenuWin : MonoBehaviour
{
    public TextMeshProUGUI LevelNumberField;
    public TextMeshProUGUI BestScoreField;

    public TextMeshProUGUI CurrentScoreField;
    public TextMeshProUGUI TargetScoreField;

    public GameObject star1Go;
    public GameObject star2Go;
    public GameObject star3Go;

    private Map _currentLevel;
    private Map _nextLevel;

    private void OnEnable()
    {
    }

    /// <summary>
    /// The star objects are hidden before anything else, so a window shown again starts with no
    /// stars; the null checks let the text and star fields be left unassigned.
    /// </summary>
    public void SetUpWinWindow(int currentScore, int currentStars, Map level, Map nextLevel, bool isWin)
    {
        _currentLevel = level;
        _nextLevel = nextLevel;

        if (star1Go != null) { star1Go.SetActive(false); }
        if (star2Go != null) { star2Go.SetActive(false); }
        if (star3Go != null) { star3Go.SetActive(false); }

        if (LevelNumberField != null && _currentLevel != null)
        {
            //Номер уровня
            LevelNumberField.text = _currentLevel.LevelNumber.ToString();
        }

        if (BestScoreField != null && _currentLevel != null)
        {
            //Рекорд, счет
            BestScoreField.text = _currentLevel.BestScore.ToString();
        }

        if (TargetScoreField != null && _currentLevel != null)
        {
            //Цель для получения звезд
            TargetScoreField.text = _currentLevel.TargetScore.ToString();
        }

        // A win with zero stars skips the animation and just prints the score.
        if (isWin && currentStars != 0)
        {
            //если есть очки и звезды, то запускаем
            StartCoroutine(MenuCompleteScoring(currentScore, currentStars));
        }
        else
        {
            if (CurrentScoreField != null)
            {
                CurrentScoreField.text = currentScore.ToString();
            }
        }

        if (!isWin)
        {
            //если проегрыш
            SoundBase.Instance.PlayOneShot(SoundBase.Instance.gameOver[0], false);
        }
    }

    private IEnumerator MenuCompleteScoring(int currentScore, int currentStars)
    {
        yield return new WaitForSeconds(0.1f);
        CurrentScoreField.text = "0";
        // The count-up lasts 0.4 seconds per star but at least 0.5, so a single star still gets
        // 0.5 seconds, spread over 20 equal waits.
        float totalTime = currentStars * 0.4f;
        if (totalTime < 0.5f)
        {
            totalTime = 0.5f;
        }

        int totalSteps = 20;
        // currentScore / totalSteps is integer division before rounding: 1000 gives a step of 50,
        // and scores below 20 give 0, which is raised to 1.
        int oneStep = Mathf.RoundToInt(currentScore / totalSteps);
        if (oneStep < 1)
        {
            oneStep = 1;
        }
        float timeWait = totalTime / totalSteps;

        int valueToShowStar1 = 0;
        int valueToShowStar2 = 0;
        int valueToShowStar3 = 0;

        if (currentStars == 1)
        {
            valueToShowStar1 = currentScore - oneStep * 2;
        }

        if (currentStars == 2)
        {
            valueToShowStar1 = currentScore / 2 - oneStep;
            valueToShowStar2 = currentScore - oneStep * 2;
        }

        // Each star appears a step before its share of the score and the last star two steps
        // before the end: for 1000 and three stars the thresholds are 283, 616 and 900.
        if (currentStars == 3)
        {
            valueToShowStar1 = currentScore / 3 - oneStep;
            valueToShowStar2 = 2 * currentScore / 3 - oneStep;
            valueToShowStar3 = currentScore - oneStep * 2;
        }

        yield return new WaitForSeconds(0.1f);
        SoundBase.Instance.PlayOneShot(SoundBase.Instance.complete[0], false);

        bool star1 = false;
        bool star2 = false;
        bool star3 = false;

        yield return new WaitForSeconds(0.1f);

        // With 1000 and step 50 the counter shows 0, 50, … 1000 over 21 waits.
        for (int i = 0; i <= currentScore; i += oneStep)
        {
            CurrentScoreField.text = i.ToString();

            // The else-if chain reveals at most one star per step, so stars whose thresholds are
            // passed together appear on consecutive steps: with the example thresholds they show
            // at 300, 650 and 900.
            if (!star1 && currentStars >= 1 && i >= valueToShowStar1)
            {
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.star[0], false);
                star1Go.SetActive(true);
                star1 = true;
            }
            else if (!star2 && currentStars >= 2 && i >= valueToShowStar2)
            {
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.star[1], false);
                star2Go.SetActive(true);
                star2 = true;
            }
            else if (!star3 && currentStars >= 3 && i >= valueToShowStar3)
            {
                SoundBase.Instance.PlayOneShot(SoundBase.Instance.star[2], false);
                star3Go.SetActive(true);
                star3 = true;
            }

            yield return new WaitForSeconds(timeWait);
        }

        //Ставим последний счет
        CurrentScoreField.text = currentScore.ToString();
    }

    /// <summary>
    /// Both buttons pass true to PlayLevel and use the levels stored by SetUpWinWindow, so that
    /// call must come first.
    /// </summary>
    public void UiButtonRestart()
    {
        if (GodScript.Instance != null)
        {
            GodScript.Instance.PlayLevel(_currentLevel, true);
        }
    }

    public void UiButtonNext()
    {
        if (GodScript.Instance != null)
        {
            GodScript.Instance.PlayLevel(_nextLevel, true);
        }
    }
}
