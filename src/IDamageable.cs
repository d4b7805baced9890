/// <summary>
/// Contract for anything with a settable base damage that can be scaled by an integer factor.
/// </summary>
interface IDamageable
{
    int BaseDamages
    {
        get; set;
    }

    void MultiplyDamages(int factor);
}
