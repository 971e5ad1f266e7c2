using System.Collections.Generic;

namespace ValnoDor {
    public class CraftManager {
        /// <summary>
        /// Shared list of all crafts in universe order; craft ids run 1..N in that order, so
        /// Select(id) and JobModel.UnlockCraft index it with id - 1.
        /// </summary>
        static List<Craft> crafts = new List<Craft>();

        public static void InitCrafts() {
            for (int i = 0; i < GameState.Universe.CraftsLength; i++) {
                var data = GameState.Universe.Crafts(i);
                // Empty entries in the universe data are skipped.
                if (!data.HasValue) {
                    continue;
                }
                crafts.Add(new Craft(data.Value));
            }
        }

        public static List<Craft> GetCrafts() {
            return crafts;
        }

        /// <summary>
        /// Finds the craft that produces the given resource id, or null.
        /// </summary>
        public static Craft GetCraft(short resource) {
            return crafts.Find(craft => craft.Data.Resource == resource);
        }

        public static void Dispose() {
            crafts.Clear();
        }
    }
}
