/*
 * Contract for entities with a settable flag for whether they may reproduce.
 */
namespace VerminSlayer2.entity.neutral;
public interface IReproducable
{
    bool AbleToReproduce {
        get; set;
    }
}
