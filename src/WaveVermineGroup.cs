/// <summary>
/// One entry of a wave chapter: Count vermin of the type whose id is VermineId, parsed from an
/// id:count pair.
/// </summary>
public class WaveVermineGroup
{
    public int Count { get; set; }
    public int VermineId { get; set; }
}
