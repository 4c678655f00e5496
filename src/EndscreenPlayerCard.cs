using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One actor's row under its team on the end screen.
/// </summary>
public class EndscreenPlayerCard : MonoBehaviour
{
    public Text nameLabel;
    public Text scoreLabel;

    public void UpdateInfo(Actor actor, int score)
    {
        nameLabel.text = actor.name;
        scoreLabel.text = string.Format("{0:N0} pts", score);
    }
}
