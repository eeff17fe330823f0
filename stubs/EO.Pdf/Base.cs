/*
 * Stand-in for the EO.Pdf library (namespace EO.Base): the runtime settings that EvnedexXMLtoPDF
 * sets. They are plain values and an event; the stand-in never raises CrashDataAvailable.
 */
namespace EO.Base
{
    public delegate void CrashDataEventHandler(object sender, CrashDataEventArgs e);

    public class CrashDataEventArgs : System.EventArgs
    {
        public byte[] Data { get; set; }
    }

    public static class Runtime
    {
        public static string LogFileName { get; set; }

        public static bool EnableCrashReport { get; set; }

        public static event CrashDataEventHandler CrashDataAvailable;
    }
}
