using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.Validation
{
	/// <summary>
	/// For use with <see cref="IHostValidateable"/> to distinguish Dante devices.
	/// </summary>
	public interface IDanteDeviceHostValidator
	{
		/// <summary>
		/// Tries to validate a <see cref="Host"/> as being a Dante host.
		/// </summary>
		/// <param name="host">The <see cref="Host"/> to validate.</param>
		/// <returns>True if the host is verified to be a Dante host, otherwise false if not.</returns>
		bool TryValidateHost(Host host);
	}
}
