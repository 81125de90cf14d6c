/*
 * Attitude each AIPlayer rolls periodically; it starts as Aggressive.
 */
namespace AI
{
	public enum EAttitudeType
	{
		Aggressive,
		Coward
	}
}
