/// <summary>
/// One branch of the skill tree: skill 0 is its centre icon, the rest are tiers bought in order.
/// </summary>
[System.Serializable]
public class SkillLadder
{
    public Skill[] skills;
}

public enum eSkill
{
    Feed, Drain, Capacity
}
