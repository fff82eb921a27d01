/*
 * Adds points to a running score and rewrites the score label each time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreTracker: MonoBehaviour {
  public int score;
  public Text ui_score;

  public void AddScore(int amount) {
    score += amount;
    ui_score.text = "Score: " + score.ToString();
  }
}
