namespace Brarovo.Framework.Data
{
    /// <summary>
    /// The application's entity manager; the program sets INSTANCE at start.
    /// </summary>
    public class EntityManager
    {
        public static EntityManager INSTANCE;
    }
}
