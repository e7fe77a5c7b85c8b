using System.Collections.Generic;
using System.Linq;

namespace SharedLibrary
{
    /// <summary>
    /// The commands the user entered, oldest first, kept from one run to the next in a settings
    /// string. The command entry box recalls them with the arrow keys.
    /// </summary>
    public static class CommandHistory
    {
        /// <summary>
        /// Older commands are dropped beyond this, so the saved setting stays small.
        /// </summary>
        private const int Capacity = 100;

        // Commands are single lines, so a line break separates them in the setting.
        internal const char Separator = '\n';

        private static readonly List<string> commands = new List<string>();

        internal static IReadOnlyList<string> Commands { get { return commands; } }

        /// <summary>
        /// A command repeating the one before it is kept once.
        /// </summary>
        public static void Add(string command)
        {
            if (string.IsNullOrWhiteSpace(command) || (commands.Count > 0 && commands[commands.Count - 1] == command))
            {
                return;
            }
            commands.Add(command);
            if (commands.Count > Capacity)
            {
                commands.RemoveAt(0);
            }
        }

        public static void RestoreSettings(string settings)
        {
            Restore(commands, settings);
        }

        public static string SaveSettings()
        {
            return string.Join(Separator, commands);
        }

        internal static void Restore(List<string> list, string settings)
        {
            list.Clear();
            list.AddRange((settings ?? "").Split(Separator).Where(command => command.Length > 0));
        }
    }

    /// <summary>
    /// The user's favourite commands, kept from one run to the next in a settings string.
    /// </summary>
    public static class CommandFavorites
    {
        private static readonly List<string> commands = new List<string>();

        public static void RestoreSettings(string settings)
        {
            CommandHistory.Restore(commands, settings);
        }

        public static string SaveSettings()
        {
            return string.Join(CommandHistory.Separator, commands);
        }
    }
}
