using Newtonsoft.Json.Linq;

namespace AgentCore.Components
{
    public interface IDataBase
    {
        string Command { get; set; }

        /// <summary>
        /// The rows of the last Select, each an object of column name to value.
        /// </summary>
        JArray Result { get; }

        /// <summary>
        /// Opens and closes a connection with the settings; throws when it can't.
        /// </summary>
        void Run();

        /// <summary>
        /// Runs Command and fills Result; throws on error.
        /// </summary>
        void Select();
    }
}
