// The hall a hero lives in; its linked hero is Building.linkedHero.
namespace TalvoVia
{
	public class HeroHall : Building
	{
	}
}
