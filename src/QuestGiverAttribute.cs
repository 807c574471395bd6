/*
 * Unity property attribute that tags a serialized field with a QuestType.
 */
using UnityEngine;
using Mimenia.SDK.Quests;

public class QuestGiverAttribute : PropertyAttribute
{
    public QuestType type;
    public QuestGiverAttribute(QuestType type)
    {
        this.type = type;
    }
}
