// Stand-in for Jotunn's SkillConfig (the description of a custom skill) and ConfigurationManagerAttributes (an entry's sync flag).
namespace Jotunn.Configs
{
    public class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float IncreaseStep { get; set; }
    }

    public class ConfigurationManagerAttributes
    {
        // An admin-only entry is one the server pushes to every client that joins.
        public bool IsAdminOnly { get; set; }
    }
}
