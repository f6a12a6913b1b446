/*
 * Declares two write-only uint properties, so implementers can be set but not read through it.
 */
namespace AudioEngine {
	public interface GroupProvider {
		uint ExitPackage { set; }

		uint IncreaseLine { set; }
	}
	
}
