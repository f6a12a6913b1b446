/*
 * Three assigner option sets; the OracleLfFeedSf members carry MenuItemHeader attributes that give
 * their menu text.
 */
namespace PRIRORA.NetworkTypes
{
	public enum OracleDriveOption {
	Symmetric = 0,
	Asymmetric = 1
	}

	public enum OracleEqType {
	E = 0,
	G = 1
	}

	public enum OracleLfFeedSf {
	[MenuItemHeader("No Feed")]
	NoFeed = 0,
	[MenuItemHeader("Pre Large Fader")]
	PreLargeFader = 1,
	[MenuItemHeader("After Large Fader")]
	AfterLargeFader = 2
	}

	
}
