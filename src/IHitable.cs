/*
 * Contract for targets that report health and take typed damage, with an optional weapon id.
 */
using VerminSlayer2.service;

public interface IHitable
{
    int GetHealth();
    void GetHit(int damages, int? weaponId, DamageManager.DamageType damagesType);
}
