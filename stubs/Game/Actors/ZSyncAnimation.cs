// Stand-in for the game's ZSyncAnimation: a character's animator; a trigger is printed to standard output.
public class ZSyncAnimation
{
    private readonly Character m_character;

    public ZSyncAnimation(Character character)
    {
        m_character = character;
    }

    public void SetTrigger(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        string who = m_character.m_name.Length > 0 ? m_character.m_name : m_character.name;
        System.Console.WriteLine(who + " animates: " + name);
    }
}
