/// <summary>
/// Contract for objects with a float speed that can be read, set or scaled by an integer.
/// </summary>
interface ISpeedable
{
    void MultiplySpeed(int factor);
    float GetSpeed();
    float Speed
    {
        get;
        set;
    }
}
