using System.IO;
using RALDARA.Stubs.MeterFolder;

namespace LogRetrieval.Tests
{
    /// <summary>
    /// A meter folder made by the stand-in generator (stubs/MeterFolder) from the values given.
    /// </summary>
    public static class Meter
    {
        /// <summary>
        /// DESIGNATION and SERIAL below joined by '_'. Every test looks for the program's output
        /// under this folder name.
        /// </summary>
        public const string ROOT = "FEEDER_7_00000A1B2C3D4E5F";

        /// <summary>
        /// Tests assert on these lines: three PQ_LOG records, the 03:15 INTERVAL_1 row and the two
        /// SYSTEM_EVENT entries. Changing or reordering them changes record numbers and counts
        /// there.
        /// </summary>
        public static readonly string[] VALUES =
        {
            "DESIGNATION FEEDER_7",
            "SERIAL 00000A1B2C3D4E5F",
            "PQ_LOG 2026-01-02T03:04:05.120 120.5 121.25 119.75",
            "PQ_LOG 2026-01-02T03:04:06.240 118.5 121 120",
            "PQ_LOG 2026-01-02T03:04:07 122 120.5 119",
            "INTERVAL_1 2026-01-02T03:00:00 11 22 33",
            "INTERVAL_1 2026-01-02T03:15:00 44 55 66",
            "INTERVAL_1 2026-01-02T03:30:00 77 88 99",
            "SYSTEM_EVENT 2026-01-02T02:59:00 4 1 2",
            "SYSTEM_EVENT 2026-01-02T03:01:00 6 1 15 0",
            "LIMIT_LOG 2026-01-02T03:05:00 0x00000001 0x00000001 1200 1300",
            "DIGITAL_INPUT 2026-01-02T03:07:00 5 1 2 3",
            "DIGITAL_OUTPUT 2026-01-02T03:08:00 1 1200 1300",
            "FLICKER 2026-01-02T03:10:00 100 200 300 400",
            "WAVEFORM 2026-01-02T03:04:05.500 120.5 121.25 119.75",
            "TRANSIENT 2026-01-02T03:04:05.750 250.5 121 120",
            "EN50160 2025-12-26T00:00:00 2026-01-02T00:00:00 1008 60480 1008 84"
        };

        /// <summary>
        /// Writes the meter folder into dir/meter and returns its path.
        /// </summary>
        public static string make(string dir)
        {
            // The text file of values and the generated meter folder both sit in dir, so the
            // caller's cleanup removes them.
            string values = Path.Combine(dir, "values.txt");
            string meter = Path.Combine(dir, "meter");
            File.WriteAllLines(values, VALUES);
            program.Main(new string[] { values, meter });
            return meter;
        }

        /// <summary>
        /// The text of the single file a log's export folder (csv, nbl, ...) holds.
        /// </summary>
        public static string[] files(string out_dir, string log, string kind)
        {
            // Path is out_dir/ROOT/logs/<log>/<kind>. All files there are returned; callers take
            // [0] or check how many there are.
            return Directory.GetFiles(Path.Combine(out_dir, ROOT + "/logs/" + log + "/" + kind));
        }
    }
}
