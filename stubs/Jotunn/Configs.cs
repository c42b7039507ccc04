// Stand-in for Jotunn's SkillConfig: the description of a custom skill.
namespace Jotunn.Configs
{
    public class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float IncreaseStep { get; set; }
    }
}
