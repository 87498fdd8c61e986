/*
 * Holds addon-relative paths, each appended to the working directory, for the custom ability, item
 * and unit files.
 */
namespace TokenCollector
{
    public static class FileStructure
    {
        public static string AbilityCustom = @"\scripts\npc\npc_abilities_custom.txt";
        public static string ItemsCustom = @"\scripts\npc\npc_items_custom.txt";
        public static string UnitsCustom = @"\scripts\npc\npc_units_custom.txt";
    }
}
