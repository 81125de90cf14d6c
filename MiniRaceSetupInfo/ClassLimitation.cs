/*
 * Car class tiers; AnyCar is declared first, so it has value 0.
 */
namespace MiniRaceSetupInfo {
	public enum ClassLimitation {
		AnyCar, 
		ClassA, 
		ClassB, 
		ClassC
	};
}
