// Stand-in for the analytics service: a plain stand-in that records nothing and sends nothing.
namespace GUI.Analytics
{
    public static class Analytics
    {
        public static void TrackWriteCase(string product) { }

        public static void TrackComponentView(string component) { }

        public static void TrackMeshCase(string engine, string product) { }

        public static void TrackSimulateCase(string engine, string product) { }
    }
}
