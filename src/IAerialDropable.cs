/// <summary>
/// An empty marker: implementing it adds no members, only a type to test.
/// </summary>
public interface IAerialDropable
{
}
