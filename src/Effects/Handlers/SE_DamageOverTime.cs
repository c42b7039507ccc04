using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// Damage over time, once a second.
///
/// Two of these exist: bleed and poison. Both are implemented here once. The
/// only respect in which they differ is the damage line a tick is recorded
/// against.
///
/// Each tick deals about a third of what is left, at least 1. Damage added
/// before the wound runs out is added to what remains.
/// </summary>
internal sealed class SE_DamageOverTime : StatusEffect
{
    private const float Interval = 1f;

    internal DotKind Kind;

    private float _timer;
    private float _damageLeft;

    // The character who caused the wound. May be null.
    internal Character Source;

    internal float Remaining
    {
        get { return _damageLeft; }
    }

    /// <summary>
    /// Drop what is left, which ends the wound.
    /// </summary>
    internal void Consume()
    {
        _damageLeft = 0f;
    }

    /// <summary>
    /// Add damage to the amount remaining. The timer is not reset.
    /// </summary>
    internal void AddDamage(float amount, Character source)
    {
        if (amount <= 0f)
        {
            return;
        }
        _damageLeft += amount;
        Source = source;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);

        if (m_character == null || _damageLeft <= 0f)
        {
            return;
        }

        _timer += dt;
        if (_timer < Interval)
        {
            return;
        }
        _timer = 0f;

        float tick = Mathf.Min(_damageLeft, Mathf.Max(1f, _damageLeft * 0.34f));
        _damageLeft -= tick;

        HitData hit = new HitData();
        if (Kind == DotKind.Poison)
        {
            hit.m_damage.m_poison = tick;
        }
        else
        {
            hit.m_damage.m_slash = tick;
        }
        hit.m_point = m_character.transform.position;
        hit.m_dir = Vector3.up;
        hit.m_blockable = false;
        hit.m_dodgeable = false;
        hit.m_skill = global::Skills.SkillType.None;

        m_character.ApplyDamage(hit, false, false, HitData.DamageModifier.Normal);

        // Bleed only.
        if (Kind == DotKind.Bleed)
        {
            BleedLedger.Report(Source, tick);
        }
    }

    public override bool IsDone()
    {
        return _damageLeft <= 0f;
    }

    public override string GetTooltipString()
    {
        // What is left to take, not what the wound amounted to when it was
        // made.
        return _damageLeft > 0f ? Kind + " for " + _damageLeft.ToString("0") + " more" : "";
    }
}
