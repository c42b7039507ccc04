/*
 * Tree kinds; Skill, declared first, is the zero default value.
 */
namespace Seldenor.Data
{
    internal enum TreeKind
    {
        Skill,
        Sector,
        New,
        Stub,
        Style,
        Fork
    }
}
