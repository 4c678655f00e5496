/*
 * Shows one team's placement text and score, with thousands separators and a pts suffix, on the
 * end screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndscreenTeamCard : MonoBehaviour
{
    public Text placeLabel;
    public Text scoreLabel;

    public RectTransform playerRoot;

    public void UpdateInfo(string placement, int score)
    {
        placeLabel.text = placement;
        scoreLabel.text = string.Format("{0:N0} pts", score);
    }
}
