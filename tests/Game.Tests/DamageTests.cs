/*
 * Checks DamageManager.CalculateRealDamages on a raw 7 for attacker and receiver type pairs: six
 * strong pairs, six weak ones and three that are neither.
 */
using VerminSlayer2.service;
using T = VerminSlayer2.service.DamageManager.DamageType;

namespace Game.Tests;

/// <summary>
/// The pairs are one-way: Defensive hitting Lightning is strong, while Lightning hitting Defensive
/// is weak.
/// </summary>
public class DamageTests
{
    // 7 raw damages: a strong pair gives 7 * 1.8 = 12.6 -> 12, a weak pair 7 * 0.2 = 1.4 -> 1, any other pair 7.
    [Theory]
    [InlineData(T.Slashing, T.Neutral, 12)]
    [InlineData(T.Explosive, T.Toxic, 12)]
    [InlineData(T.Lightning, T.Explosive, 12)]
    [InlineData(T.Defensive, T.Lightning, 12)]
    [InlineData(T.Control, T.Defensive, 12)]
    [InlineData(T.Toxic, T.Control, 12)]
    [InlineData(T.Slashing, T.Defensive, 1)]
    [InlineData(T.Explosive, T.Lightning, 1)]
    [InlineData(T.Lightning, T.Defensive, 1)]
    [InlineData(T.Defensive, T.Control, 1)]
    [InlineData(T.Control, T.Toxic, 1)]
    [InlineData(T.Toxic, T.Explosive, 1)]
    [InlineData(T.Burning, T.Toxic, 7)]
    [InlineData(T.Toxic, T.Lightning, 7)]
    [InlineData(T.Neutral, T.Defensive, 7)]
    public void CalculateRealDamages_raises_strong_pairs_and_lowers_weak_ones(T damage, T receiver, int expected) =>
        Assert.Equal(expected, DamageManager.CalculateRealDamages(7, damage, receiver));
}
