using System;

namespace PhoenixLibrary
{
    public static class Help
    {
        public static void LaunchGeneralHelp()
        {
            throw new NotImplementedException();
        }

        public static void LaunchSnapshotHelpTopic()
        {
            throw new NotImplementedException();
        }
    }
}
