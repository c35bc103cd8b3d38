/*
 * Declares an admin result code and hero request modes: all, or one at random.
 */
namespace TalvoVia.C2A {
	public enum
		eAdminResult
	{
		Success,
	}

	public enum
		eHeroGetRequestType
	{
		All,
		RandomOne,
	}
}
