// Older home of the game's constants, imported with `using static Define;`; its path request kinds now stand in
// TalvoVia.ePathRequestType.
public static class Define
{
}
