namespace Brarovo.Data
{
    public enum SettingsItemType
    {
        Int,
        String,
        Password
    }

    /// <summary>
    /// Describes one setting: its key, the name and help shown for it, its category and its type.
    /// </summary>
    public class SettingsItem
    {
        public string Name { get; set; }

        public string FriendlyName { get; set; }

        public string Description { get; set; }

        public string CategoryName { get; set; }

        public SettingsItemType Type { get; set; }
    }
}
