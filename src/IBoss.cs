/// <summary>
/// Contract for a boss that reports its current health and whether it has died.
/// </summary>
public interface IBoss
{
    int GetHealth();
    bool IsDead();
}
