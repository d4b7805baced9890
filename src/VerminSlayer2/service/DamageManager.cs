/*
 * Turns raw damage into final damage by comparing the attack's type with the receiver's type. The
 * node registers itself as the static Instance on _Ready, but CalculateRealDamages is static and
 * reads no instance state, so callers can use it at any time. Each attack type is strong against
 * at most one receiver type, which multiplies damage by about 1.8, and weak against at most one,
 * which multiplies it by about 0.2. Every other pairing leaves damage unchanged, as do Burning and
 * Neutral attacks. The float result is truncated back to an int.
 */
using Godot;

namespace VerminSlayer2.service
{
    public partial class DamageManager : Node
    {
        public enum DamageType
        {
            Burning,
            Lightning,
            Defensive,
            Control,
            Toxic,
            Explosive,
            Slashing,
            Neutral
        }
        public static DamageManager Instance;
        
        /// <summary>
        /// Added to 1 for a strong matchup and subtracted from 1 for a weak one, giving multipliers
        /// of about 1.8 and 0.2.
        /// </summary>
        private const float STRONG_MODIFIER = 0.8f;

        public override void _Ready()
        {
            Instance = this;
        }
        
        public static int CalculateRealDamages(int rawDamages, DamageType damageType = DamageType.Neutral, DamageType receiverType = DamageType.Neutral)
        {
            // The value is held as a float so the fractional multipliers survive until the final
            // cast.
            float actualDamages = rawDamages;
            switch (damageType)
            {
                // Burning has no matchups, so it deals raw damage to every receiver type.
                case DamageType.Burning:
                    break;
                case DamageType.Slashing:
                    if (receiverType == DamageType.Neutral)
                    {
                        // Slashing is the only attack boosted against Neutral receivers: 10 raw
                        // becomes 18.
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Defensive)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                case DamageType.Explosive:
                    // Explosive, Toxic, Control, Defensive and Lightning form a cycle where each
                    // beats the next, and Lightning beats Explosive. Each type is weak against the
                    // type that beats it, so the strong and weak rules always mirror each other.
                    if (receiverType == DamageType.Toxic)
                    {
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Lightning)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                case DamageType.Lightning:
                    if (receiverType == DamageType.Explosive)
                    {
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Defensive)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                case DamageType.Defensive:
                    if (receiverType == DamageType.Lightning)
                    {
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Control)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                case DamageType.Control:
                    if (receiverType == DamageType.Defensive)
                    {
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Toxic)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                case DamageType.Toxic:
                    if (receiverType == DamageType.Control)
                    {
                        actualDamages *= (1 + STRONG_MODIFIER);
                    }
                    else if (receiverType == DamageType.Explosive)
                    {
                        actualDamages *= (1 - STRONG_MODIFIER);
                    }
                    break;
                // Neutral attacks pass through unchanged, and any receiver type outside an
                // attack's two listed types also gets raw damage.
                case  DamageType.Neutral:
                    break;
            }
            // The cast truncates toward zero, so 7 raw damage in a weak matchup gives about 1.4,
            // which becomes 1. Likewise 3 raw gives about 0.6, which becomes 0, so small weak hits
            // can deal no damage.
            return (int) actualDamages;
        }

    }
} 
