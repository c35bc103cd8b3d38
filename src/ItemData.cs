/*
 * Data record with an id, an ItemType, a string value, an int value and two sprite names.
 */
namespace TalvoVia
{
    public class ItemData : Data
    {
        public string id;

        public ItemType type;

        public string stringValue;

        public int intValue;

        public string iconSpriteName;

        public string imgSpriteName;
    }
}
