using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Manages the test mission.
/// </summary>
public class TestMission : MonoBehaviour
{
    public PlayerSpawn playerSpawn;

    [Space]
    public TriggerZone firstKeyTrigger;

    [Space]
    public Door cellarDoor;
    public TriggerZone cellarDoorTrigger;

    void Start()
    {
        StartCoroutine(Scenario());
    }

    /// <summary>
    /// Describes the mission via UI.
    /// </summary>
    System.Collections.IEnumerator Scenario()
    {
        // Cutscene state for the opening dialogue; the Game state is only entered once the first
        // objective is shown.
        GameManager.ChangeGameState(GameState.Cutscene);

        // Initialization
        playerSpawn.Spawn();
        GameplayScreen.Show();

        // Lock cellar door inti the start
        cellarDoor.Lock();
        // Hidden so the second objective cannot be completed before the key is picked up.
        cellarDoorTrigger.gameObject.SetActive(false);

        // Wait a bit
        yield return new WaitForSeconds(1f);

        // Talk to player near first key

        yield return SubtitlePanel.Show(ColorSchemeManager.scheme.accent, "Саня", "Похоже это здесь. Надо бы найти кассу, вроде там лежит ключ.", true);
        // Holds the subtitle until Space is pressed anew; a key still held does not advance it.
        while (!Input.GetKeyDown(KeyCode.Space))
        {
            yield return null;
        }

        yield return SubtitlePanel.Show(ColorSchemeManager.scheme.accent, "Саня", "Надеюсь еще никто его не стыбзил.", true);
        while (!Input.GetKeyDown(KeyCode.Space))
        {
            yield return null;
        }

        yield return SubtitlePanel.Hide();

        // How to find a key
        yield return MissionTab.Show("На месте", "Зайдите в здание и найдите ключ");
        GameManager.ChangeGameState(GameState.Game);

        // Wait until player get the key
        while (!firstKeyTrigger.entered)
        {
            yield return null;
        }

        yield return MissionTab.Hide();

        // Now go for the cellar door
        yield return SubtitlePanel.Roll(ColorSchemeManager.scheme.accent, "Саня", "Отлично! Теперь можно попасть в подвал. Кажется дверь была в главном зале.");
        yield return MissionTab.Show("На месте", "Откройте дверь в подвал");

        // Yield while player opens the door
        while (!cellarDoorTrigger.entered)
        {
            yield return null;
        }

        yield return MissionTab.Hide();
        // Returns to cutscene state for the closing line, and the mission ends there.
        GameManager.ChangeGameState(GameState.Cutscene);

        yield return SubtitlePanel.Show(ColorSchemeManager.scheme.accent, "Саня", "Все на месте. Можно заняться делом в спокойной обстановкею", true);
    }
}
