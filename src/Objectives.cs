/*
 * Start copies each objective's done flag from PlayerPrefs into the level's objectives and then
 * fills the objective texts. SetObjectiveStatus marks an objective done both in memory and in
 * PlayerPrefs, but it does not refresh the texts, so UpdateObjectiveText has to be called
 * afterwards. The keys depend only on the level name and the index, so two levels with the same
 * name share their progress.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's objectives. Progress is kept in PlayerPrefs under levelName + "Objective" + i
/// (1 = done), since built-in levels are read-only; the menu's level lists read the same keys.
/// </summary>
public class Objectives : MonoBehaviour
{
    public static Objectives Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        List<Level.Objective> objectives = Level.Instance.level.objectives;
        for (int i = 0; i < objectives.Count; i++)
        {
            // A missing key reads as 0, so objectives that were never played start as not done.
            objectives[i].isDone = PlayerPrefs.GetInt(Key(i)) == 1;
        }
        UpdateObjectiveText();
    }

    string Key(int index)
    {
        return Level.Instance.level.name + "Objective" + index;
    }

    public void SetObjectiveStatus(int index)
    {
        Level.Instance.level.objectives[index].isDone = true;
        PlayerPrefs.SetInt(Key(index), 1);
    }

    public void UpdateObjectiveText()
    {
        List<Level.Objective> objectives = Level.Instance.level.objectives;
        List<UnityEngine.UI.Text> texts = Level.Instance.objectivesText;
        // The loop runs over the text slots: spare slots are blanked, and objectives beyond the
        // last slot are not shown.
        for (int i = 0; i < texts.Count; i++)
        {
            if (i >= objectives.Count)
            {
                texts[i].text = string.Empty;
                continue;
            }
            Level.Objective objective = objectives[i];
            string description = string.Empty;
            switch (objective.objectiveType)
            {
                case Level.ObjectiveType.ReachFinish: description = "Reach the finish"; break;
                case Level.ObjectiveType.BeatTime: description = "Beat the time " + Timer.GetTimerPublic(objective.timeToBeat); break;
                // For this objective type, timeToBeat holds the number of stars to collect.
                case Level.ObjectiveType.CollectStars: description = "Collect " + objective.timeToBeat + " stars"; break;
                case Level.ObjectiveType.FinishSafely: description = "Finish safely"; break;
            }
            texts[i].text = (objective.isDone ? "✓ " : string.Empty) + description;
        }
    }

    public int GetLevelStarsCount()
    {
        int count = 0;
        foreach (GameObject item in Level.Instance.levelGameObjects)
        {
            // Only objects whose name is exactly "Star" are counted.
            if (item.name == "Star")
            {
                count++;
            }
        }
        return count;
    }
}
