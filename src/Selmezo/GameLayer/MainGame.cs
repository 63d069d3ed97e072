/*
 * Holds a start-game entry point that at present only writes a log line.
 */
using UnityEngine;

namespace Selmezo.GameLayer {
    public class MainGame : MonoBehaviour {

        /// <summary>
        /// Builds "{Selmezo.GameLayer.MainGame}" from the type's full name.
        /// </summary>
        private static readonly string Tag = "{" + typeof (MainGame) + "}";

        public void StartGame () {
            Debug.Log (Tag + ". Start game here.");

        }

    }

}
