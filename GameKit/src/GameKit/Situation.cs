/*
 * Declares Situation, an empty abstract base type with no members.
 */
namespace GameKit {
public abstract class Situation {
}
}
