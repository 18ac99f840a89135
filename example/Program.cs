/*
 * Reads lines of seven numbers from standard input, runs one Scene frame for each valid line and
 * prints its report. The --test-scene flag switches the scene to slider input.
 */
using System;
using System.Globalization;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        // With the invariant culture, "0.5" parses and prints with a dot on any machine locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene scene = new Scene(args.Contains("--test-scene"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] values = new float[7];
            // The length check runs first, so the indexed Where never writes past values. Each
            // TryParse fills its own slot, and Any stops at the first failure.
            if (words.Length != 7 || words.Where((word, i) => !float.TryParse(word, out values[i])).Any())
            {
                Console.WriteLine("expected: boomCmd bucketCmd boomStroke boomDegrees bucketDegrees hydraulicLock floating");
                continue;
            }
            scene.Frame(values[0], values[1], values[2], values[3], values[4], values[5] != 0, values[6] != 0);
            Console.WriteLine(scene.Report());
        }
    }
}
