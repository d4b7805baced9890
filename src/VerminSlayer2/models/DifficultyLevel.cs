/*
 * Difficulty choices for a save slot, listed from Easy to Nightmare.
 */
namespace VerminSlayer2.models;
public enum DifficultyLevel
{
    Easy, Normal, Hard, Nightmare
}
