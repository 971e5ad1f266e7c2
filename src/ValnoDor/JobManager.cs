/*
 * Keeps every Job built from the universe's job entries in one static list, which Job reads to sum
 * enabled time blocks; Dispose empties it.
 */
using System.Collections.Generic;

namespace ValnoDor {
    public class JobManager {
        static List<Job> jobs = new List<Job>();

        public static void InitJobs() {
            for (int i = 0; i < GameState.Universe.JobsLength; i++) {
                var data = GameState.Universe.Jobs(i);
                // Entries without a value are skipped, so list positions need not match universe
                // indices.
                if (!data.HasValue) {
                    continue;
                }
                jobs.Add(new Job(data.Value));
            }
        }

        public static List<Job> GetJobs() {
            return jobs;
        }

        public static void Dispose() {
            jobs.Clear();
        }
    }
}
