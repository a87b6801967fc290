/*
 * Holds ten name-and-star entries per map in one 60-entry static array, so there are six maps and
 * map m owns entries m*10 to m*10+9. Initialize fills the table with "cpu" and 0. Load replaces it
 * from a save file when one exists, and Save writes it back asynchronously through
 * Global.saveDevice. The file stores two lines per entry, name then stars, in array order, and the
 * loader and saver must keep that same layout. Insert keeps each map's block ordered from most
 * stars down.
 */
using System;
using System.IO;
using CYLATO.LiveStorage;
using EasyStorage;

namespace CYLATO
{
    public static class HighScores
    {
        public static score[] hiscores = new score[60];

        private static FileAction loader = (stream) =>
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                for (int i = 0; i < hiscores.Length; i++)
                {
                    hiscores[i].name = reader.ReadLine();
                    // A missing or non-numeric line makes int.Parse throw, leaving the entries up
                    // to that point already replaced.
                    hiscores[i].stars = int.Parse(reader.ReadLine());
                }
            }
        };

        private static FileAction saver = (stream) =>
        {
            using (StreamWriter writer = new StreamWriter(stream))
            {
                for (int i = 0; i < hiscores.Length; i++)
                {
                    writer.WriteLine(hiscores[i].name);
                    writer.WriteLine(hiscores[i].stars);
                }
            }
        };

        public static void Initialize()
        {
            for (int aa = 0; aa < hiscores.Length; aa++ )
            {
                hiscores[aa].name = "cpu";
                hiscores[aa].stars = 0;
            }
        }

        public static void Load()
        {
            // Without a save file the table keeps its current contents, such as the defaults from
            // Initialize.
            if (Global.saveDevice.FileExists("LIVE_CYLATO", "LIVE_CYLATO_Highscore.sav"))
            {
                Global.saveDevice.Load("LIVE_CYLATO", "LIVE_CYLATO_Highscore.sav", loader);
            }
        }

        public static void Save()
        {
            // When the device is not ready the save is skipped without notice.
            if (Global.saveDevice.IsReady)
            {
                Global.saveDevice.SaveAsync("LIVE_CYLATO", "LIVE_CYLATO_Highscore.sav", saver);
            }
        }

        /// <summary>
        /// Merges a new score into map map's ten entries and drops the lowest of the eleven. For
        /// example, with stars 50,40,...,5 and star 45, the new entry lands second and the 5 falls
        /// off.
        /// </summary>
        public static void Insert(int map, string name, int star)
        {
            int ini = map * 10;
            int[] temps = new int[11];
            int[] indices = new int[11];

            for (int a = 0; a < 10; a++ )
            {
                temps[a] = hiscores[ini + a].stars;
                indices[a] = a;
            }
            temps[10] = star;
            indices[10] = 10;
            // Sorts the star values ascending and carries each original position along in indices.
            // Index 10 marks the new score.
            Array.Sort(temps, indices);

            // A separate buffer is needed because writing straight into hiscores would overwrite
            // entries still to be copied.
            score[] _scores = new score[10];

            for (int a = 0; a < 10; a++)
            {
                // Reads the sorted arrays from the end to produce descending order. The lowest
                // value at position 0 is never used.
                int point = 11 - a - 1;
                if (indices[point] < 10)
                {
                    int ss = indices[point];
                    _scores[a].name = hiscores[ss + ini].name;
                    _scores[a].stars = hiscores[ss + ini].stars;
                }
                else
                {
                    _scores[a].name = name;
                    _scores[a].stars = star;
                }
            }

            for (int a = 0; a < 10; a++)
            {
                hiscores[ini + a].name = _scores[a].name;
                hiscores[ini + a].stars = _scores[a].stars;
            }
        }
    }
}
