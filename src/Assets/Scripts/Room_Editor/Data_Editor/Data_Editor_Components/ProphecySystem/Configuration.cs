/*
 * Keeps a scene-wide Performer table, registered statically in Awake, and serves entries by index.
 */
using UnityEngine;

namespace ProphecySystem {
    public class Configuration : MonoBehaviour {
        private static Configuration instance;

        [SerializeField] Performer[] performers;

        void Awake() {
            instance = this;
        }

        internal static Performer GetPerformer(int id) {
            // An unset array or an index at or past its end returns a new default Performer.
            if (instance.performers == null || instance.performers.Length <= id) {
                return new Performer();
            }

            return instance.performers[id];
        }
    }
}
