/// <summary>
/// Contract for objects with a float lifetime that can be read, set or scaled by an integer.
/// </summary>
interface ILifeTimeable
{
    void MultiplyLifeTime(int factor);
    float GetLifeTime();
    float LifeTime {
        get; set;
    }
}
